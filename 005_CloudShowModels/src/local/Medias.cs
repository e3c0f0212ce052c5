/*
 * Links a media id, number and name to a manageid and a group id.
 */
namespace Cloud.ShowModels.local
{
    public class Medias
    {
        public int manageid { get; set; }

        public int groupid { get; set; }

        public int mediaid { get; set; }

        public string mediano { get; set; }

        public string medianame { get; set; }
    }
}
