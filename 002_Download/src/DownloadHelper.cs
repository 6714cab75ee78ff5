/*
 * Downloads one URL into a file in pieces of 1048576 bytes and reports progress through events.
 * Setting Url prepares everything: it builds a BaseDownloader, takes the file name from the URL,
 * creates the target file under SavePath and asks the server for the size. DownloadAsync then
 * fetches the pieces one after another; each is written at its own offset in the shared
 * FileStream, added to the running count and announced through DownloadedBytes. When the count
 * reaches FileSize the stream is closed and DownloadComplete is raised.
 */
using Download.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace Download
{
    /// <summary>
    /// 下载帮助类
    /// </summary>
    public class DownloadHelper : PropertyChangedBase, IDisposable
    {
        #region 属性

        /// <summary>
        /// 要下载的URL
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                // Pieces in flight use the stream and downloader that this setter would replace.
                if (_isDownloading == true)
                    throw new InvalidOperationException();
                // The order matters: GetFileStream combines SavePath with the name from
                // GetFileName, and GetFileSize queries the downloader made by GetDownloader.
                this.SetValue(ref _url, value, "Url");
                //获取下载器
                GetDownloader(value);
                //获取文件名
                GetFileName(value);
                //获取保存路径的文件流
                GetFileStream(SavePath);
                //获取下载文件的字节大小
                _filesize = GetFileSize();
            }
        }

        /// <summary>
        /// 获取到的文件名
        /// </summary>
        public string FileName { get => _filename; }

        /// <summary>
        /// 下载保存的文件路径
        /// </summary>
        public string DownloadedFileName
        {
            get => _downloadedFileName;
            set => this.SetValue(ref _downloadedFileName, value, "DownloadedFileName");
        }

        /// <summary>
        /// 保存的路径
        /// </summary>
        public string SavePath
        {
            get => _savePath;
            set
            {
                if (_isDownloading == true)
                    throw new InvalidOperationException();
                // A new file is created at the new path and the previous stream is closed.
                this.SetValue(ref _savePath, value, "SavePath");
                //修改文件流对象
                GetFileStream(value);
            }
        }

        /// <summary>
        /// 文件总的字节大小
        /// </summary>
        public long FileSize { get => _filesize; }

        /// <summary>
        /// 已下载的字节数
        /// </summary>
        public long DownloadedBytesCount { get => _downloadedBytesCount; }

        /// <summary>
        /// 下载是否完成
        /// </summary>
        public bool IsComplete { get => _isComplete; set => this.SetValue(ref _isComplete, value, "IsComplete"); }

        #endregion

        #region 成员

        private string _url = "";
        private string _filename = "";
        private string _downloadedFileName = "";
        private string _savePath = "";
        private long _filesize = 0;
        private long _downloadedBytesCount = 0;
        private bool _isComplete = false;
        /// <summary>
        /// 是否正在下载
        /// </summary>
        private bool _isDownloading = false;

        /// <summary>
        /// 每次从网络上获取的字节大小(约 1M)
        /// </summary>
        private int _lengthPerDownload = 1048576;

        private BaseDownloader _downloader;

        #endregion

        public event Action<object, DownloadedBytesEventArgs> DownloadedBytes;
        public event Action<object, DownloadCompleteEventArgs> DownloadComplete;

        private FileStream _stream;

        public DownloadHelper(string url, string savePath)
        {
            // Set on the field, not the property: the SavePath setter would open a file before Url
            // has set FileName, and Path.Combine with an empty name gives the folder itself.
            _savePath = savePath;
            Url = url;
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <returns></returns>
        public async Task DownloadAsync()
        {
            // Rounds up: FileSize 2500000 is 2 full pieces plus 402848 bytes, so times is 3. A
            // failed size query (0) or unknown length (-1) gives 0 pieces.
            long times = FileSize / _lengthPerDownload;
            if (FileSize % _lengthPerDownload > 0)
                times++;
            // The count starts again, so a download that failed part way can be run again.
            _downloadedBytesCount = 0;
            _isDownloading = true;
            try
            {
                for (int i = 0; i < times; i++)
                {
                    // Casting before multiplying keeps the offset from overflowing int, which it
                    // would at i = 2048. The last range may run past the file end; the server
                    // returns only the bytes that exist.
                    long start = (long)i * _lengthPerDownload;
                    long end = (long)(i + 1) * _lengthPerDownload - 1;
                    var task = Download(start, end);
                    // Pieces run one at a time, so seeks and writes on _stream never overlap; a
                    // piece that throws ends the loop with that exception.
                    await task;
                    if (task.IsCompleted)
                    {
                        // Only the piece that brings the total up to FileSize closes the stream
                        // and raises DownloadComplete.
                        if (_downloadedBytesCount >= FileSize)
                        {
                            _stream.Flush();
                            _stream.Close();
                            _stream.Dispose();
                            DownloadComplete?.Invoke(this, new DownloadCompleteEventArgs()
                            {
                                Url = Url,
                                Total = FileSize,
                            });

                            // Set on the field, so no PropertyChanged is raised for IsComplete.
                            _isComplete = true;
                        }
                    }
                }
            }
            finally
            {
                // Cleared however the loop ends. Until then the Url and SavePath setters throw.
                _isDownloading = false;
            }
        }

        #region 方法

        /// <summary>
        /// 获取文件流对象
        /// </summary>
        /// <param name="path"></param>
        private void GetFileStream(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            string file = Path.Combine(path, FileName);
            _downloadedFileName = file;
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
            // FileMode.Create truncates any existing file, and FileShare.ReadWrite lets others
            // open it while it is written.
            _stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        /// <summary>
        /// 根据URL获取下载器
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private void GetDownloader(string url)
        {
            _downloader = new BaseDownloader() { Url = url };
        }

        /// <summary>
        /// 根据url地址获取文件名
        /// </summary>
        /// <param name="url"></param>
        private void GetFileName(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new System.ArgumentException("没有指定Url");
            // The query string is no part of the file name.
            url = url.Split('?')[0];
            // For a/b/file.zip the last slash gives file.zip; no slash (-1) or a slash only at
            // position 0 is rejected, and a trailing slash gives an empty name.
            var index = url.LastIndexOf("/");
            if (index <= 0)
                throw new System.ArgumentException("Url格式不正确");
            _filename = url.Substring(index + 1);
        }

        /// <summary>
        /// 获取下载文件的大小
        /// </summary>
        /// <returns>文件的字节大小</returns>
        private long GetFileSize()
        {
            try
            {
                // Any failure of the HEAD request becomes size 0, so DownloadAsync fetches
                // nothing.
                return _downloader.GetFileSize();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private async Task<DownloadedModel> Download(long start, long end)
        {
            var task = Task.Factory.StartNew(() =>
            {
                List<byte> bytes = new List<byte>();
                //下载内容
                int count = _downloader.Download(Url, start, end, ref bytes);
                // Seeking to start puts each piece at its own offset in the file.
                _stream.Seek(start, SeekOrigin.Begin);
                _stream.Write(bytes.ToArray(), 0, count);
                
                return new DownloadedModel()
                {
                    Url = Url,
                    Bytes = bytes.ToArray(),
                    Count = count,
                    Total = FileSize,
                };
            });
            await task;
            if (task.IsCompleted)
            {
                var model = task.Result;
                // Adds the bytes actually received, fewer than 1048576 for the last piece;
                // DownloadAsync compares this total to FileSize.
                _downloadedBytesCount += model.Count;
                if (model.Count > 0)
                {
                    DownloadedBytes?.Invoke(this, new DownloadedBytesEventArgs()
                    {
                        Url = model.Url,
                        Bytes = model.Bytes,
                        Count = model.Count,
                        DownloadedCount = _downloadedBytesCount,
                        Total = model.Total,
                    });
                }
            }
            return null;
        }

        #endregion

        public void Dispose()
        {
            // The fields are nulled so a second Dispose does nothing; a stream closed at
            // completion is still non-null and is closed again, which FileStream allows.
            if (_downloader!=null)
            {
                _downloader.Dispose();
                _downloader = null;
            }
            if (_stream!=null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
