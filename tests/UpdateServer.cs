using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// The update server of stubs/update-server, started by test.sh on 127.0.0.1:9003 over the
    /// folder in UPDATE_SERVER_ROOT.
    /// </summary>
    static class UpdateServer
    {
        public static string Root => Environment.GetEnvironmentVariable("UPDATE_SERVER_ROOT");

        public static string Url(string name) => "http://127.0.0.1:9003/" + name;

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
