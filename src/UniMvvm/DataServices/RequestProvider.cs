/*
 * Sends requests over one static HttpClient and turns each reply body into TResult with Json.NET.
 * A success status is deserialized directly. An error status is still deserialized when the body
 * parses to a non-null value, so a backend error envelope reaches the caller as data; otherwise an
 * HttpRequestException with the status code and reason is thrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UniMvvm.DataServices.Interfaces;

namespace UniMvvm.DataServices
{
    /// <summary>
    /// JSON over one shared HttpClient. An error status whose body is not the expected JSON
    /// throws HttpRequestException.
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        /// <summary>
        /// Shared by all instances; each request fails after 60 seconds.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public async Task<TResult> GetAsync<TResult>(string uri)
        {
            using (var response = await client.GetAsync(uri))
            {
                return await ReadAsync<TResult>(response);
            }
        }

        public async Task<TResult> PostAsync<TResult>(string uri, object data)
        {
            // Null data is sent as the JSON text null.
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var response = await client.PostAsync(uri, content))
            {
                return await ReadAsync<TResult>(response);
            }
        }

        public async Task<TResult> PostFileAsync<TResult>(string uri, string filePath, string fieldName = "file")
        {
            using (var content = new MultipartFormDataContent())
            {
                // The whole file is read into memory first, so a missing file throws before any
                // request is sent.
                var file = new ByteArrayContent(await File.ReadAllBytesAsync(filePath));
                // Only png, jpg and jpeg get an image type: "photo.JPG" gives image/jpeg, and any
                // other extension gives application/octet-stream.
                var extension = Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant();
                file.Headers.ContentType = new MediaTypeHeaderValue(
                    extension == "png" ? "image/png" : extension == "jpg" || extension == "jpeg" ? "image/jpeg" : "application/octet-stream");
                content.Add(file, fieldName, Path.GetFileName(filePath));
                using (var response = await client.PostAsync(uri, content))
                {
                    return await ReadAsync<TResult>(response);
                }
            }
        }

        static async Task<TResult> ReadAsync<TResult>(HttpResponseMessage response)
        {
            var json = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                // On success, a body that does not parse throws JsonException to the caller.
                return JsonConvert.DeserializeObject<TResult>(json);
            }

            try
            {
                var result = JsonConvert.DeserializeObject<TResult>(json);
                if (result != null)
                {
                    return result;
                }
            }
            catch (JsonException)
            {
            }

            // Reached when the error body is not valid JSON for TResult or is the JSON null,
            // giving for example "404 Not Found".
            throw new HttpRequestException((int) response.StatusCode + " " + response.ReasonPhrase);
        }
    }
}
