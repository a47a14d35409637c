/*
 * Wraps a string key in an object; Create sets Key.
 */
namespace TelraRo.ViewModels.Base
{
    public class CacheKey
    {
        public string Key { get; set; }

        public static CacheKey Create(string key)
        {
            return new CacheKey {Key = key};
        }
    }
}
