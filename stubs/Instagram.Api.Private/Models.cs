// Stand-in for the Instagram SDK's response models (Instagram.Api.Private.*): only the members the app reads.
using System;
using System.Collections.Generic;

namespace Instagram.Api.Private.Client
{
    public class User
    {
        public long Pk { get; set; }
        public string Username { get; set; }
        public string FullName { get; set; }
        public string Biography { get; set; }
        public string ExternalUrl { get; set; }
        public Uri ProfilePicUrl { get; set; }
        public long? FollowerCount { get; set; }
        public long? FollowingCount { get; set; }
        public long? MediaCount { get; set; }
    }

    // Base of the sign-in failure; the engine throws Instagram.Api.Private.Exceptions.LoginFailed.
    public class LoginFailed : Exception
    {
        public LoginFailed(string message) : base(message) { }
    }
}

namespace Instagram.Api.Private.Exceptions
{
    public class LoginFailed : Client.LoginFailed
    {
        public LoginFailed(string message) : base(message) { }
    }
}

namespace Instagram.Api.Private.Client.Base
{
    public class Candidate
    {
        public Uri Url { get; set; }
    }

    public class ImageVersions2
    {
        public List<Candidate> Candidates { get; set; }
    }

    public class VideoVersion
    {
        public Uri Url { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Comments
{
    public class Caption
    {
        public string Text { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Foundation
{
    public class MediaPage
    {
        public List<TimeLine.MediaOrAd> Items { get; set; }
        public string NextMaxId { get; set; }
    }
}

namespace Instagram.Api.Private.Client.TimeLine
{
    public class TagFeed : Foundation.MediaPage { }

    public class CarouselItem
    {
        public Base.ImageVersions2 ImageVersions2 { get; set; }
        public List<Base.VideoVersion> VideoVersions { get; set; }
        public double? VideoDuration { get; set; }
    }
}

namespace Instagram.Api.Private.Client.TimeLine.UserStories
{
    public class Stories
    {
        public List<TrayItem> Tray { get; set; }
    }

    public class TrayItem
    {
        public Client.User User { get; set; }
    }
}

namespace Instagram.Api.Private.Client.TimeLine.UserStories.User
{
    public class Stories
    {
        public Client.User User { get; set; }
        public List<MediaOrAd> Items { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Posts
{
    public class UserPostsModel : Foundation.MediaPage { }
}

namespace Instagram.Api.Private.Client.Users
{
    public class UserInfoResponse
    {
        public User User { get; set; }
    }
}

namespace Instagram.Api.Private.Client.AccountClient
{
    public class SearchResult
    {
        public List<SearchUser> users { get; set; }
    }

    public class SearchUser
    {
        public long pk { get; set; }
        public string username { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Locations.Items
{
    public class Location
    {
        public long Pk { get; set; }
        public string Address { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Locations
{
    public class Item
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Items.Location Location { get; set; }
    }

    public class FLocation
    {
        public List<Item> Items { get; set; } = new List<Item>();
    }

    public class LocationFeed : Foundation.MediaPage
    {
        public List<TimeLine.MediaOrAd> RankedItems { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Search
{
    public class SearchResponse
    {
        public List<Collections.List.List> List { get; set; }
    }

    public class Hashtag
    {
        public string Name { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Collections.List
{
    public class List
    {
        public Search.Hashtag Hashtag { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Collections
{
    public class Item
    {
        public string CollectionId { get; set; }
        public string CollectionName { get; set; }
        public string Image { get; set; }
    }

    public class SavedCollectionsRespons
    {
        public List<Item> Items { get; set; }
    }
}

namespace Instagram.Api.Private.Client.Collections.Posts
{
    public class SavedCollectionPostsRespons
    {
        public List<SavedMedia> Items { get; set; }
    }

    public class SavedMedia
    {
        public TimeLine.MediaOrAd Media { get; set; }
    }
}
