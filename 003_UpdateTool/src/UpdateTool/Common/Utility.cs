/*
 * Helpers shared by the updater. They locate the update description, save and load typed objects
 * as XML, and give the download folder beside the tool's folder. They also launch the main program
 * and normalise the base directory. The window calls them around each stage of an update, and App
 * uses the base directory to find the main program.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace UpdateTool.Common
{
    public class Utility
    {
        /// <summary>
        /// 获取检查更新的配置文件地址
        /// </summary>
        public static string ConfigUrl
        {
            get
            {
                try
                {
                    // Reads the UpdateConfig app setting. A missing or empty value, or a
                    // configuration read that throws, falls back to the built-in address.
                    string config = ConfigurationManager.AppSettings["UpdateConfig"];
                    if (string.IsNullOrEmpty(config))
                        config = "http://203.0.113.10:9003/update/mobilepickertools/mobilepickertools.xml";

                    return config;
                }
                catch
                {
                    return "http://203.0.113.10:9003/update/mobilepickertools/mobilepickertools.xml";
                }
            }
        }

        /// <summary>
        /// 增加xml文件序列化方法
        /// </summary>
        /// <param name="filename">序列化后文件保存地址及名称</param>
        /// <param name="entity">强类型实体类</param>
        /// <typeparam name="T">强类型实体</typeparam>
        public static void XmlSerializeObj<T>(string filename, T entity) where T : new()
        {
            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                using (TextWriter writer = new StreamWriter(filename))
                {
                    mySerializer.Serialize(writer, entity);
                }
            }
            catch
            {
                // After any failure it waits 100 ms and tries once more, and a second failure
                // propagates to the caller.
                Thread.Sleep(100);
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                using (TextWriter writer = new StreamWriter(filename))
                {
                    mySerializer.Serialize(writer, entity);
                }
            }
        }

        /// <summary>
        /// Xml文件反序列化
        /// </summary>
        /// <param name="filename">需要反序列化文件地址及名称</param>
        /// <returns>返回强类型实体</returns>
        public static T XmlDeserializeObj<T>(string filename) where T : new()
        {
            // A missing file throws. A file that fails to parse returns default(T), which is null
            // for class types.
            if (!File.Exists(filename))
                throw new FileNotFoundException();
            try
            {
                T entity = new T();
                using (FileStream reader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(T));

                    entity = (T)mySerializer.Deserialize(reader);
                }

                return entity;
            }
            catch
            {
                return default(T);
            }
        }

        public static string SavePath
        {
            get
            {
                string dir = GetCurrentDirectory();
                DirectoryInfo di = new DirectoryInfo(dir);
                // For a base directory C:\a\b\tool\ this gives C:\a\b\download, and the folder is
                // created on first access.
                string savePath = Path.Combine(di.Parent.FullName, "download");
                if (!Directory.Exists(savePath)) Directory.CreateDirectory(savePath);

                return savePath;
            }
        }

        public static void StartMain()
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = Constant.MainAppName;
            // Passes -update as the only argument. Constant.MainAppName must already be set by
            // App_Startup or by the version check.
            info.Arguments = "-update";

            Process.Start(info);
        }

        public static string GetCurrentDirectory()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;

            // Forward slashes become backslashes, and exactly one trailing backslash is kept, so
            // C:/a/tool and C:\a\tool\\ both become C:\a\tool\.
            dir = dir.Replace("/", "\\").TrimEnd('\\') + "\\";

            return dir;
        }

    }
}
