using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace WinPlayWPF
{
    /// <summary>
    /// Serves the video being played over HTTP on this machine. A video file starts with one line
    /// of JSON (CVideoData) ended by '\n'; only the media bytes after it are served.
    /// </summary>
    public class MediaController : IDisposable
    {
        private const int MaxHeaderLength = 65536;
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private string videoPath;
        private long mediaOffset;

        public CVideoData VideoData { get; private set; } = new CVideoData();

        /// <summary>
        /// Starts listening at once, so a port in use throws. A null address means loopback.
        /// </summary>
        public MediaController(IPAddress address, int port)
        {
            prefix = string.Format("http://{0}:{1}/", null == address ? "localhost" : address.ToString(), port);
            listener.Prefixes.Add(prefix);
            listener.Start();
        }

        /// <summary>
        /// Serves requests in the background until Dispose.
        /// </summary>
        public void Run()
        {
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(state => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads the file's header into VideoData and serves the file from now on. A file without
        /// the header throws and leaves VideoData as it was.
        /// </summary>
        public Uri Open(string path)
        {
            CVideoData data;
            long offset;
            using (FileStream file = File.OpenRead(path))
            {
                List<byte> header = new List<byte>();
                int b;
                while ((b = file.ReadByte()) != -1 && b != '\n' && header.Count < MaxHeaderLength)
                {
                    header.Add((byte)b);
                }
                if (b != '\n')
                {
                    throw new InvalidDataException("The file has no video header.");
                }
                data = new JavaScriptSerializer().Deserialize<CVideoData>(Encoding.UTF8.GetString(header.ToArray()));
                offset = file.Position;
            }
            if (null == data || string.IsNullOrEmpty(data.VideoGuid))
            {
                throw new InvalidDataException("The file has no video header.");
            }
            lock (listener)
            {
                VideoData = data;
                videoPath = path;
                mediaOffset = offset;
            }
            return new Uri(prefix + "video");
        }

        /// <summary>
        /// Answers with the media bytes: all with 200, or one "bytes=a-b" / "bytes=a-" range with 206.
        /// </summary>
        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path;
                long offset;
                lock (listener)
                {
                    path = videoPath;
                    offset = mediaOffset;
                }
                if (null == path)
                {
                    response.StatusCode = 404;
                    return;
                }
                using (FileStream file = File.OpenRead(path))
                {
                    long length = file.Length - offset;
                    long start = 0;
                    long end = length - 1;
                    string range = context.Request.Headers["Range"];
                    if (null != range && range.StartsWith("bytes="))
                    {
                        string[] parts = range.Substring(6).Split('-');
                        start = long.Parse(parts[0]);
                        if (parts[1].Length > 0)
                        {
                            end = Math.Min(long.Parse(parts[1]), end);
                        }
                        response.StatusCode = 206;
                        response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, length));
                    }
                    response.AddHeader("Accept-Ranges", "bytes");
                    response.ContentType = "video/mp4";
                    response.ContentLength64 = end - start + 1;
                    file.Position = offset + start;
                    byte[] buffer = new byte[81920];
                    long left = end - start + 1;
                    int read;
                    while (left > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                    {
                        response.OutputStream.Write(buffer, 0, read);
                        left -= read;
                    }
                }
            }
            catch
            {
                // A bad range, or a player that stopped reading: the answer ends here.
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
