using System;
using System.Text;
using System.Web.Script.Serialization;

namespace WinPlayWPF
{
    /// <summary>
    /// The producer's settings for this player, as the supplier hands them out: base64 of UTF-8 JSON.
    /// </summary>
    public class CCustomerData
    {
        public string AppName { get; set; }
        public string ClientID { get; set; }
        public string ProducerFolder { get; set; }
        public string ProducerCompany { get; set; }
        public int ContentPermissions { get; set; }
        public string TokenService { get; set; }
        public string WebHome { get; set; }
        public string WebAbout { get; set; }
        public bool HideHelp { get; set; }
        public string Ext { get; set; }
        public bool AllowAd { get; set; }
        public bool AllowStreaming { get; set; }
        public bool IsMigrated { get; set; }
        public string Reserved { get; set; }

        /// <summary>
        /// Returns null when the text is not base64 of customer data JSON.
        /// </summary>
        public static CCustomerData fromBase(string text)
        {
            try
            {
                string json = Encoding.UTF8.GetString(Convert.FromBase64String(text));
                return new JavaScriptSerializer().Deserialize<CCustomerData>(json);
            }
            catch
            {
                return null;
            }
        }
    }
}
