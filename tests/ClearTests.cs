/*
 * Runs Clear.exe under mono on a temporary install folder that holds three kinds of files: names
 * it must keep, files it must delete, and files made immutable so they cannot be deleted. The test
 * then checks that Clear wrote its marker, that deletions and folder removal match the expected
 * sets, and that Clear started the main program with -clear.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ClearTests
    {
        [Fact]
        public void Clear_DeletesAllButKeptNames_AndRestartsMainProgram()
        {
            // DeleteFolders lowers folder paths and Linux is case-sensitive, so the whole path
            // is lowercase.
            string install = Path.Combine(UpdateServer.NewFolder(), "install");
            string bin = Path.GetDirectoryName(typeof(ClearTests).Assembly.Location);
            // Each of these must survive the clear, by extension (.pdb), by exact name, or by
            // lying under the system, icon or 本地数据 folders.
            string[] keptFiles = { "MobilePickerTools.exe.config", "清水蛙.url", "Uninstall.dat", "Uninstall.exe", "a.pdb", "system/Clear.exe", "icon/i.png", "本地数据/d/data.txt" };
            string[] goneFiles = { "old.dll", "readme.txt", "plugins/p.dll", "cache/deep/c.bin" };
            // Immutable files stand in for files locked on Windows: root can delete anything else.
            string[] lockedFiles = { "locked.dll", "locked/l.dll" };
            // Each file's content is its own relative path, so no file is empty.
            foreach (string file in keptFiles.Concat(goneFiles).Concat(lockedFiles))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(install, file)));
                File.WriteAllText(Path.Combine(install, file), file);
            }
            // Overwrite is needed because system/Clear.exe was already written as a placeholder by
            // the loop above.
            File.Copy(Path.Combine(bin, "Clear.exe"), Path.Combine(install, "system/Clear.exe"), true);
            // The main program is copied in so Clear has something to restart; it records its
            // arguments in started.txt, which is checked at the end.
            File.Copy(Path.Combine(bin, "MobilePickerTools.exe"), Path.Combine(install, "MobilePickerTools.exe"));

            string lockedPaths = string.Join(" ", lockedFiles.Select(file => "\"" + Path.Combine(install, file) + "\""));
            // The immutable flag is set before Clear runs, and the finally clears it whatever
            // Clear does, so the files can be read and removed afterwards.
            Process.Start("chattr", "+i " + lockedPaths).WaitForExit();
            try
            {
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(install, "system/Clear.exe") + "\"") { UseShellExecute = false };
                // MONO_IOMAP=all makes mono resolve Windows-style paths on a case-sensitive file
                // system.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process clear = Process.Start(info))
                    Assert.True(clear.WaitForExit(30000));
            }
            finally
            {
                Process.Start("chattr", "-i " + lockedPaths).WaitForExit();
            }

            Assert.True(File.Exists(Path.Combine(install, "system/hascleared.txt")));
            // The locked files still exist, yet the deletable files are gone, so Clear carried on
            // past the files it could not delete.
            foreach (string file in keptFiles.Concat(lockedFiles))
                Assert.True(File.Exists(Path.Combine(install, file)), file);
            foreach (string file in goneFiles)
                Assert.False(File.Exists(Path.Combine(install, file)), file);
            // The emptied folders are removed too, including cache, whose file sat one level
            // deeper in cache/deep.
            Assert.False(Directory.Exists(Path.Combine(install, "plugins")));
            Assert.False(Directory.Exists(Path.Combine(install, "cache")));

            string started = Path.Combine(install, "started.txt");
            // Polls for up to 100 × 100 ms = 10 s, because Clear may exit before the program it
            // started has written started.txt.
            for (int i = 0; i < 100 && !(File.Exists(started) && new FileInfo(started).Length > 0); i++)
                Thread.Sleep(100);
            // The stub writes its arguments followed by a newline; Trim drops the newline, so this
            // checks that the only argument was -clear.
            Assert.Equal("-clear", File.ReadAllText(started).Trim());
        }
    }
}
