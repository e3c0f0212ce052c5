/*
 * Plain record of one user's download speed at a given time.
 */
using System;

namespace Cloud.ViewModes.Client
{
    public class SpeedLog
    {
        public int UserNo { get; set; }
        public double DownSpeed { get; set; }
        public DateTime Time { get; set; }
    }
}
