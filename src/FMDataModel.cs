namespace WindowsUI.FMDataModel
{
    /// <summary>
    /// The device an Insert from Device step reads, as GetDeviceSelection returns it. The option
    /// dialogs number their devices the same way: camera still 3, camera video 4, microphone 5,
    /// bar code 6, signature 7.
    /// </summary>
    public enum EFMStep
    {
        kCameraVideo = 4
    }
}
