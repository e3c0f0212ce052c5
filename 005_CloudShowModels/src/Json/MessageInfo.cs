/*
 * Serializable message with an id, title, content, date and an integer state.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class MessageInfo
    {
        public int id { get; set; }
        public string msgtitle { get; set; }
        public string msgcontent { get; set; }
        public DateTime msgdate { get; set; }
        public int state { get; set; }
    }
}
