using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace UpdateTool.Common
{
    public class CompressHelper
    {
        /// <summary>
        /// 解压zip包
        /// </summary>
        /// <param name="zipfilepath">需要解压的Zip文件的绝对路径</param>
        /// <param name="unzippath">解压到指定的文件夹绝对路径</param>
        public static void UnZip(string zipfilepath, string unzippath)
        {
            FileStream fileStreamIn = new FileStream(zipfilepath, FileMode.Open, FileAccess.Read);
            ZipInputStream zipInStream = new ZipInputStream(fileStreamIn);
            ZipEntry entry;
            while ((entry = zipInStream.GetNextEntry()) != null)
            {
                string fileName = Path.GetFileName(entry.Name);
                if (entry.IsDirectory)//是目录 
                {
                    string directoryPath = Path.Combine(unzippath, entry.Name);
                    Directory.CreateDirectory(directoryPath);
                }
                else
                if (fileName != String.Empty)
                {
                    if (entry.CompressedSize == 0)
                    {
                        continue;
                    }

                    try
                    {

                        string filePath = Path.Combine(unzippath, entry.Name);
                        using (FileStream fileStreamOut = File.Create(filePath))
                        {
                            int count = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                count = zipInStream.Read(data, 0, data.Length);
                                if (count > 0)
                                {
                                    fileStreamOut.Write(data, 0, count);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            zipInStream.Close();
        }
    }
}
