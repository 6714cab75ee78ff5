/*
 * Checks Utility's XML helpers with UpdateInfoModel. A round trip keeps the URL and all four
 * version numbers, and the root element takes the class name. A missing file throws
 * FileNotFoundException. A file of another shape gives null instead of an exception.
 */
using System.IO;
using UpdateTool.Common;
using UpdateTool.Models;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UpdateInfoModel_RoundTripsThroughXml()
        {
            string file = Path.Combine(UpdateServer.NewFolder(), "update.xml");
            Utility.XmlSerializeObj(file, new UpdateInfoModel
            {
                UpdateAppUrl = "http://127.0.0.1:9003/update.zip",
                MajorVersion = 1,
                MinorVersion = 2,
                BuildVersion = 3,
                PrivateVersion = 4,
            });

            Assert.Contains("<UpdateInfoModel", File.ReadAllText(file));
            UpdateInfoModel model = Utility.XmlDeserializeObj<UpdateInfoModel>(file);
            Assert.Equal("http://127.0.0.1:9003/update.zip", model.UpdateAppUrl);
            // The four numbers are compared as one array, so a single assert covers them all.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { model.MajorVersion, model.MinorVersion, model.BuildVersion, model.PrivateVersion });
        }

        [Fact]
        public void XmlDeserializeObj_MissingFileThrows_OtherFileGivesNull()
        {
            string dir = UpdateServer.NewFolder();
            Assert.Throws<FileNotFoundException>(() => Utility.XmlDeserializeObj<UpdateInfoModel>(Path.Combine(dir, "none.xml")));

            string file = Path.Combine(dir, "other.xml");
            File.WriteAllText(file, "<html><body>404</body></html>");
            // An HTML error page saved in place of the update XML yields null, so a caller must
            // check the result before using it.
            Assert.Null(Utility.XmlDeserializeObj<UpdateInfoModel>(file));
        }
    }
}
