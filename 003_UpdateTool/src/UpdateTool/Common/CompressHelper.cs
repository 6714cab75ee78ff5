/*
 * Extracts a zip archive into a target folder with SharpZipLib, reading entries one by one from a
 * ZipInputStream over the file. Directory entries become folders, and file entries are copied in
 * 2048-byte chunks. Any entry whose full path would fall outside the target root is skipped.
 */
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
            // 只解压到 unzippath 之内，路径指向其外的条目跳过
            string root = Path.GetFullPath(unzippath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            FileStream fileStreamIn = new FileStream(zipfilepath, FileMode.Open, FileAccess.Read);
            ZipInputStream zipInStream = new ZipInputStream(fileStreamIn);
            ZipEntry entry;
            try
            {
                while ((entry = zipInStream.GetNextEntry()) != null)
                {
                    // Entry names can include folders with forward slashes. GetFileName keeps only
                    // the last part, which is empty for a name ending in a slash.
                    string fileName = Path.GetFileName(entry.Name);
                    if (entry.IsDirectory)//是目录 
                    {
                        string directoryPath = Path.GetFullPath(Path.Combine(unzippath, entry.Name));
                        // The root ends with a separator, so a sibling such as C:\out2 cannot pass
                        // as C:\out. Names with .. that resolve outside the root are dropped.
                        if (!directoryPath.StartsWith(root))
                            continue;
                        Directory.CreateDirectory(directoryPath);
                    }
                    else
                    if (fileName != String.Empty)
                    {
                        // Entries that report a compressed size of zero produce no file at all.
                        if (entry.CompressedSize == 0)
                        {
                            continue;
                        }

                        // A failure on one file is swallowed, and extraction continues with the
                        // next entry.
                        try
                        {

                            string filePath = Path.GetFullPath(Path.Combine(unzippath, entry.Name));
                            // The same root check as for directories applies to file paths.
                            if (!filePath.StartsWith(root))
                                continue;
                            // 压缩包里可能没有文件所在目录的条目
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                            using (FileStream fileStreamOut = File.Create(filePath))
                            {
                                int count = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Read returns bytes of the current entry only and returns 0
                                    // at its end, which ends this copy loop.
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
            }
            finally
            {
                // Runs even when GetNextEntry throws outside the per-file catch, and that
                // exception still reaches the caller.
                zipInStream.Close();
            }
        }
    }
}
