/*
 * Fetches a remote file over HTTP with HttpWebRequest. GetFileSize sends a HEAD request and
 * returns the reported Content-Length, and Download sends a ranged GET and collects the body into
 * a byte list. Both methods use the Url property when given a null or empty url, and throw
 * ArgumentException if that is empty too. Each call opens its own request and closes its response,
 * so nothing is kept between calls.
 */
using Download.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Download
{
    /// <summary>
    /// 下载
    /// </summary>
    public class BaseDownloader : IDownloader, IDisposable
    {
        /// <summary>
        /// 需要下载的URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 需要下载的文件的大小
        /// </summary>
        public long FileSize { get; set; }

        #region IDownloader 成员

        /// <summary>
        /// 获取指定文件的大小
        /// </summary>
        /// <param name="url">指定的URL地址</param>
        /// <returns>文件大小</returns>
        public long GetFileSize(string url = "")
        {
            if (string.IsNullOrEmpty(url))
                url = Url;
            if (string.IsNullOrEmpty(url))
                throw new System.ArgumentException("没有指定Url");
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.KeepAlive = false;
            // HEAD returns headers only, so the size is learned without the body; ContentLength is
            // -1 when the server sends no length.
            request.Method = "HEAD";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            long length = response.ContentLength;
            response.Close();
            request.Abort();

            return length;
        }

        /// <summary>
        /// 获取某个节点的流
        /// </summary>
        /// <param name="url">指定的Url</param>
        /// <param name="start">开始节点</param>
        /// <param name="end">结束节点</param>
        /// <param name="bytes">返回获取到的流</param>
        /// <returns>获取到的流的大小</returns>
        public int Download(string url, long start, long end, ref List<byte> bytes)
        {
            if (string.IsNullOrEmpty(url))
                url = Url;
            if (string.IsNullOrEmpty(url))
                throw new System.ArgumentException("没有指定Url");
            bytes = new List<byte>();
            int len = 0;
            HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
            request.KeepAlive = false;
            request.Method = "GET";
            // Range is inclusive at both ends: start 0, end 1048575 asks for the first 1048576
            // bytes.
            request.AddRange(start, end);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            try
            {
                System.IO.Stream stream = response.GetResponseStream();
                // The body is read through a 100-byte buffer; count sums every read, and the loop
                // stops when Read returns 0 at end of stream.
                int readcount = 100;
                byte[] readbytes = new byte[readcount];
                int count = 0;
                len = stream.Read(readbytes, 0, readbytes.Length);
                while (len > 0)
                {
                    count += len;
                    // A short read fills only the front of the buffer, so just len bytes are kept:
                    // a read of 37 appends the first 37 bytes, not all 100.
                    if (len < readcount)
                        bytes.AddRange(readbytes.Take(len));
                    else
                        bytes.AddRange(readbytes);
                    len = stream.Read(readbytes, 0, readbytes.Length);
                }
                return count;
            }
            finally
            {
                response.Close();
            }
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {

        }

        #endregion
    }
}
