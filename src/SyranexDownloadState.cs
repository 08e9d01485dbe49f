/// <summary>
/// Where the current image download stands; SyranexImageCache sets it on SyranexDownloadHandler.
/// </summary>
public enum SyranexDownloadState
{
    kIdle,
    kDownloading,
    kDownloaded
}
