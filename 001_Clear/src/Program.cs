/*
 * Records that a cleanup has run by writing the current time into a text file beside this
 * executable. It then deletes everything in the parent directory except a fixed set of files, the
 * .pdb files and three subfolders. Finally it starts an executable from that parent directory with
 * a "-clear" argument. DeleteFiles and DeleteFolders do the deleting; they print each item and
 * carry on past failures on single items. Both the install directory and the restarted program are
 * found by going one level up from the base directory that GetCurrentDirectory returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Clear
{
    class Program
    {
        static void Main(string[] args)
        {
            // A file or folder that cannot be deleted is reported and left; any other exception
            // skips every remaining step, including the restart, and exits without output.
            try
            {
                // FileMode.Create replaces any earlier mark file, so it holds a single line in the
                // yyyy-MM-dd HH:mm:ss form with the time of the latest run.
                string markFile = Path.Combine(GetCurrentDirectory(), "hascleared.txt");
                FileStream fs = new FileStream(markFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite);
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();

                Console.WriteLine("清理应用程序历史遗留目录，更新目录到最新……");
                DeleteUselessFiles();

                Console.WriteLine("清理完成，3 秒后重新启动清水蛙");
                System.Threading.Thread.Sleep(3000);

                string currentDir = GetCurrentDirectory();
                DirectoryInfo di = new DirectoryInfo(currentDir);
                // This is the same parent directory that DeleteUselessFiles cleaned, and the
                // executable started from it is one of the files kept there.
                string updateDir = di.Parent.FullName;
                string programFile = Path.Combine(updateDir, "MobilePickerTools.exe");

                // With UseShellExecute false the file is started directly rather than through the
                // shell. The new process is not waited on, so Main returns right after starting
                // it.
                ProcessStartInfo startInfo =
                    new ProcessStartInfo()
                    {
                        WindowStyle = ProcessWindowStyle.Normal,
                        UseShellExecute = false,
                        FileName = programFile,
                        Arguments = "-clear"
                    };
                Process.Start(startInfo);
            }
            catch
            {

            }
        }

        static void DeleteUselessFiles()
        {
            string installDir = GetParentDir(GetCurrentDirectory());

            #region 删除文件
            {

                // The .pdb filter is case-sensitive, so a file ending in ".PDB" is still deleted.
                List<string> files = Directory.GetFiles(installDir).Where(x => !x.EndsWith(".pdb")).ToList();
                List<FileInfo> excepts = new List<FileInfo>();
                // DeleteFiles matches kept files by full path, ignoring case. Any other file at
                // the top level of the install directory is deleted.
                excepts.Add(new FileInfo(Path.Combine(installDir, "MobilePickerTools.exe.config")));
                excepts.Add(new FileInfo(Path.Combine(installDir, "MobilePickerTools.exe")));
                excepts.Add(new FileInfo(Path.Combine(installDir, "清水蛙.url")));
                excepts.Add(new FileInfo(Path.Combine(installDir, "Uninstall.dat")));
                excepts.Add(new FileInfo(Path.Combine(installDir, "Uninstall.exe")));
                DeleteFiles(files, excepts);
            }
            #endregion

            #region 删除目录
            {
                // Only direct subfolders are listed. Because recursive is true, each one not kept
                // is removed together with all its contents.
                List<string> folders = Directory.GetDirectories(installDir).ToList();
                List<string> excepts = new List<string>();
                excepts.Add(Path.Combine(installDir, "本地数据"));
                excepts.Add(Path.Combine(installDir, "system"));
                excepts.Add(Path.Combine(installDir, "icon"));
                DeleteFolders(folders, excepts, true);
            }
            #endregion
        }

        /// <summary>
        /// Deletes each path unless its full path equals, ignoring case, that of an entry in
        /// excepts; a null or empty excepts deletes every path. A missing file is skipped silently,
        /// and an error on one file is printed before the loop moves to the next.
        /// </summary>
        static void DeleteFiles(List<string> files, List<FileInfo> excepts = null)
        {
            foreach (var file in files)
            {
                try
                {
                    var fi = new FileInfo(file);
                    if (!File.Exists(file))
                    {
                        // pass
                    }

                    else
                    {
                        if (excepts == null || excepts.Any() == false)
                        {
                            File.Delete(file);
                            Console.WriteLine("删除文件 " + file);
                        }
                        else if (excepts.Any(x => x.FullName.ToLower() == fi.FullName.ToLower()))
                        {
                            continue;
                        }
                        else
                        {
                            File.Delete(file);
                            Console.WriteLine("删除文件 " + file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("删除文件失败 " + file + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Both lists are lowercased first, so kept folders match regardless of case. With
        /// recursive false, DirectoryInfo.Delete throws on a non-empty folder, and that error is
        /// caught and printed as a failure.
        /// </summary>
        static void DeleteFolders(List<string> folders, List<string> excepts = null, bool recursive = false)
        {
            if (excepts != null)
                excepts = excepts.Select(x => x.ToLower()).ToList();
            if (folders != null && folders.Any())
                folders = folders.Select(x => x.ToLower()).ToList();

            // Turning each kept path into a DirectoryInfo normalizes it, so it compares with
            // di.FullName in the same form.
            var exceptsDirInfo = excepts == null
                ? new List<DirectoryInfo>()
                : excepts.Select(x => new DirectoryInfo(x)).ToList();
            foreach (var folder in folders)
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(folder);
                    if (!di.Exists)
                    {

                    }
                    else
                    {
                        if (excepts == null || excepts.Any() == false)
                        {
                            di.Delete(recursive);
                            Console.WriteLine("删除目录 " + di.FullName);
                        }
                        else if (exceptsDirInfo.Any(x => x.FullName.ToLower() == di.FullName.ToLower()))
                        {
                            continue;
                        }
                        else
                        {
                            di.Delete(recursive);
                            Console.WriteLine("删除目录 " + di.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("删除目录失败 " + folder + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the base directory with forward slashes turned into backslashes and exactly one
        /// trailing backslash; for example, "C:/app/tool/" and "C:\app\tool" both become
        /// "C:\app\tool\".
        /// </summary>
        public static string GetCurrentDirectory()
        {
            string value = AppDomain.CurrentDomain.BaseDirectory;

            value = value.Replace("/", "\\").TrimEnd('\\') + "\\";
            return value;
        }

        /// <summary>
        /// Given "C:\app\tool\" this returns "C:\app"; the trailing backslash does not count as an
        /// extra level.
        /// </summary>
        public static string GetParentDir(string dir)
        {
            var info = new DirectoryInfo(dir);
            return info.Parent.FullName;
        }
    }
}
