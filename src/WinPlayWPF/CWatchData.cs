namespace WinPlayWPF
{
    internal static class CWatchData
    {
        /// <summary>
        /// Part of the password of the encrypted data file; see CVideoViewData.GetConString.
        /// </summary>
        internal const string _PWD = "wPw7vd4tH";
    }
}
