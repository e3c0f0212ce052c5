/*
 * A serializable row linking one director name to a movie. ID identifies the row and Movie_id
 * holds the owning movie's id. Each property simply reads and writes its private field, with no
 * checks.
 */
using System;
using Cloud.ShowModels;
using System.Xml.Serialization;


namespace Cloud.ShowModels
{
    /// <summary>
    /// 导演表
    /// </summary>
    [Serializable]
    public class Movie_director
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
        public int Movie_id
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
        /// Each row holds one name, so several directors need several rows.
        /// </summary>
        private string _director;
        public string Director
        {
            get
            {
                return _director;
            }
            set
            {
                _director = value;
            }
        }
    }
}
