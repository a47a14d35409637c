/*
 * Contract that Backend implements. Account and influencer post calls return a BizResponse
 * envelope, while the two image searches return the search model directly.
 */
using System.Threading.Tasks;
using TelraRo.Models.Backend;

namespace TelraRo.Services.Interfaces
{
    public interface IBackend
    {
        Task<BizResponse<AuthResponse>> Signin(SigninModel model);
        Task<BizResponse<AuthResponse>> RequestSignup(SignupModel model);
        Task<BizResponse<AuthResponse>> VerifyEmail(VerificationModel model);
        Task<BizResponse<AuthResponse>> RequestResetPassword(ResetPasswordRequestModel model);
        Task<BizResponse<AuthResponse>> ResetPassword(ResetPasswordModel model);
        Task<BizResponse<bool>> ListInfluencerItem(BloggerPostRequest model);
        Task<BizResponse<BloggerPostsResponse>> GetInfluencerItems(string store, int page);
        Task<BizResponse<AuthResponse>> DeleteInfluencerPost(DeleteModel model);
        /// <summary>
        /// Searches by an image URL on the web; ImageSearch uploads a local file instead.
        /// </summary>
        Task<ImageSearchResponseModel> ImageSearchByUrl(string url);
        Task<ImageSearchResponseModel> ImageSearch(string localPath);
    }
}
