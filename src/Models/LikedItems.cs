/*
 * Row of the SQLite liked-items table; SQLite assigns Id on insert, and LocalSqlDb lists rows
 * newest first by it.
 */
using SQLite;
using TelraRo.Models.Backend;

namespace TelraRo.Models
{
    public class LikedItems
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Desc { get; set; }
        public string Price { get; set; }
        public string DestUrl { get; set; }
        public string OriginUrl { get; set; }
        public string SavedUrl { get; set; }

        public LikedItems()
        {
        }

        /// <summary>
        /// Copies the metadata fields; a null metadata gives a row with every text field null.
        /// </summary>
        public LikedItems(Metadata metadata)
        {
            Title = metadata?.Title;
            Desc = metadata?.Desc;
            Price = metadata?.Price;
            DestUrl = metadata?.DestUrl;
            OriginUrl = metadata?.OriginUrl;
            SavedUrl = metadata?.SavedUrl;
        }
    }
}
