/*
 * Collects the application's navigation targets as relative URIs to XAML pages. Each path names an
 * assembly, then ;component, then the page's path inside that assembly. The pages sit in three
 * assemblies: Microsoft.Xbox.Sample.UI, Microsoft.Xbox.Sample.PlayerUI and ValrariaXbox. Every
 * getter builds a fresh Uri on each read, so callers never share an instance.
 */
using System;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// The Uri constructor checks only the syntax of these strings. A mistyped assembly name or
    /// page path shows up only when navigation to that page is attempted.
    /// </summary>
    public static class Pages
    {
        #region Ui
        /// <summary>
        /// UriKind.Relative makes the constructor treat the leading-slash string as relative, and
        /// it throws if the text is not a valid relative URI.
        /// </summary>
        public static Uri ContentControlSettingsPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/FamilySettings/ContentControlSettingsView.xaml", UriKind.Relative);
            }
        }

        public static Uri FamilySettingsPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/FamilySettings/FamilySettingsView.xaml", UriKind.Relative);
            }
        }

        public static Uri CastPivotPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/CastPivot/CastPivotView.xaml", UriKind.Relative);
            }
        }

        public static Uri CategoryVideosPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/CategoryVideos/CategoryVideosView.xaml", UriKind.Relative);
            }
        }

        public static Uri MoreOverflowPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/MoreOverflow/MoreOverflowView.xaml", UriKind.Relative);
            }
        }
        #endregion UI pages

        #region Player
        /// <summary>
        /// Player pages resolve in the PlayerUI assembly rather than the main UI assembly. Moving a
        /// view to another assembly means changing the part before ;component.
        /// </summary>
        public static Uri PlayerPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.PlayerUI;component/Player/PlayerView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Advertisement should be on a different page.
        /// </summary>
        public static Uri AdvertisementPlayerPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.PlayerUI;component/AdvertisementPlayer/AdvertisementPlayerView.xaml", UriKind.Relative);
            }
        }
        #endregion Player

        #region Screens
        /// <summary>
        /// Pivot pages follow the Folder/FolderView.xaml pattern, as do most pages in the main UI
        /// assembly.
        /// </summary>
        public static Uri ProgramPivotPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/ProgramPivot/ProgramPivotView.xaml", UriKind.Relative);
            }
        }

        public static Uri SeriesPivotPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/SeriesPivot/SeriesPivotView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Pages in the ValrariaXbox assembly keep their views under a UI folder and do not use the
        /// View-suffix naming of the main UI assembly.
        /// </summary>
        public static Uri VodLandingPage
        {
            get
            {
                return new Uri("/ValrariaXbox;component/UI/LandingPage/LandingPage.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// AgePage navigation URL / page name
        /// </summary>
        public static Uri UnderAgePage
        {
            get
            {
                return new Uri("/ValrariaXbox;component/UI/Error/UnderAgePage.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Watch Later - Bookmarks navigation URL / page name
        /// </summary>
        public static Uri BookmarksPage
        {
            get
            {
                return new Uri("/ValrariaXbox;component/UI/Bookmark/BookmarkView.xaml", UriKind.Relative);
            }
        }
        #endregion

        #region Authentication and accounts
        /// <summary>
        /// Signin Page
        /// </summary>
        public static Uri SignInPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/SignIn/SignInView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Shares the UI/Error folder of the ValrariaXbox assembly with UnderAgePage.
        /// </summary>
        public static Uri ErrorPromptPage
        {
            get
            {
                return new Uri("/ValrariaXbox;component/UI/Error/ErrorPage.xaml", UriKind.Relative);
            }
        }

        public static Uri AuthenticationPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/Authentication/AuthenticationView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// The associate pages share the SignInAssociate folder of the main UI assembly.
        /// </summary>
        public static Uri AssociateUserPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/SignInAssociate/AssociateUserView.xaml", UriKind.Relative);
            }
        }

        public static Uri AssociateSucceededPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/SignInAssociate/AssociateSucceededView.xaml", UriKind.Relative);
            }
        }
        #endregion Authentication and accounts

        #region Search
        /// <summary>
        /// Search Page
        /// </summary>
        public static Uri SearchPage
        {
            get
            {
                return new Uri("/ValrariaXbox;component/UI/Search/SearchPage.xaml", UriKind.Relative);
            }
        }
        #endregion Search

        #region Settings
        /// <summary>
        /// All settings pages resolve in the main UI assembly, each in a folder named after its
        /// view.
        /// </summary>
        public static Uri OptionSelectorPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/OptionSelector/OptionSelectorView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Playback Setting Page
        /// </summary>
        public static Uri PlaybackSettingsPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/PlaybackSettings/PlaybackSettingsView.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Usage Setting Page
        /// </summary>
        public static Uri UsageSettingPage
        {
            get
            {
                return new Uri("/Microsoft.Xbox.Sample.UI;component/UsageSetting/UsageSettingView.xaml", UriKind.Relative);
            }
        }
        #endregion Settings
    }
}
