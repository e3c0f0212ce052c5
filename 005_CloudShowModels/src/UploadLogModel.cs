/*
 * Carries one upload log entry: its text, a numeric log type and the song number as an int.
 */
using Cloud.Foundations;


namespace Cloud.ShowModels
{
    public class UploadLogModel
    {
        public string LogCon { get; set; }
        public int LogType { get; set; }
        public int MusicNo { get; set; }

    }
}
