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
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string[] keptFiles = { "MobilePickerTools.exe.config", "清水蛙.url", "Uninstall.dat", "Uninstall.exe", "a.pdb", "system/Clear.exe", "icon/i.png", "本地数据/d/data.txt" };
            string[] goneFiles = { "old.dll", "readme.txt", "plugins/p.dll", "cache/deep/c.bin" };
            foreach (string file in keptFiles.Concat(goneFiles))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(install, file)));
                File.WriteAllText(Path.Combine(install, file), file);
            }
            File.Copy(Path.Combine(bin, "Clear.exe"), Path.Combine(install, "system/Clear.exe"), true);
            File.Copy(Path.Combine(bin, "MobilePickerTools.exe"), Path.Combine(install, "MobilePickerTools.exe"));

            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(install, "system/Clear.exe") + "\"") { UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process clear = Process.Start(info))
                Assert.True(clear.WaitForExit(30000));

            Assert.True(File.Exists(Path.Combine(install, "system/hascleared.txt")));
            foreach (string file in keptFiles)
                Assert.True(File.Exists(Path.Combine(install, file)), file);
            foreach (string file in goneFiles)
                Assert.False(File.Exists(Path.Combine(install, file)), file);
            Assert.False(Directory.Exists(Path.Combine(install, "plugins")));
            Assert.False(Directory.Exists(Path.Combine(install, "cache")));

            string started = Path.Combine(install, "started.txt");
            for (int i = 0; i < 100 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.Equal("-clear", File.ReadAllText(started).Trim());
        }
    }
}
