/*
 * Holds the update XML's contents: the address of the update package and four version numbers,
 * which Utility writes to and reads from XML.
 */
namespace UpdateTool.Models
{
    /// <summary>
    /// 升级配置文件(服务器上的 xml)
    /// </summary>
    public class UpdateInfoModel
    {
        /// <summary>
        /// 升级包地址
        /// </summary>
        public string UpdateAppUrl { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public int BuildVersion { get; set; }

        public int PrivateVersion { get; set; }
    }
}
