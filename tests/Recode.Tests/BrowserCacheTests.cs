/*
 * Scans a fake user cache folder with the reader call and content-type filter of the online-media
 * import, then checks which cache files are found, how each is attributed and typed, and that
 * copying one yields only the video bytes. The constructor points LocalAppData at the test folder
 * so the scan reads the files written there, and Dispose restores it. Helpers build the entries
 * byte by byte: Chromium simple-cache files with their end records, Firefox cache2 files with a
 * trailing metadata offset, and plain files with no cache framing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellemex.Recode.Utilities.BrowserCacheReader;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The browser-cache scan as ImportOnlineMediaVM.ReloadCache runs it (its reader call and content-type
    // filter) and the copy SaveSelectedFiles makes. The VM itself cannot be built under Mono: its list holds
    // BrowserCacheVideoFile, which has a BitmapImage field (PresentationCore).
    public class BrowserCacheTests : TempFolderTestBase
    {
        /// <summary>
        /// Both magic values are written verbatim by SimpleEntry, the first at the start of an
        /// entry and the second in each end record unless a test passes another.
        /// </summary>
        private const ulong SimpleInitialMagic = 0xfcfb6d1ba7725c30, SimpleFinalMagic = 0xf4fa6f45970d41d8;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the value from before
        /// the override, and Dispose puts that value back.
        /// </summary>
        private readonly string _oldLocalAppData = Environment.GetEnvironmentVariable("LocalAppData");

        public BrowserCacheTests()
        {
            Environment.SetEnvironmentVariable("LocalAppData", Folder);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("LocalAppData", _oldLocalAppData);
            base.Dispose();
        }

        /// <summary>The reader call and filter of ImportOnlineMediaVM.ReloadCache.</summary>
        private static List<IBrowserCacheFile> ScanAsTheDialogDoes()
        {
            // Contains rather than equality lets a header such as "video/mp4; codecs=avc1"
            // through; null and invalid entries are then dropped.
            return new BrowserCacheReader().GetCacheEntries(a => a.Contains("video/mp4") || a.Contains("video/flv")
                                                                 || a.Contains("video/x-flv") || a.Contains("application/octet-stream"))
                                           .Where(a => a != null && a.IsValid).ToList();
        }

        private static byte[] Body(string signature, int offset, int length)
        {
            var body = new byte[length];
            // Every byte but the last four gets a value from 1 to 251, never zero (i = 250 gives
            // 251, i = 251 gives 1 again), so the body differs from an all-zero file.
            for (int i = 0; i < length - 4; i++)
                body[i] = (byte)(i % 251 + 1);
            // Code page 28591 (ISO-8859-1) turns each char below 256 into the byte of the same
            // value, so escapes such as "\xFF" reach the body as single bytes.
            System.Text.Encoding.GetEncoding(28591).GetBytes(signature).CopyTo(body, offset);
            return body;
        }

        /// <summary>A Chromium simple-cache entry: header, key, body, end record, HTTP headers, end record.</summary>
        private static byte[] SimpleEntry(byte[] body, string headers, ulong finalMagic = SimpleFinalMagic)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            byte[] key = System.Text.Encoding.ASCII.GetBytes("1/0/https://video.example/clip");
            byte[] head = System.Text.Encoding.ASCII.GetBytes(headers);
            // Header: the magic, a version of 5, the key length and two zero words, followed by
            // the key itself.
            writer.Write(SimpleInitialMagic);
            writer.Write(5u);
            writer.Write((uint)key.Length);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write(key);
            writer.Write(body);
            // The body and the header block each get an end record carrying its size, so a reader
            // can locate both streams from the file's end.
            WriteEndRecord(writer, finalMagic, body.Length);
            writer.Write(head);
            WriteEndRecord(writer, finalMagic, head.Length);
            return stream.ToArray();
        }

        private static void WriteEndRecord(BinaryWriter writer, ulong magic, int streamSize)
        {
            writer.Write(magic);
            // Two zero words, then the stream size, then a trailing zero word.
            writer.Write(0u);
            writer.Write(0u);
            writer.Write((uint)streamSize);
            writer.Write(0u);
        }

        /// <summary>A Firefox cache2 entry: body, metadata with the response head, big-endian offset of the metadata.</summary>
        private static byte[] FirefoxEntry(byte[] body, string contentType)
        {
            byte[] metadata = System.Text.Encoding.ASCII.GetBytes(":https://video.example/clip.flv\0response-head\0HTTP/1.1 200 OK\r\nContent-Type: "
                                                      + contentType + "\r\n\0");
            // On a little-endian host this reverses the length into big-endian; a body of 80000
            // bytes (0x00013880) ends the file with 00 01 38 80.
            byte[] offset = BitConverter.GetBytes(body.Length).Reverse().ToArray();
            return body.Concat(metadata).Concat(offset).ToArray();
        }

        private string Write(string relativeFolder, string name, byte[] content)
        {
            string folder = Path.Combine(Folder, relativeFolder);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void CachedVideosOfEachBrowserAreFoundAndCopiedWithoutTheirCacheData()
        {
            byte[] mp4 = Body("ftypisom", 4, 100000), flv = Body("FLV", 0, 80000), plainFlv = Body("FLV", 0, 70000);
            string chrome = Write(Path.Combine("Google", "Chrome", "User Data", "Default", "Cache", "Cache_Data"), "0a1b2c_0",
                                  SimpleEntry(mp4, "HTTP/1.1 200\0Content-Type: video/mp4; codecs=avc1\0"));
            string firefox = Write(Path.Combine("Mozilla", "Firefox", "Profiles", "x1.default", "cache2", "entries"), "9F8E7D",
                                   FirefoxEntry(flv, "video/x-flv"));
            string edge = Write(Path.Combine("Microsoft", "Edge", "User Data", "Profile 1", "Cache"), "f_00001a", plainFlv);

            // Keyed by LocalPath so each expectation below can look up the entry for its own file.
            var found = ScanAsTheDialogDoes().ToDictionary(e => e.LocalPath);

            Assert.Equal(new[] { chrome, edge, firefox }.OrderBy(p => p), found.Keys.OrderBy(p => p));
            Assert.Equal(BrowserType.Chrome, found[chrome].Origin);
            Assert.Equal("video/mp4", found[chrome].ContentType);
            Assert.Equal(BrowserType.Firefox, found[firefox].Origin);
            Assert.Equal("video/x-flv", found[firefox].ContentType);
            Assert.Equal(BrowserType.Edge, found[edge].Origin);
            // The Edge file has no cache framing or headers, so the reported type can only come
            // from its own bytes.
            Assert.Equal("video/x-flv", found[edge].ContentType);

            foreach (var expected in new[] { Tuple.Create(chrome, mp4), Tuple.Create(firefox, flv), Tuple.Create(edge, plainFlv) })
            {
                // A fresh GUID name for each copy keeps the three copies apart.
                string copy = Path.Combine(Folder, "OnlineMedia" + Guid.NewGuid().ToString("N"));
                // Size and copied bytes equal the bare body, so the key, end records and HTTP
                // headers are all left out of the copy.
                Assert.Equal(expected.Item2.Length, found[expected.Item1].Size);
                Assert.True(found[expected.Item1].CopyTo(copy));
                Assert.Equal(expected.Item2, File.ReadAllBytes(copy));
            }
        }

        [Fact]
        public void EntriesThatAreNoImportableVideoAreLeftOut()
        {
            string cache = Path.Combine("Google", "Chrome", "User Data", "Default", "Cache");
            Write(cache, "picture", SimpleEntry(Body("\xFF\xD8\xFF", 0, 90000), "Content-Type: image/jpeg\0"));
            // Same framing and type as the kept entry below, but with a body of 20000 bytes
            // instead of 90000.
            Write(cache, "small", SimpleEntry(Body("ftypisom", 4, 20000), "Content-Type: video/mp4\0"));
            // Only the end-record magic differs from a well-formed entry.
            Write(cache, "damaged", SimpleEntry(Body("ftypisom", 4, 90000), "Content-Type: video/mp4\0", finalMagic: 42));
            // Passes the octet-stream filter but is still left out.
            Write(cache, "webm", SimpleEntry(Body("\x1A\x45\xDF\xA3", 0, 90000), "Content-Type: application/octet-stream\0"));
            // A bare all-zero file with no signature.
            Write(cache, "f_000002", new byte[90000]);
            string sniffed = Write(cache, "unlabelled", SimpleEntry(Body("ftypmp42", 4, 90000), "Content-Type: application/octet-stream\0"));

            var found = ScanAsTheDialogDoes();

            // Only the octet-stream entry whose body carries an ftyp signature is kept, and it is
            // reported as video/mp4.
            Assert.Equal(new[] { sniffed }, found.Select(e => e.LocalPath));
            Assert.Equal("video/mp4", found[0].ContentType);
        }
    }
}
