/*
 * Stores licence settings per package in the tbllicensedata collection of the same LiteDB file
 * that CVideoViewData uses, and pairs licence and view-record lists in CVideoViewDataResponse.
 * GetAllSubscriptions reads every stored licence, and UpdateLicenses replaces them all. Because
 * CVideoViewData.ImportAllRecords deletes that file, licences written before an import are lost.
 * UpdateLicenses has to run after the import for them to persist.
 */
using System.Collections.Generic;
using System.Linq;


namespace WinPlayWPF
{
    public class CSubscriptionResponse
    {
        /// <summary>
        /// Collection name within the file named by CVideoViewData.GetConString.
        /// </summary>
        private const string tblLicenseData = "tbllicensedata";
        public string Package { get; set; }
        public string Message { get; set; }
   
        public int PackagePlayQuota { get; set; }
      
        public bool UnlimitedPlays { get; set; }
     
        public int PerVideoPlayQuota { get; set; }
   
        public bool AllowFullscreen { get; set; }
     
        public bool ShowPopup { get; set; }
       
        public int PopupTextColor { get; set; }
        
        public bool AllowWindowsToOpen { get; set; }

        public bool PreventVM { get; set; }
     
        public bool PreventDualMonitor { get; set; }
        public int SystemTimerSpeed { get; set; }

        public bool ShowDaysLeft { get; set; }
        public string PCCode { get; set; }
        public string ClientID { get; set; }

        public bool BindToPC { get; set; }

     

        public string ViewerID { get; set; }
        public string PopupText { get; set; }
        public bool PreventInternet { get; set; }
        public System.DateTime PackageExpiryDate { get; set; }

        public int BitwiseTag { get; set; }
        /// <summary>
        /// Left at 0, the id is assigned by LiteDB on insert.
        /// </summary>
        [LiteDB.BsonId]
        public int id { get; set; }
        public System.DateTime NextLogon { get; set; }
        public string CompanyName { get; set; }
        public string PlayerName { get; set; }
        public string LinkText1 { get; set; }
        public string LinkHREF1 { get; set; }
        public string LinkText2 { get; set; }
        public string LinkHREF2 { get; set; }
        public string CopyrightNotice { get; set; }
        public bool ShowCopyrightOnEachPlay { get; set; }
        public System.DateTime SyncDate { get; set; }
        public int AdCampaignID { get; set; }
        public int adMaxImpressions { get; set; }
        public System.DateTime adStartDate { get; set; }
        public System.DateTime adEndDate { get; set; }

        public static List<CSubscriptionResponse> GetAllSubscriptions()
        {
            using (var db = new LiteDB.LiteDatabase(CVideoViewData.GetConString()))
            {
                var col = db.GetCollection<CSubscriptionResponse>(tblLicenseData);
                // ToList below runs the query before the database is disposed at the end of the
                // using block.
                var list = col.FindAll();
                return list.ToList();
            }
        }

        public static void UpdateLicenses( List<CSubscriptionResponse> csr)
        {
            using (var db = new LiteDB.LiteDatabase(CVideoViewData.GetConString()))
            {
                var col = db.GetCollection<CSubscriptionResponse>(tblLicenseData);
                // Everything is removed first, so a null list leaves the collection empty and a
                // non-null list becomes its whole contents.
                col.DeleteMany(x => true);
                if (null != csr)
                {
                    col.Insert(csr);
                }
            }
        }
    }

    /// <summary>
    /// Its two lists have the argument types of UpdateLicenses and CVideoViewData.ImportAllRecords.
    /// </summary>
    public class CVideoViewDataResponse
    {
        public List<CSubscriptionResponse> Response { get; set; }

        public List<CVideoViewData> VideoViewData { get; set; }

    }
}
