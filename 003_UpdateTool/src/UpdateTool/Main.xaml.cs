/*
 * Runs the whole update inside the window. With no package URL given, it downloads the XML update
 * description and compares its version with the main program's file version. It then downloads the
 * package, unpacks it over the folder two levels above the tool, shows a countdown and restarts
 * the main program. Progress events scale byte counts onto MainEntity.Max, while a separate loop
 * animates the bar ahead of them. An exception anywhere in UpdateAsync still starts the main
 * program and shuts the tool down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Download;
using Download.Models;
using Protector.Entities;
using UpdateTool.Common;
using UpdateTool.Models;

namespace UpdateTool
{
    /// <summary>
    /// Main.xaml 的交互逻辑
    /// </summary>
    public partial class Main : Window
    {
        private MainEntity _view = null;

        /// <summary>
        /// Replaced by each package download, and read afterwards for IsComplete and the saved file
        /// path.
        /// </summary>
        private Downloader _downloader = null;
        public Main()
        {
            InitializeComponent();

            _view = new MainEntity();
            DataContext = _view;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the update as soon as the window loads. UpdateAsync handles its own errors
            // and ends the application itself.
            UpdateAsync();
        }

        private async Task UpdateAsync()
        {
            try
            {
                #region 检查升级
                _view.Info = "检查升级…";
                // With no URL from the command line, the version check decides whether one gets
                // set.
                if (string.IsNullOrEmpty(Constant.ZipUrl))
                {
                    await CheckShouldUpdate();
                }
                else
                {
                    // A URL from the command line skips the check, and this only waits one second
                    // on a worker thread.
                    await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
                }

                // A URL that is still empty means the check failed or found no newer version, so
                // the main program starts unchanged.
                if (string.IsNullOrEmpty(Constant.ZipUrl))
                {
                    Utility.StartMain();
                    Application.Current.Shutdown(0);
                    return;
                }
                #endregion

                _view.Info = "发现新版本，正在下载升级包……";
                _view.ProgressRate = 0;
                Task tsk = DownloadAsync(Constant.ZipUrl, Utility.SavePath);
                await tsk;
                // If the downloader did not report completion, the countdown runs and the tool
                // exits without starting the main program.
                if (!tsk.IsCompleted || (!_downloader.IsComplete))
                {
                    await Info("升级失败");

                    Application.Current.Shutdown(0);
                    return;
                }

                _view.Info = "正在升级……";

                string dir = Utility.GetCurrentDirectory();
                DirectoryInfo di = new DirectoryInfo(dir);
                // Unpacks over the folder two levels above the tool, the same folder where
                // App_Startup and CheckShouldUpdate look for the main program.
                string root = di.Parent.Parent.FullName;

                CompressHelper.UnZip(_downloader.FullName, root);

                // This blocks the UI thread for one second before the countdown.
                Thread.Sleep(1000);
                await Info("升级完成");
                Utility.StartMain();
                Application.Current.Shutdown(0);
            }
            catch
            {
                Utility.StartMain();
                Application.Current.Shutdown(0);

            }
        }

        private async Task DownloadAsync(string url, string savePath)
        {
            if (_downloader != null) _downloader.Dispose();

            _downloader = new Downloader(url, savePath);

            _downloader.DownloadedBytes += _downloader_DownloadedBytes;
            _downloader.DownloadComplete += _downloader_DownloadComplete;

            // Clock runs alongside the download without being awaited, so the bar moves while
            // bytes arrive.
            Clock();
            await _downloader.DownloadAsync();
        }

        private void _downloader_DownloadComplete(object sender, DownloadCompleteEventArgs e)
        {
            // Setting the rate to Max is what lets Clock see the end and stop.
            _view.ProgressRate = _view.Max;
        }


        private void _downloader_DownloadedBytes(object sender, DownloadedBytesEventArgs e)
        {
            double rate = 1;
            // Multiplying by rate first makes the division floating point. For example, 2500 of
            // 5000 bytes with Max 10000 gives 0.5 × 10000 = 5000.
            double val = e.DownloadedCount * rate / e.Total * _view.Max;
            _view.ProgressRate = (int)val;
        }


        private async Task Info(string msg)
        {
            // Counts down in five one-second steps, each sleeping on a worker thread so the window
            // keeps updating the text.
            _view.Info = msg+"，5 秒后退出……";
            await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
            _view.Info = msg + "，4 秒后退出……";
            await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
            _view.Info = msg + "，3 秒后退出……";
            await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
            _view.Info = msg + "，2 秒后退出……";
            await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
            _view.Info = msg + "，1 秒后退出……";
            await Task.Factory.StartNew(() => { Thread.Sleep(1000); });
        }

        private async Task CheckShouldUpdate()
        {
            Task<string> task = DownloadConfigFileAsync();
            await task;

            // An empty result means the description did not download, so the URL stays empty.
            if (!task.IsCompleted || string.IsNullOrEmpty(task.Result))
                return;

            string config = task.Result;

            // A parse failure gives null here, and CompareVersion then throws into UpdateAsync's
            // catch, which starts the main program.
            UpdateInfoModel model = Utility.XmlDeserializeObj<UpdateInfoModel>(config);

            string dir = Utility.GetCurrentDirectory();
            DirectoryInfo di = new DirectoryInfo(dir);
            string root = di.Parent.Parent.FullName;
            string app = Path.Combine(root, "MobilePickerTools.exe");

            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(app);
            int r = CompareVersion(fvi, model);
            // Only -1, meaning the installed version is older than the published one, sets the
            // URL. An equal or newer version leaves it empty.
            if (r != -1)
                return;

            Constant.ZipUrl = model.UpdateAppUrl;
            Constant.MainAppName = app;

        }

        private async Task<string> DownloadConfigFileAsync()
        {
            string config = "";
            // Fetches the file at Utility.ConfigUrl into the download folder, and the same
            // progress handlers drive the bar during this fetch.
            using (Downloader downloader = new Downloader(Utility.ConfigUrl, Utility.SavePath))
            {
                downloader.DownloadComplete += _downloader_DownloadComplete;
                downloader.DownloadedBytes += _downloader_DownloadedBytes;
                Task task = downloader.DownloadAsync();
                await task;
                // Gives the saved file path, or an empty string when the download did not
                // complete.
                if (!task.IsCompleted || !downloader.IsComplete) return "";

                config = downloader.FullName;
            }

            return config;
        }


        private int CompareVersion(FileVersionInfo fvi, UpdateInfoModel model)
        {
            if (fvi.ProductMajorPart > model.MajorVersion) return 1;
            else if (fvi.ProductMajorPart < model.MajorVersion) return -1;
            else if (fvi.ProductMinorPart > model.MinorVersion) return 1;
            else if (fvi.ProductMinorPart < model.MinorVersion) return -1;
            else if (fvi.ProductBuildPart > model.BuildVersion) return 1;
            else if (fvi.ProductBuildPart < model.BuildVersion) return -1;
            else if (fvi.ProductPrivatePart > model.PrivateVersion) return 1;
            else if (fvi.ProductPrivatePart < model.PrivateVersion) return -1;
            else return 0;
        }


        /// <summary>
        /// Moves the bar on its own timer. Every 10 ms it adds 100 until ProgressBar.Maximum, then
        /// shows ProgressRate. The loop ends once ProgressRate equals Max or reaches the bar's
        /// maximum, leaving the bar full.
        /// </summary>
        private async Task Clock()
        {
            while (true)
            {
                if (_view.ProgressRate == _view.Max)
                {
                    ProgressBar.Value = _view.Max;
                    break;
                }
                await Task.Factory.StartNew(() => { Thread.Sleep(10); });
                // The step is capped so the value never goes past the maximum.
                if (ProgressBar.Value < ProgressBar.Maximum)
                {
                    double val = ProgressBar.Value + 100;
                    if (val > ProgressBar.Maximum) val = ProgressBar.Maximum;
                    ProgressBar.Value = val;
                }
                else
                {
                    ProgressBar.Value = _view.ProgressRate;
                }

                if (_view.ProgressRate >= ProgressBar.Maximum)
                {
                    ProgressBar.Value = _view.Max;
                    break;
                }
            }
        }

        private void Main_OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Lets the window be dragged while the left button is held. Exceptions from
                // DragMove are ignored.
                if (e.LeftButton != MouseButtonState.Pressed) return;

                DragMove();

            }
            catch
            {
                // ignored
            }
        }
    }
}
