/*
 * Serializable record of an id, a name and an integer type.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class CustomType
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
    }
}
