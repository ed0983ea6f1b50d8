namespace WinPlayWPF
{
    /// <summary>
    /// The header of the video being served. VideoGuid is null until a video is opened.
    /// </summary>
    public class CVideoData
    {
        public string PackageID { get; set; }
        public string VideoGuid { get; set; }
        public string VideoName { get; set; }
        public int VideoDuration { get; set; }
    }
}
