/*
 * Holds a version, a save path and an integer type as event data, all three set through the
 * constructor.
 */
using System;

namespace Cloud.ViewModes
{
    public class Complete : EventArgs
    {
        public string Version { get; set; }

        public string SavePath { get; set; }

        public int Type { get; set; }

        public Complete(string version, string savePath, int type)
        {
            Version = version;
            SavePath = savePath;
            Type = type;
        }
    }
}
