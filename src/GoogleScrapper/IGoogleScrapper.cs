/*
 * Contract for a search that takes an image URL and returns a list of results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GoogleScrapper
{
    public interface IGoogleScrapper
    {
        Task<List<SearchResult>> SearchImageByUrl(string imageUrl);
    }
}
