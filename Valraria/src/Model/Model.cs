/*
 * Defines the objects that JSON responses are deserialized into with Newtonsoft.Json, plus members
 * that derive display values and keep local interaction state consistent. ValrariaData carries the
 * shared Uri, text, timestamps, images, counters and MetaData, and the derived types add an owner,
 * video files, tags or subcategories. Interaction flags are stored as InteractionItem objects
 * under MetaData.Interactions: an item with Added true means the flag is set, and a null item
 * means it is cleared. The property setters create MetaData, Interactions or StatsData on demand,
 * and each Change method flips one flag and moves the matching counter by one. Images and video
 * files expose an ISizedItem Size, so SizeExtensions can pick the closest match, and PagedData
 * wraps one page of results with the arithmetic that places it in the whole result set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using Newtonsoft.Json;
using Ensemble.Xbox.Support;

namespace Valraria.Model
{
    /// <summary>
    /// Base for every deserialized item, whose identity is its Uri. Computed properties are marked
    /// JsonIgnore, so Newtonsoft neither reads nor writes them.
    /// </summary>
    public class ValrariaData
    {
        /// <summary>
        /// Fields without a JsonProperty attribute bind by member name, which Newtonsoft matches
        /// case-insensitively when reading.
        /// </summary>
        public string Uri;
        public string Name;
        public string Link;
        public string Description;

        [JsonProperty(PropertyName = "created_time")]
        public DateTime CreatedTime;

        [JsonProperty(PropertyName = "modified_time")]
        public DateTime ModifiedTime;

        [JsonProperty(PropertyName = "pictures")]
        public List<ImageData> Thumbnails;

        /// <summary>
        /// Stats and MetaData stay null when the JSON omits them. Every reader below checks for
        /// null, and the writers create the object first.
        /// </summary>
        public StatsData Stats;

        public MetaData MetaData;

        /// <summary>
        /// Returns this item's id which is the last portion of Uri after the last slash. If there is no slash,
        /// Uri is returned. If no Uri available, null is returned.
        /// </summary>
        [JsonIgnore]
        public string Id
        {
            get
            {
                string uri = this.Uri;
                if (string.IsNullOrEmpty(uri))
                {
                    return null;
                }

                // For a Uri such as "/items/42", the last slash is at index 6, so "42" is
                // returned. A Uri ending in a slash yields an empty string rather than null.
                int i = uri.LastIndexOf(@"/");
                if (i < 0)
                {
                    return uri;
                }
                else
                {
                    return uri.Substring(i + 1);
                }
            }
        }

        /// <summary>
        /// Requests the image closest to 200 by 200, while LargeThumbnailLink asks for 400 by 400.
        /// Either returns null when no thumbnail is chosen.
        /// </summary>
        [JsonIgnore]
        public virtual string ThumbnailLink {get {return GetBestThumbnailLink(200, 200);}}

        [JsonIgnore]
        public string LargeThumbnailLink {get {return GetBestThumbnailLink(400, 400);}}

        public string GetBestThumbnailLink(int width, int height)
        {
            ImageData image = GetBestThumbnail(width, height);
            return (image == null) ? null : image.Link;
        }

        /// <summary>
        /// Gets the thumbnail that closest matches the specified desired desired size.
        /// We prefer images with "/default." in their link + closest sized thumbnail if no "default" images found.
        /// </summary>
        public ImageData GetBestThumbnail(int width, int height)
        {
            Size desiredSize = new Size(width, height);

            // The first pass considers only images whose link contains "/default.". The unfiltered
            // second pass runs only when that pass finds nothing.
            ImageData img = SizeExtensions.GetClosestSizedItem<ImageData>(desiredSize, Thumbnails, item => item.IsDefaultImage);
            if (img == null)
            {
                img = SizeExtensions.GetClosestSizedItem<ImageData>(desiredSize, Thumbnails);
            }

            return img;
        }

        /// <summary>
        /// Returns the first thumbnail whose Type equals the argument by ordinal comparison, or
        /// null when Thumbnails is null or nothing matches.
        /// </summary>
        public ImageData GetThumbnail(string type)
        {
            if (Thumbnails != null)
            {
                foreach (var image in Thumbnails)
                {
                    if (type == image.Type)
                    {
                        return image;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Used by the subclasses' interaction setters so that MetaData exists before a flag is
        /// written on it.
        /// </summary>
        protected void EnsureMetaData()
        {
            if (this.MetaData == null)
            {
                this.MetaData = new MetaData();
            }
        }

        public bool Matches(ValrariaData otherItem)
        {
            return Matches(this, otherItem);
        }

        public static bool Matches(ValrariaData thisItem, ValrariaData otherItem)
        {
            // The Uris are compared ordinally, so two items that both have a null Uri count as a
            // match, while a null item never matches.
            return (thisItem != null) && (otherItem != null) && string.Equals(thisItem.Uri, otherItem.Uri);
        }

        public virtual void FixText()
        {
            // Trimming happens before FixMissingChars. A null Name skips the trim but is still
            // passed on.
            if (Name != null) Name = Name.Trim();
            Name = StringUtils.FixMissingChars(Name);
            Description = StringUtils.FixMissingChars(Description);
        }

        public override string ToString()
        {
            // For example, this produces "VideoData /items/42: Title".
            return string.Format("{0} {1}: {2}", GetType().Name, Uri, Name);
        }

        // Utils:
        public static T ItemAt<T>(int i, IList<T> items)
        {
            // A null list or an out-of-range index, including any index into an empty list, yields
            // default(T) instead of throwing.
            if (items == null || i < 0 || i >= items.Count)
            {
                return default(T);
            }
            else
            {
                return items[i];
            }
        }

        public static T FirstItem<T>(IList<T> items)
        {
            return ItemAt(0, items);
        }
    }

    public class OwnedValrariaData : ValrariaData
    {
        /// <summary>
        /// Owner of the item. FixText also cleans this user's text.
        /// </summary>
        public UserData User;

        [JsonIgnore]
        public string UserName
        {
            get
            {
                return (User == null) ? string.Empty : User.Name;
            }
        }

        /// <summary>
        /// The getter reports 0 when Stats is absent, and the setter creates Stats so the count can
        /// be stored. This property is not JsonIgnore, so it is serialized too.
        /// </summary>
        public int UsersCount
        {
            get
            {
                return (Stats == null) ? 0 : Stats.Users;
            }
            set
            {
                if (Stats == null)
                {
                    Stats = new StatsData();
                }
                Stats.Users = value;
            }
        }

        public override void FixText()
        {
            base.FixText();
            if (User != null) User.FixText();
        }
    }

    public class AlbumData : OwnedValrariaData
    {
        public int Duration;
    }

    public class UserData : ValrariaData
    {
        /// <summary>
        /// Fallback portrait used by UserData and VideoCreditData when no thumbnail can be chosen.
        /// </summary>
        public const string DEFAULT_PORTRAIT_LINK = @"http://a.vimeocdn.com/images_v6/portraits/portrait_100_blue.png";

        public string Location;
        public string Bio;
        public string Account;

        [JsonProperty(PropertyName = "content_filter")]
        public string ContentFilter;

        public override string ThumbnailLink
        {
            get
            {
                // Because of this fallback, a user's ThumbnailLink is never null.
                string s = base.ThumbnailLink;
                if (s == null)
                {
                    s = DEFAULT_PORTRAIT_LINK;
                }
                return s;
            }
        }

        [JsonIgnore]
        public bool HasProAccount { get { return StringUtils.Contains(Account, "pro"); } }

        [JsonIgnore]
        public bool HasPlusOrBetterAccount { get { return HasProAccount || StringUtils.Contains(Account, "plus"); } }

        [JsonIgnore]
        public bool UserIsFollowing
        {
            get
            {
                return (MetaData != null) && MetaData.Follow;
            }
            // Creates MetaData even when setting false. Clearing the flag leaves MetaData in place
            // with a null Follow item.
            set
            {
                EnsureMetaData();
                MetaData.Follow = value;
            }
        }

        public int FollowersCount
        {
            get
            {
                return (Stats == null) ? 0 : Stats.Followers;
            }
            set
            {
                if (Stats == null)
                {
                    Stats = new StatsData();
                }
                Stats.Followers = value;
            }
        }

        /// <summary>
        /// Updates the flag and the count only when the state actually changes. For example, with
        /// 10 followers and no follow, ChangeFollows(true) gives 11, and a repeated call does
        /// nothing.
        /// </summary>
        public void ChangeFollows(bool value)
        {
            if (UserIsFollowing != value)
            {
                this.UserIsFollowing = value;
                this.FollowersCount += (value) ? 1 : -1;
            }
        }
    }

    /// <summary>
    /// Page header from the JSON: Total, a 1-based Page and PerPage. Subclasses supply
    /// ActualPageSize from the items they actually hold.
    /// </summary>
    public abstract class BasePagedData
    {
        [JsonIgnore]
        public ValrariaData ParentItem;

        /// <summary>
        /// Page title like "search results for 'query'".
        /// </summary>
        [JsonIgnore]
        public string Title;

        /// <summary>
        /// Page subtitle like "Showing results 1 - 10 for query".
        /// </summary>
        [JsonIgnore]
        public string Subtitle;

        public int Total;
        public int Page;

        [JsonProperty(PropertyName = "per_page")]
        public int PerPage;

        [JsonIgnore]
        public abstract int ActualPageSize {get;}

        /// <summary>
        /// Page is 1-based. For example, with Page 3, PerPage 10 and 7 items, PageIndex is 2, the
        /// start is 20 and the end is 26. An empty page gives an end one below the start.
        /// </summary>
        [JsonIgnore]
        public int PageIndex { get { return Page - 1; } }

        /// <summary>
        /// 0-based index of the first page item out of all items queried
        /// </summary>
        [JsonIgnore]
        public int PageStartIndex { get { return PerPage * PageIndex; } }

        /// <summary>
        /// 0-based index of the last page item out of all items queried
        /// </summary>
        [JsonIgnore]
        public int PageEndIndex { get { return PageStartIndex + ActualPageSize - 1; } }

        /// <summary>
        /// Defaults to true, and being JsonIgnore it is never read from the JSON.
        /// </summary>
        [JsonIgnore]
        public bool CanSort = true;

        /// <summary>
        /// Optional links to neighbouring pages. It stays null when the response has no paging
        /// object.
        /// </summary>
        public PagingData Paging;
    }

    public class PagedData<T> : BasePagedData where T : ValrariaData
    {
        public List<T> Data;

        public T FirstItem { get { return ((Data == null) || (Data.Count <= 0)) ? default(T) : Data[0]; } }

        [JsonIgnore]
        public override int ActualPageSize { get { return (Data == null) ? 0 : Data.Count; } }

        public static PagedData<T> CreateEmpty()
        {
            // Page 1 with no items and PerPage 0 gives a PageStartIndex of 0 and a PageEndIndex of
            // -1.
            return new PagedData<T>()
            {
                Page = 1,
                Data = new List<T>(),
                Total = 0
            };
        }

        public override string ToString()
        {
            // Reports the 0-based PageIndex rather than the 1-based Page.
            return string.Format("{0} page index={1} total={2} range={3}..{4} perPage={5}", typeof(T).Name, PageIndex, Total, this.PageStartIndex, this.PageEndIndex, PerPage);
        }

    }

    public class PagingData
    {
        public string Next;
        public string Previous;
        public string First;
        public string Last;

        [JsonIgnore]
        public bool UseOAuth = true;
    }


    /// <summary>
    /// Wraps the per-user interaction state. Each flag is true only when its InteractionItem exists
    /// with Added set.
    /// </summary>
    public class MetaData
    {
        public InteractionData Interactions;

        [JsonIgnore]
        public bool Likes
        {
            get
            {
                return (Interactions != null) && (Interactions.Likes != null) && Interactions.Likes.Added;
            }
            set
            {
                // Setting any flag creates Interactions first. Setting false stores null rather
                // than an item with Added false.
                EnsureInteractions();
                Interactions.Likes = ItemFor(value);
            }
        }

        [JsonIgnore]
        public bool WatchLater
        {
            get
            {
                return (Interactions != null) && (Interactions.WatchLater != null) && Interactions.WatchLater.Added;
            }
            set
            {
                EnsureInteractions();
                Interactions.WatchLater = ItemFor(value);
            }
        }

        [JsonIgnore]
        public bool Follow
        {
            get
            {
                return (Interactions != null) && (Interactions.Follow != null) && Interactions.Follow.Added;
            }
            set
            {
                EnsureInteractions();
                Interactions.Follow = ItemFor(value);
            }
        }

        [JsonIgnore]
        public bool Join
        {
            get
            {
                return (Interactions != null) && (Interactions.Join != null) && Interactions.Join.Added;
            }
            set
            {
                EnsureInteractions();
                Interactions.Join = ItemFor(value);
            }
        }

        /// <summary>
        /// Returns a new item with Added true, or null, so a cleared flag disappears from the
        /// serialized output.
        /// </summary>
        private InteractionItem ItemFor(bool value)
        {
            return value ? new InteractionItem() { Added = true } : null;
        }

        private void EnsureInteractions()
        {
            if (Interactions == null)
            {
                Interactions = new InteractionData();
            }
        }
    }

    /// <summary>
    /// Only Likes needs a name mapping, because the JSON key is "like". The other items bind by
    /// field name.
    /// </summary>
    public class InteractionData
    {
        [JsonProperty(PropertyName = "like")]
        public InteractionItem Likes;

        public InteractionItem WatchLater;

        public InteractionItem Follow;

        public InteractionItem Join;
    }

    public class InteractionItem
    {
        public bool Added;
    }

    public class VideoData : OwnedValrariaData
    {
        /// <summary>
        /// Not serialized. It is null unless assigned after deserialization.
        /// </summary>
        [JsonIgnore]
        public PagedData<VideoData> OwningPage;

        public int Duration;
        public int Width;
        public int Height;

        [JsonProperty(PropertyName = "content_rating")]
        public string ContentRating;

        public List<TagData> Tags;

        [JsonProperty(PropertyName = "files")]
        public List<VideoFileData> VideoFiles;

        [JsonProperty(PropertyName = "ad_category")]
        public int AdCategory;

        [JsonIgnore]
        public string HLSVideoLink
        {
            get
            {
                if (VideoFiles == null)
                {
                    return null;
                }
                // Returns the LinkSecure of the first file whose Quality is exactly "hls",
                // compared case-sensitively. It returns null when there are no files or none
                // match.
                foreach (var f in VideoFiles)
                {
                    if (string.Equals("hls", f.Quality))
                    {
                        return f.LinkSecure;
                    }
                }
                return null;
            }
        }

        public string MediaAssetId
        {
            get
            {
                // Appends Id to a fixed prefix, so an item without a Uri yields the bare prefix.
                return @"http://valraria.com/en-US/Movie/" + this.Id;
            }
        }

        public VideoFileData GetBestVideoFile(Size desiredSize)
        {
            // Chooses among VideoFiles by their Width and Height Size.
            return SizeExtensions.GetClosestSizedItem(desiredSize, VideoFiles);
        }

        [JsonIgnore]
        public bool UserLikes
        {
            get
            {
                return (MetaData != null) && MetaData.Likes;
            }
            set
            {
                // The guard avoids creating MetaData when clearing a flag that is already false.
                if (UserLikes != value)
                {
                    EnsureMetaData();
                    this.MetaData.Likes = value;
                }
            }
        }

        public int LikesCount
        {
            get
            {
                return (Stats == null) ? 0 : Stats.Likes;
            }
            set
            {
                if (Stats == null)
                {
                    Stats = new StatsData();
                }
                Stats.Likes = value;
            }
        }

        /// <summary>
        /// For example, with 5 likes and the item not yet liked, ChangeLikes(true) sets the flag
        /// and gives 6. Calling it again changes nothing.
        /// </summary>
        public void ChangeLikes(bool value)
        {
            if (UserLikes != value)
            {
                this.UserLikes = value;
                this.LikesCount += (value) ? 1 : -1;
            }
        }

        [JsonIgnore]
        public bool UserWatchingLater
        {
            get
            {
                return (MetaData != null) && MetaData.WatchLater;
            }
            set
            {
                // Like UserLikes, this writes only on an actual change, so reading the property
                // never has side effects.
                if (UserWatchingLater != value)
                {
                    EnsureMetaData();
                    MetaData.WatchLater = value;
                }
            }
        }
    }

    public class VideoCreditData : OwnedValrariaData
    {
        /// <summary>
        /// Nested video object that binds from the JSON by field name.
        /// </summary>
        public VideoData video;

        public override string ThumbnailLink
        {
            get
            {
                // Fallback order is the credit's own thumbnail, then the credited user's
                // thumbnail, then the default portrait. A non-null User already supplies the
                // default, so the last step matters only when User is null.
                string s = base.ThumbnailLink;
                // also try user thumbnail
                if (s == null && User != null)
                {
                    s = User.ThumbnailLink;
                }
                // default to Valraria's person image
                if (s == null)
                {
                    s = UserData.DEFAULT_PORTRAIT_LINK;
                }
                return s;
            }
        }
    }

    public class VideoReportReason
    {
        /// <summary>
        /// Built-in list of report reasons, each pairing a Code with a human-readable Label.
        /// ToString joins them as "Code: Label".
        /// </summary>
        public static readonly VideoReportReason[] DefaultReasons = new VideoReportReason[]
        {
            new VideoReportReason() { Code = "gameplay" , Label = "Video game walkthrough or in-game footage."},
            new VideoReportReason() { Code = "pornographic" , Label = "Pornography or sexual explicit material."},
            new VideoReportReason() { Code = "harassment" , Label = "Harassment or excessive violence."},
            new VideoReportReason() { Code = "advertisement" , Label = "Advertisement or commercial."},
            new VideoReportReason() { Code = "ripoff" , Label = "This user did not make this."}
        };

        public string Code;
        public string Label;

        public override string ToString()
        {
            return Code + ": " + Label;
        }
    }

    /// <summary>
    /// A downloadable rendition of a video. Its Size comes from Width and Height so that
    /// GetBestVideoFile can compare renditions.
    /// </summary>
    public class VideoFileData : ISizedItem
    {
        public string Quality;
        public string Type;
        public int Width;
        public int Height;
        public DateTime Expires;
        public string Link;

        [JsonProperty(PropertyName = "link_secure")]
        public string LinkSecure;

        [JsonIgnore]
        public Size Size
        {
            get
            {
                // A System.Windows.Size cannot hold negative values, so a negative Width or Height
                // makes this constructor throw.
                return new Size(Width, Height);
            }
        }
    }

    /// <summary>
    /// Counters from the JSON. Any counter that is missing stays 0.
    /// </summary>
    public class StatsData
    {
        public int Videos;
        public int Users;
        public int Channels;
        public int Groups;
        public int Moderators;
        public int Topics;
        public int Contacts;
        public int Albums;
        public int Followers;
        public int Following;
        public int Plays;
        public int Likes;
        public int Comments;
    }

    public class ChannelData : OwnedValrariaData
    {
        [JsonIgnore]
        public bool UserIsFollowing
        {
            get
            {
                return (MetaData != null) && MetaData.Follow;
            }
            set
            {
                EnsureMetaData();
                MetaData.Follow = value;
            }
        }

        /// <summary>
        /// Unlike UserData, following a channel moves UsersCount rather than FollowersCount.
        /// </summary>
        public void ChangeFollows(bool value)
        {
            if (UserIsFollowing != value)
            {
                this.UserIsFollowing = value;
                this.UsersCount += (value) ? 1 : -1;
            }
        }

        [JsonIgnore]
        public virtual string BannerLink
        {
            get
            {
                // Prefers the image whose Type is "header", and otherwise falls back to the
                // thumbnail closest to 421 by 156.
                ImageData image = this.GetThumbnail("header");
                return (image != null) ? image.Link : GetBestThumbnailLink(421, 156);
            }
        }
    }

    public class TagData
    {
        public string Name;
        public string Canonical;
    }

    public class ImageData : ISizedItem
    {
        public string Type;
        public int Width;
        public int Height;

        [JsonConverter(typeof(ImageLinkConverter))]
        public string Link;

        [JsonIgnore]
        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
        }

        [JsonIgnore]
        public bool IsDefaultImage
        {
            get
            {
                // The substring test is case-sensitive and matches "/default." anywhere in the
                // link.
                return (Link != null) && Link.Contains(@"/default.");
            }
        }
    }

    /// <summary>
    /// Applied only to ImageData.Link, where it converts JSON null and string tokens.
    /// </summary>
    public class ImageLinkConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null or non-string value is written as JSON null.
            string s = value as string;
            if (s != null)
            {
                writer.WriteValue(s);
            }
            else
            {
                writer.WriteNull();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token maps to a null link, while any token other than null or a string fails
            // deserialization with the exception below.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            if (reader.TokenType == JsonToken.String)
            {
                string s = (string)reader.Value;
                if (s != null)
                {
                    // clean links for https://secure-a.vimeocdn.com/ip/806297 and watch later image
                    s = s.Replace("https://secure-", "http://");
                }
                return s;
            }

            throw new JsonSerializationException(string.Format("Unexpected image link: Token: {0}, Value: {1}", reader.TokenType, reader.Value));
        }
    }

    public class GroupData : OwnedValrariaData
    {
        public List<string> Tags;

        /// <summary>
        /// Membership flag stored in MetaData.Join. The getter is false when MetaData is absent.
        /// </summary>
        [JsonIgnore]
        public bool UserHasJoined
        {
            get
            {
                return (MetaData != null) && MetaData.Join;
            }
            set
            {
                EnsureMetaData();
                MetaData.Join = value;
            }
        }

        /// <summary>
        /// Joining adds one to UsersCount and leaving subtracts one, but only when the joined state
        /// actually changes.
        /// </summary>
        public void ChangeJoined(bool value)
        {
            if (UserHasJoined != value)
            {
                this.UserHasJoined = value;
                this.UsersCount += (value) ? 1 : -1;
            }
        }
    }

    public class CategoryData : OwnedValrariaData
    {
        [JsonProperty(PropertyName = "top_level")]
        public bool TopLevel;

        /// <summary>
        /// Nested categories of the same type, so a category tree deserializes recursively.
        /// </summary>
        public List<CategoryData> SubCategories;
    }
}
