/*
 * Request bodies for Backend's account endpoints, sent as JSON by RequestProvider: sign-in,
 * sign-up, email verification and the two password-reset steps.
 */
using instalist.Core.Model.InstaModels;

namespace TelraRo.Models.Backend
{
    public class SigninModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class SignupModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Name { get; set; }
        public string SocialPage { get; set; }
        /// <summary>
        /// A long, so follower counts above the int range fit.
        /// </summary>
        public long Followers { get; set; }
        public SocialMedia Media { get; set; }
        public RoleType Role { get; set; }
    }

    public class VerificationModel
    {
        public string Email { get; set; }
        public string Code { get; set; }
    }

    public class ResetPasswordRequestModel
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// Second reset step: UserId and Token are posted with the new password to
    /// /api/account/resetpassword.
    /// </summary>
    public class ResetPasswordModel
    {
        public string UserId { get; set; }
        public string Token { get; set; }
        public string NewPassword { get; set; }
    }
}
