/*
 * A serializable poster row for a movie. ID identifies the row, Movie_ID holds the owning movie's
 * id, and URL the image location. Every property reads and writes its private field directly, with
 * no checks.
 */
using System;
using Cloud.ShowModels;
using System.Xml.Serialization;


namespace Cloud.ShowModels
{
    /// <summary>
    /// 海报表
    /// </summary>
    [Serializable]
    public class Movie_pic
    {
        private int _id;
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private int _movie_id;
        public int Movie_ID
        {
            get
            {
                return _movie_id;
            }
            set
            {
                _movie_id = value;
            }
        }

        /// <summary>
        /// Type tells poster kinds apart as an int code, and nothing here limits its values.
        /// </summary>
        private int _type;
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        private string _url;
        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
    }
}
