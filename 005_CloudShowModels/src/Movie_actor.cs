/*
 * A serializable row linking one actor name to a movie. ID identifies the row and Movie_id holds
 * the id of the movie it belongs to. Each property simply reads and writes its private field.
 */
using System;
using Cloud.ShowModels;
using System.Xml.Serialization;


namespace Cloud.ShowModels
{
    /// <summary>
    /// 影片演员表
    /// </summary>
    [Serializable]
    public class Movie_actor
    {
        private int _id;
        public int ID
        {
            get {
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
        /// Each row holds one name, so a movie with several actors needs several rows.
        /// </summary>
        private string _actor;
        public string Actor
        {
            get
            {
                return _actor;
            }
            set 
            {
                _actor = value;
            }
        }
    }
}
