/*
 * Contract for typed JSON HTTP calls: a GET, a POST of an object as JSON, and a multipart upload
 * of a file under fieldName.
 */
using System.Threading.Tasks;

namespace UniMvvm.DataServices.Interfaces
{
    public interface IRequestProvider
    {
        Task<TResult> GetAsync<TResult>(string uri);
        Task<TResult> PostAsync<TResult>(string uri, object data);
        Task<TResult> PostFileAsync<TResult>(string uri, string filePath, string fieldName = "file");
    }
}
