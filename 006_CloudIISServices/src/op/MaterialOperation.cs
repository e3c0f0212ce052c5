namespace Cloud.IISServices.op
{
    /// <summary>
    /// Cloud_Material.Operation 的状态值 (010 LibraryRefViewModel 同步完的素材也记为 2)
    /// </summary>
    public enum MaterialOperation
    {
        DOWNLOAD = 2
    }
}
