/*
 * Social networks known to the model; Instagram is the only one.
 */
namespace instalist.Core.Model.InstaModels
{
    public enum SocialMedia
    {
        Instagram
    }
}
