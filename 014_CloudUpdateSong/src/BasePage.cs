/*
 * Base class whose msg method always returns the fixed text "error".
 */
namespace Cloud.UpdateSong
{
    public class BasePage
    {
        public string msg()
        {
            return "error";
        }
    }
}
