/*
 * Tests the download classes against the local update server. The tests cover a multi-piece
 * download with progress reports, BaseDownloader's size query and inclusive byte ranges, and
 * argument checks. Two failure cases are covered: a file that disappears partway through a
 * download, then reappears for a retry; and a file that is missing from the start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Download;
using Download.Models;
using Xunit;

namespace Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Fills the file with random bytes seeded by its length, writes it to the server root and
        /// returns the bytes so the download can be compared with them.
        /// </summary>
        private static byte[] ServeFile(string name, int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(Path.Combine(UpdateServer.Root, name), data);
            return data;
        }

        [Fact]
        public async Task Downloader_FetchesWholeFileInMiBPieces()
        {
            byte[] data = ServeFile("big.bin", 2500000);
            var counts = new List<long>();
            int completes = 0;
            // The query string is sent but stays out of the file name.
            using (var downloader = new Downloader(UpdateServer.Url("big.bin?v=2"), UpdateServer.NewFolder()))
            {
                // Every progress report carries the full file size as Total.
                downloader.DownloadedBytes += (s, e) => { Assert.Equal(data.Length, e.Total); counts.Add(e.DownloadedCount); };
                downloader.DownloadComplete += (s, e) => completes++;
                await downloader.DownloadAsync();

                Assert.True(downloader.IsComplete);
                // Counts are cumulative: 2,500,000 bytes arrive as two full pieces of 1,048,576
                // bytes and a last piece of 402,848.
                Assert.Equal(new long[] { 1048576, 2097152, 2500000 }, counts);
                Assert.Equal(1, completes);
                // FileName comes from the URL path alone, "big.bin", without "?v=2".
                Assert.Equal("big.bin", downloader.FileName);
                Assert.Equal(data, File.ReadAllBytes(downloader.FullName));
            }
        }

        [Fact]
        public void BaseDownloader_SizeAndInclusiveRange()
        {
            byte[] data = ServeFile("range.bin", 5000);
            var downloader = new BaseDownloader();
            List<byte> bytes = null;

            Assert.Equal(5000, downloader.GetFileSize(UpdateServer.Url("range.bin")));
            // The range 10 to 109 includes both ends, so 100 bytes are returned and placed in the
            // list, which starts out null.
            Assert.Equal(100, downloader.Download(UpdateServer.Url("range.bin"), 10, 109, ref bytes));
            Assert.Equal(data.Skip(10).Take(100), bytes);

            Assert.Throws<ArgumentException>(() => downloader.GetFileSize(""));
            Assert.Throws<ArgumentException>(() => downloader.Download("", 0, 9, ref bytes));
        }

        [Fact]
        public async Task Downloader_BadUrlThrows_MissingFileReturnsIncomplete()
        {
            // A bare name with no scheme is rejected when the Downloader is built.
            Assert.Throws<ArgumentException>(() => new Downloader("update.zip", UpdateServer.NewFolder()));

            // A piece that fails leaves the helper ready for another go: the file of two pieces
            // vanishes after the first, and comes back.
            string file = Path.Combine(UpdateServer.Root, "gone.bin");
            // 1,048,676 bytes make one full piece plus a 100-byte piece, so deleting the file
            // after the first report makes the second request fail.
            byte[] data = ServeFile("gone.bin", 1048576 + 100);
            using (var helper = new DownloadHelper(UpdateServer.Url("gone.bin"), UpdateServer.NewFolder()))
            {
                Action<object, DownloadedBytesEventArgs> remove = (s, e) => File.Delete(file);
                helper.DownloadedBytes += remove;
                await Assert.ThrowsAsync<WebException>(() => helper.DownloadAsync());
                helper.DownloadedBytes -= remove;
                File.WriteAllBytes(file, data);
                helper.Url = UpdateServer.Url("gone.bin");
                await helper.DownloadAsync();
                Assert.True(helper.IsComplete);
                // The file matches the served bytes in full, so the failed first attempt did not
                // corrupt the retry.
                Assert.Equal(data, File.ReadAllBytes(helper.DownloadedFileName));
            }

            using (var downloader = new Downloader(UpdateServer.Url("none.zip"), UpdateServer.NewFolder()))
            {
                // A file that is not on the server reports a size of 0.
                Assert.Equal(0, downloader.FileSize);
                Task task = downloader.DownloadAsync();
                // The task only has to end within 10 s; WhenAny does not check whether it faulted.
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
                Assert.False(downloader.IsComplete);
            }
        }
    }
}
