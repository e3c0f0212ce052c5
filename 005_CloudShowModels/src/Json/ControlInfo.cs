/*
 * Serializable holder for an oftencount number and a tips string array.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class ControlInfo
    {
        public int oftencount { get; set; }
        public string[] tips { get; set; }
    }
}
