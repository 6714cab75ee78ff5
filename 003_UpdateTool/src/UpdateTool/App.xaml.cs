/*
 * Sets up the update tool process. The constructor lets only one instance run and hooks startup,
 * where command-line arguments fill the shared Constant values that the window reads later. The
 * first argument is the package URL and the second the main program path. When no path arrives, it
 * falls back to an executable two folders above the tool's own directory.
 */
using System.Threading;
using System.Windows;
using UpdateTool.Common;

namespace UpdateTool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private Mutex _mutex = null;
        public App()
        {
            try
            {
                // A second instance shuts down here, before any startup handler is attached.
                CheckIsStart();

                Startup += App_Startup;
                Exit += App_Exit;
            }
            catch
            {
                // ignored
            }
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // ignored
            }
            catch
            {
                // ignored
            }
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                #region 参数解析
                // No arguments leaves both Constant values unset, so the window runs its own
                // version check.
                if (e.Args.Length != 0)
                {
                    Constant.ZipUrl = e.Args[0];
                    if (e.Args.Length > 1)
                        Constant.MainAppName = e.Args[1];
                }

                if (string.IsNullOrEmpty(Constant.MainAppName))
                {
                    #region 参数解析

                    string dir = Utility.GetCurrentDirectory();
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dir);
                    // For a base directory C:\a\b\tool\, Parent is C:\a\b and Parent.Parent is
                    // C:\a, where the main program is expected.
                    string root = di.Parent.Parent.FullName;

                    Constant.MainAppName = System.IO.Path.Combine(root, "MobilePickerTools.exe");

                    #endregion
                }
                #endregion
            }
            catch
            {
                // ignored
            }
        }

        private void CheckIsStart()
        {
            _mutex = new Mutex(true, "solviza_UpdateTool");

            // WaitOne(0) returns at once. False means another process holds the named mutex, so
            // this one shuts down.
            bool isWait = _mutex.WaitOne(0, false);
            if (!isWait) Current.Shutdown(0);
        }
    }
}
