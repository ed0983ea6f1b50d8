/*
 * Keeps per-video watch statistics in a local LiteDB file, one record per video guid and package
 * pair. AddVideoViewSeconds adds to both lifetime totals and "new" counters. GetJSONForNewRecords
 * reports records with new views as a JSON array. ImportAllRecords rebuilds the whole file from a
 * supplied list and zeroes the new counters. Every method opens and disposes its own connection
 * through GetConString, which CSubscriptionResponse also uses for its licence collection in the
 * same file.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace WinPlayWPF
{
    public class CVideoViewData
    {
        /// <summary>
        /// Collection name inside the shared database file, which also holds the tbllicensedata
        /// collection.
        /// </summary>
        private const string tblVideoViewData = "tblvideoviewdata";
        /// <summary>
        /// Resolves to LocalApplicationData, then App.APPDATA_FOLDER_PRODUCERCOMPANY, then h.file;
        /// both collections live in this one file.
        /// </summary>
        static internal readonly string _dbPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.APPDATA_FOLDER_PRODUCERCOMPANY), "h.file");
        public CVideoViewData() { }
        /// <summary>
        /// An int BsonId of 0 makes LiteDB assign the next auto-incremented id on insert.
        /// </summary>
        [BsonId]
        public int id { get; set; }
        public int idAtServer { get; set; }
        public int idFKSubscription { get; set; }
        public String guid { get; set; }
        public String package { get; set; }
        public int secondsWatched { get; set; }
        public int videoDurationSeconds { get; set; }
        public int viewCount { get; set; }
        public String title { get; set; }
        /// <summary>
        /// The new counters grow alongside secondsWatched and viewCount, and only ImportAllRecords
        /// sets them back to zero.
        /// </summary>
        public int newSecondsWatched { get; set; }
        public int newViewCount { get; set; }
        public int viewBoost { get; set; }




        internal static string EMailToUnderscoredSafe(string email)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < email.Length; i++)
            {
                if (Char.IsLetterOrDigit(email[i]) || '_' == email[i])
                {
                    sb.Append(email[i]);
                }
                else
                {
                    sb.Append('_');
                }
            }
            return sb.ToString().ToUpper();
        }



        internal static string GetConString()
        {
            // The password is CWatchData._PWD with an underscore appended after it.
            return String.Format(@"FileName=""{0}"";Password={1}_", _dbPath, CWatchData._PWD);

        }

        public static bool ImportAllRecords(List<CVideoViewData> allRecords)
        {

            // This deletes the whole file and its log (h-log.file), so the licence table stored in
            // it is wiped too. If a delete throws, nothing is imported and false is returned.
            try
            { File.Delete(_dbPath); File.Delete(Path.ChangeExtension(_dbPath, null) + "-log.file"); }
            catch
            {
                return false;
            }
            // Zeroing the new counters keeps imported records out of GetDirtyRecords, and id 0
            // lets LiteDB number them afresh in the recreated file.
            allRecords.ForEach(x =>
            {
                x.newSecondsWatched = 0;
                x.newViewCount = 0;
                x.id = 0;
            });


            // The file was just deleted, so opening it creates an empty database; an empty list
            // leaves the collection empty.
            using (var db = new LiteDatabase(GetConString()))
            {
                var col = db.GetCollection<CVideoViewData>(tblVideoViewData);
                col.Insert(allRecords);
                return true;
            }
        }

        /// <summary>
        /// Records against whatever video App.SERVER.VideoData currently describes; without a guid
        /// nothing is stored.
        /// </summary>
        public static void AddVideoViewSeconds(int inSeconds, bool incrementViewCount)
        {
            var inPackage = App.SERVER.VideoData.PackageID;
            var inGuid = App.SERVER.VideoData.VideoGuid;
            var videoName = App.SERVER.VideoData.VideoName;
            var duration = App.SERVER.VideoData.VideoDuration;
            if (string.IsNullOrEmpty(inGuid))
            {
                return;
            }

            using (var db = new LiteDatabase(GetConString()))
            {
                var col = db.GetCollection<CVideoViewData>(tblVideoViewData);
                // The same guid under a different package is a separate record.
                var dbitem = col.FindOne(x => x.guid == inGuid && x.package == inPackage);
                if (null == dbitem)
                {
                    // Inserting first gives the record its id, so the Update below finds it.
                    dbitem = new CVideoViewData() { guid = inGuid, newSecondsWatched = 0, newViewCount = 0, package = inPackage, secondsWatched = 0, title = videoName, videoDurationSeconds = duration, viewCount = 0 };
                    col.Insert(dbitem);
                }
                // E.g. viewCount 2, newViewCount 0, called with 30 and true: viewCount 3,
                // newViewCount 1, and both second totals rise by 30.
                if (incrementViewCount)
                {
                    dbitem.viewCount++;
                    dbitem.newViewCount++;
                }
                dbitem.secondsWatched += inSeconds;
                dbitem.newSecondsWatched += inSeconds;
                // The stored duration only grows; a shorter reported duration does not replace it.
                dbitem.videoDurationSeconds = Math.Max(dbitem.videoDurationSeconds, duration);
                col.Update(dbitem);
            }
        }

        /// <summary>
        /// packagePlays sums viewCount over all records of the package, this video included, e.g. 3
        /// + 5 = 8. It is set before the null check, so it is filled even when this video has no
        /// record; playCount and boost are then 0.
        /// </summary>
        public static void GetPackagePlaysAndPlayCountForThisVideo(out int playCount, out int packagePlays, out int boost, string inGuid, string inPackage)
        {
            using (var db = new LiteDatabase(GetConString()))
            {
                var col = db.GetCollection<CVideoViewData>(tblVideoViewData);
                var dbitem = col.FindOne(x => x.guid == inGuid && x.package == inPackage);
                var list = col.Find(x => x.package == inPackage, 0, int.MaxValue).ToList();
                packagePlays = list.Sum(x => x.viewCount);
                if (null == dbitem)
                {
                    playCount =0 ;
                    boost = 0;
                    return;
                }
                playCount = dbitem.viewCount;
                boost = dbitem.viewBoost;
            }
        }

        /// <summary>
        /// Returns the lifetime total, not newSecondsWatched, and 0 when the pair has no record.
        /// </summary>
        public static int GetSecondsWatched(string inGuid, string inPackage)
        {
            using (var db = new LiteDatabase(GetConString()))
            {
                var col = db.GetCollection<CVideoViewData>(tblVideoViewData);
                var dbitem = col.FindOne(x => x.guid == inGuid && x.package == inPackage);
                if (null == dbitem)
                {
                    return 0;
                }
                return dbitem.secondsWatched;
            }
        }

        /// <summary>
        /// Selects by newViewCount &gt; 0 only, so a record whose newSecondsWatched is positive
        /// while newViewCount is 0 is not selected.
        /// </summary>
        static List<CVideoViewData> GetDirtyRecords()
        {

            using (var db = new LiteDatabase(GetConString()))
            {
                var col = db.GetCollection<CVideoViewData>(tblVideoViewData);
                var list = col.Find(x => x.newViewCount>0,0,int.MaxValue).ToList();
                return list;
            }
        }

        /// <summary>
        /// Builds JSON by hand. title and package are escaped with JavaScriptStringEncode, while
        /// guid is written unescaped. No dirty records gives "[]". Reading does not clear the new
        /// counters.
        /// </summary>
        public static string GetJSONForNewRecords()
        {

            StringBuilder sb = new StringBuilder("[");
            var list = GetDirtyRecords();
            for (int i = 0; i < list.Count; i++)
            {
                var dbitem = list[i];
                // Writes a comma before every element except the first.
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat(@"{{""guid"":""{0}"",""newSecondsWatched"":{1},""videoDurationSeconds"":{2},""newViewCount"":{3},""title"":""{4}"",""package"":""{5}""}}", dbitem.guid, dbitem.newSecondsWatched, dbitem.videoDurationSeconds, dbitem.newViewCount, HttpUtility.JavaScriptStringEncode(dbitem.title), HttpUtility.JavaScriptStringEncode(dbitem.package));


            }
            sb.Append("]");
            return sb.ToString();
        }


    }
}
