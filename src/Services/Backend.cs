/*
 * Wraps each backend endpoint in one method. The method builds the URL from Settings.BackendUrl()
 * and a fixed path, sends it through the injected IRequestProvider and runs the request inside
 * Call. Call turns any exception into a BizResponse with HasError set and the exception message in
 * Errors, so callers check HasError instead of catching. The two image searches unwrap Data and
 * fall back to an empty model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using UniMvvm.DataServices.Interfaces;

namespace TelraRo.Services
{
    /// <summary>
    /// The app's backend at Settings.BackendUrl(); a failed call comes back as HasError with its
    /// message in Errors instead of throwing.
    /// </summary>
    public class Backend : IBackend
    {
        readonly IRequestProvider http;

        public Backend(IRequestProvider requestProvider)
        {
            http = requestProvider;
        }

        /// <summary>
        /// Settings.BackendUrl() is called on every request and prefixed to a path that starts with
        /// a slash.
        /// </summary>
        static string Url(string path) => Settings.BackendUrl() + path;

        public Task<BizResponse<AuthResponse>> Signin(SigninModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/account/signin"), model));

        public Task<BizResponse<AuthResponse>> RequestSignup(SignupModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/account/signup"), model));

        public Task<BizResponse<AuthResponse>> VerifyEmail(VerificationModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/account/verify"), model));

        public Task<BizResponse<AuthResponse>> RequestResetPassword(ResetPasswordRequestModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/account/requestresetpassword"), model));

        public Task<BizResponse<AuthResponse>> ResetPassword(ResetPasswordModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/account/resetpassword"), model));

        /// <summary>
        /// Data is whether the post was linked; the server answers a refusal with data null and
        /// its message in Errors.
        /// </summary>
        public async Task<BizResponse<bool>> ListInfluencerItem(BloggerPostRequest model)
        {
            // Read as bool? so that a null Data from the server still parses. Null and false both
            // become false, and HasError and Errors are passed on unchanged.
            var res = await Call(() => http.PostAsync<BizResponse<bool?>>(Url("/api/influencer/posts"), model));
            return new BizResponse<bool> { Data = res.Data == true, HasError = res.HasError, Errors = res.Errors };
        }

        public Task<BizResponse<BloggerPostsResponse>> GetInfluencerItems(string store, int page) =>
            Call(() => http.GetAsync<BizResponse<BloggerPostsResponse>>(
                Url("/api/influencer/posts?store=" + Uri.EscapeDataString(store ?? "") + "&page=" + page)));

        public Task<BizResponse<AuthResponse>> DeleteInfluencerPost(DeleteModel model) =>
            Call(() => http.PostAsync<BizResponse<AuthResponse>>(Url("/api/influencer/posts/delete"), model));

        /// <summary>
        /// A failed search gives a model without results.
        /// </summary>
        public async Task<ImageSearchResponseModel> ImageSearchByUrl(string url) =>
            (await Call(() => http.PostAsync<BizResponse<ImageSearchResponseModel>>(Url("/api/imagesearch/url"), new { Url = url }))).Data
            ?? new ImageSearchResponseModel();

        /// <summary>
        /// Uploads the file at localPath as the multipart field "file". On failure the same empty
        /// model comes back, so its Result is null.
        /// </summary>
        public async Task<ImageSearchResponseModel> ImageSearch(string localPath) =>
            (await Call(() => http.PostFileAsync<BizResponse<ImageSearchResponseModel>>(Url("/api/imagesearch/file"), localPath))).Data
            ?? new ImageSearchResponseModel();

        static async Task<BizResponse<T>> Call<T>(Func<Task<BizResponse<T>>> request)
        {
            try
            {
                return await request();
            }
            catch (Exception e)
            {
                // Every exception ends here, including timeouts and the HttpRequestException from
                // RequestProvider. Data stays at its default, which is null for class types and
                // for bool?.
                return new BizResponse<T> { HasError = true, Errors = new List<string> { e.Message } };
            }
        }
    }
}
