/*
 * Each test runs a MediaController on a random loopback port, with its own temp file, and Dispose
 * removes both. The tests check that Open reads the JSON header line and serves only the bytes
 * after it, whole or as a range. They also check that a file without a header is refused.
 */
using System;
using System.IO;
using System.Net;
using WinPlayWPF;
using Xunit;

public class MediaControllerTests : IDisposable
{
    private readonly string file = Path.GetTempFileName();
    private readonly MediaController server;

    public MediaControllerTests()
    {
        // If the random port is already in use, the constructor throws and the test fails.
        server = new MediaController(null, new Random().Next(49000, 60000));
        server.Run();
    }

    public void Dispose()
    {
        server.Dispose();
        File.Delete(file);
    }

    private static HttpWebResponse Get(Uri uri, int from, int to)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
        request.Proxy = null;
        if (from >= 0)
        {
            // AddRange(2, 5) sends "bytes=2-5".
            request.AddRange(from, to);
        }
        return (HttpWebResponse)request.GetResponse();
    }

    private static string Body(HttpWebResponse response)
    {
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return reader.ReadToEnd();
        }
    }

    [Fact]
    public void OpenReadsTheHeaderAndServesTheBytesAfterIt()
    {
        // The header line is followed by 10 media bytes.
        File.WriteAllText(file, "{\"PackageID\":\"P1\",\"VideoGuid\":\"G1\",\"VideoName\":\"Intro\",\"VideoDuration\":42}\nABCDEFGHIJ");
        Uri uri = server.Open(file);

        Assert.Equal("P1", server.VideoData.PackageID);
        Assert.Equal("G1", server.VideoData.VideoGuid);
        Assert.Equal("Intro", server.VideoData.VideoName);
        Assert.Equal(42, server.VideoData.VideoDuration);

        HttpWebResponse whole = Get(uri, -1, -1);
        Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
        Assert.Equal("ABCDEFGHIJ", Body(whole));

        HttpWebResponse part = Get(uri, 2, 5);
        Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
        // Served length is 10, start 2, and end min(5, 9) = 5, giving "bytes 2-5/10" and the 4
        // bytes CDEF.
        Assert.Equal("bytes 2-5/10", part.Headers["Content-Range"]);
        Assert.Equal("CDEF", Body(part));
    }

    [Fact]
    public void OpenRefusesAFileWithoutHeaderAndKeepsVideoData()
    {
        File.WriteAllText(file, "raw media bytes\nmore bytes");

        // The line before '\n' is not JSON, so deserializing throws before VideoData is assigned.
        Assert.ThrowsAny<Exception>(() => server.Open(file));
        // VideoData is still the initial empty CVideoData, whose VideoGuid is null.
        Assert.Null(server.VideoData.VideoGuid);
    }
}
