/*
 * Contract for reading a remote file's size and a byte range.
 */
using System.Collections.Generic;

namespace Download.Interfaces
{
    public interface IDownloader
    {
        long GetFileSize(string url);

        int Download(string url, long start, long end, ref List<byte> bytes);
    }
}
