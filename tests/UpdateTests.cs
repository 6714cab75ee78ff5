/*
 * Runs the update path end to end against the test server. The test writes the update XML and the
 * zip that the XML names, downloads and deserializes the XML, then downloads the zip from
 * UpdateAppUrl and unzips it over an install folder holding an old main program. The checks cover
 * overwriting, nested folders, a folder with no entry of its own, an entry whose name leads
 * outside the root, and an empty entry.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Download;
using ICSharpCode.SharpZipLib.Zip;
using UpdateTool.Common;
using UpdateTool.Models;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        [Fact]
        public async Task Update_DownloadsXmlAndZip_UnzipsOverRoot()
        {
            // The server's files: the update XML and, beside it, the zip that it names.
            string serverDir = Path.Combine(UpdateServer.Root, "update", "mobilepickertools");
            Directory.CreateDirectory(serverDir);
            // Only MajorVersion is set; it is read back later to show that the XML survived the
            // download.
            Utility.XmlSerializeObj(Path.Combine(serverDir, "mobilepickertools.xml"), new UpdateInfoModel
            {
                UpdateAppUrl = UpdateServer.Url("update/mobilepickertools/update.zip"),
                MajorVersion = 2,
            });
            // The zip is written where UpdateAppUrl points on the server.
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(serverDir, "update.zip"))))
            {
                zip.PutNextEntry(new ZipEntry("MobilePickerTools.exe"));
                // Each count is the UTF-8 byte length of its ASCII text: "new main" is 8 bytes.
                zip.Write(Encoding.UTF8.GetBytes("new main"), 0, 8);
                // Entries ending in "/" are folders.
                zip.PutNextEntry(new ZipEntry("system/"));
                zip.PutNextEntry(new ZipEntry("system/lib/"));
                zip.PutNextEntry(new ZipEntry("system/lib/a.dll"));
                zip.Write(Encoding.UTF8.GetBytes("nested"), 0, 6);
                // A file whose folder has no entry of its own, and one whose name leads out of the root.
                zip.PutNextEntry(new ZipEntry("plugins/p.dll"));
                zip.Write(Encoding.UTF8.GetBytes("plugin"), 0, 6);
                zip.PutNextEntry(new ZipEntry("../outside.txt"));
                zip.Write(Encoding.UTF8.GetBytes("outside"), 0, 7);
                // A zero-size compressed entry is skipped.
                zip.PutNextEntry(new ZipEntry("empty.txt") { CompressionMethod = CompressionMethod.Stored, Size = 0, Crc = 0 });
            }

            // The XML and the zip share one save folder; their file names differ.
            string savePath = UpdateServer.NewFolder();
            UpdateInfoModel model;
            using (var downloader = new Downloader(UpdateServer.Url("update/mobilepickertools/mobilepickertools.xml"), savePath))
            {
                await downloader.DownloadAsync();
                Assert.True(downloader.IsComplete);
                model = Utility.XmlDeserializeObj<UpdateInfoModel>(downloader.FullName);
            }
            Assert.Equal(2, model.MajorVersion);

            // The install folder sits inside a fresh folder of its own, so an "outside.txt"
            // escaping by ".." would land in that folder and be found by the check below.
            string root = Directory.CreateDirectory(Path.Combine(UpdateServer.NewFolder(), "install")).FullName;
            // The old main program is expected to be replaced by the zip's copy.
            File.WriteAllText(Path.Combine(root, "MobilePickerTools.exe"), "old main");
            using (var downloader = new Downloader(model.UpdateAppUrl, savePath))
            {
                await downloader.DownloadAsync();
                Assert.True(downloader.IsComplete);
                CompressHelper.UnZip(downloader.FullName, root);
            }

            Assert.Equal("new main", File.ReadAllText(Path.Combine(root, "MobilePickerTools.exe")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(root, "system", "lib", "a.dll")));
            Assert.Equal("plugin", File.ReadAllText(Path.Combine(root, "plugins", "p.dll")));
            Assert.False(File.Exists(Path.Combine(root, "..", "outside.txt")));
            Assert.False(File.Exists(Path.Combine(root, "empty.txt")));
        }
    }
}
