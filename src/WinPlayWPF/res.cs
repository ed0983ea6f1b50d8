/*
 * Reads assemblies embedded as manifest resources of this program, one property per library. Each
 * access reads the resource anew into a fresh array.
 */
using System.IO;

namespace WinPlayWPF
{
    /// <summary>
    /// Assemblies embedded in this program, for App's AssemblyResolve handler. An assembly that
    /// is not embedded gives null.
    /// </summary>
    internal static class res
    {
        internal static byte[] LiteDB { get { return Read("LiteDB.dll"); } }
        internal static byte[] Vlc_DotNet_Core { get { return Read("Vlc.DotNet.Core.dll"); } }
        internal static byte[] Vlc_DotNet_Core_Interops { get { return Read("Vlc.DotNet.Core.Interops.dll"); } }
        internal static byte[] Vlc_DotNet_Forms { get { return Read("Vlc.DotNet.Forms.dll"); } }

        private static byte[] Read(string name)
        {
            // The name must match the embedded resource name exactly; an unknown name gives a null
            // stream.
            using (Stream stream = typeof(res).Assembly.GetManifestResourceStream(name))
            {
                if (null == stream)
                {
                    return null;
                }
                // The whole resource is copied, so the caller gets all its bytes at once.
                MemoryStream memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
