/*
 * Formats the current time in UTC as an HTTP-style date string for Date headers and log lines.
 */
using System;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Runtime;

namespace Cloud.Nginx
{
    public class SrvMain
    {



        #region  获取格林威治时间
        //获取多种格式的格林威治时间//
        public static string strGMTDateTime()
        {

            DateTime dtime = DateTime.Now;
            // Local time is converted to UTC so the " GMT" suffix holds on any machine.
            DateTime dt1 = dtime.ToUniversalTime();

            string strMon;
            // Month abbreviations are mapped by hand rather than through culture-dependent
            // formatting.
            switch (dt1.Month)
            {
                case 1:
                    strMon = "Jan";
                    break;
                case 2:
                    strMon = "Feb";
                    break;
                case 3:
                    strMon = "Mar";
                    break;
                case 4:
                    strMon = "Apr";
                    break;
                case 5:
                    strMon = "May";
                    break;
                case 6:
                    strMon = "Jun";
                    break;
                case 7:
                    strMon = "Jul";
                    break;
                case 8:
                    strMon = "Aug";
                    break;
                case 9:
                    strMon = "Sep";
                    break;
                case 10:
                    strMon = "Oct";
                    break;
                case 11:
                    strMon = "Nov";
                    break;
                case 12:
                    strMon = "Dec";
                    break;
                default:
                    strMon = "Martian???";
                    break;

            }







            // DayOfWeek names are English, so the first three letters give "Mon", "Tue" and so on.
            // Fields are not zero-padded: day 5 at 9:05:03 UTC prints as "5" and "9:5:3".
            string d1 = dt1.DayOfWeek.ToString().Substring(0, 3) + ", " +
                dt1.Day + " " +
                strMon + " " +
                dt1.Year + " " +
                dt1.Hour + ":" +
                dt1.Minute + ":" +
                dt1.Second + " GMT"
            ;


            return d1;


        }

        #endregion
    }
}
