namespace Cloud.UpdateSong
{
    /// <summary>
    /// DownLoadHelper 的通知 (DownEventArgs)
    /// </summary>
    public delegate void DownLoadHandler(object sender, ErrorMsg args);
}
