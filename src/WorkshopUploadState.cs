/// <summary>
/// Progress of one Steam Workshop upload, shared by ItemCreator and SettingsControl.
/// </summary>
public enum WorkshopUploadState
{
    Ready,
    CreatingItem,
    CreationSuccessful,
    CreationFailed,
    UploadingItem,
    UploadSuccessful,
    UploadFailed
}
