using Download.Models;
using System;
using System.Threading.Tasks;

namespace Download
{
    /// <summary>
    /// Wraps DownloadHelper and forwards its events. DownloadAsync returns once the helper has
    /// fetched every piece; IsComplete then tells whether the file is whole.
    /// </summary>
    public class Downloader : IDisposable
    {
        /// <summary>
        /// Init builds the helper, which at once creates the target file and asks the server for
        /// its size.
        /// </summary>
        public Downloader(string url, string savePath)
        {
            if (!System.IO.Directory.Exists(savePath))
                System.IO.Directory.CreateDirectory(savePath);
            Url = url;
            SavePath = savePath;
            Init();
        }

        public string SavePath { get; set; }

        public string Url { get; set; }

        public string FileName { get; set; }

        public string FullName { get; set; }

        public long FileSize { get => _helper.FileSize; }

        private DownloadHelper _helper;
        private bool _isRunning = false;

        public event Action<object, DownloadedBytesEventArgs> DownloadedBytes;

        public event Action<object, DownloadCompleteEventArgs> DownloadComplete;

        public async Task DownloadAsync()
        {
            if (_isRunning)
                throw new InvalidOperationException("正在执行下载操作");
            _isRunning = true;
            // The helper raises DownloadComplete before it returns, so IsComplete already tells
            // whether the file is whole; a failed HEAD fetches nothing and leaves it false.
            try
            {
                await _helper.DownloadAsync();
                // FileName and FullName are filled only after a finished download.
                FileName = _helper.FileName;
                FullName = _helper.DownloadedFileName;
            }
            finally
            {
                _isRunning = false;
            }
        }

        /// <summary>
        /// Set by OnDownloadComplete. Nothing in this class clears it again.
        /// </summary>
        public bool IsComplete { get; set; } = false;

        private void Init()
        {
            _helper = new DownloadHelper(Url, SavePath);
            _helper.DownloadComplete += OnDownloadComplete;
            _helper.DownloadedBytes += OnDownloadedBytes;
        }

        private void OnDownloadedBytes(object sender, DownloadedBytesEventArgs e)
        {
            // The helper is passed on as sender, not this instance.
            DownloadedBytes?.Invoke(sender, e);
        }

        private void OnDownloadComplete(object sender, DownloadCompleteEventArgs e)
        {
            IsComplete = true;
            DownloadComplete?.Invoke(sender, e);
        }

        public void Dispose()
        {
            // Unhooks before disposing, so the helper holds no handlers from this instance.
            _helper.DownloadedBytes -= OnDownloadedBytes;
            _helper.DownloadComplete -= OnDownloadComplete;
            _helper.Dispose();
        }
    }
}
