/*
 * Lets a thumbnail downloader write an image stream into a cache and check whether its dialog is
 * closing.
 */
using System.IO;


namespace WindowsUI
{
    public interface IImageDownloader
    {
        void WriteThumbnailToCache(MemoryStream memStream, string fullPath, bool isLargeIcon);
        bool IsDialogClosing();
    }

}
