/*
 * JsonResult wraps a code, a message and a JsonList page holding matches and a total. JsonT wraps
 * a code, a message and one result of type T.
 */
using System.Collections.Generic;

namespace Cloud.ShowModels.Json
{
    public class JsonResult<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public JsonList<T> result { get; set; }
    }

    public class JsonList<T>
    {
        public List<T> matches;
        public int total;
    }

    public class JsonT<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T result { get; set; }
    }
}
