// Stand-ins for the console's Microsoft.Xna.Framework, .Audio and .GamerServices: signed-in
// gamers, their profiles, privileges and presence, the Guide, dialogs and the marketplace. A host
// signs gamers in and out and answers the dialogs; the marketplace answers unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }
}

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A sound read from a WAV stream; its length is known, playing it makes no sound here.
    /// </summary>
    public class SoundEffect : IDisposable
    {
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Reads the byte rate of the "fmt " chunk and the size of the "data" chunk.
        /// </summary>
        public static SoundEffect FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            reader.ReadBytes(12);
            int byteRate = 0;
            while (stream.Position < stream.Length)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                }
                else if (chunk == "data")
                {
                    return new SoundEffect() { Duration = TimeSpan.FromSeconds((double)size / byteRate) };
                }
                else
                {
                    reader.ReadBytes(size);
                }
            }
            throw new InvalidOperationException("not a WAV stream");
        }

        public bool Play()
        {
            return true;
        }

        /// <summary>
        /// Dispose releases nothing here, unlike XNA's SoundEffect, which frees the sound's audio
        /// data.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AgeGroup { Unknown, Child, Teen, Adult }

    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerPrivileges
    {
        public bool AllowExplicitContent { get; set; }

        public bool AllowPremiumVideo { get; set; }

        public bool AllowPurchaseContent { get; set; }

        public bool AllowSocialNetworkAccess { get; set; }

        public bool AllowUnsafeProgramming { get; set; }
    }

    public class GamerPresence
    {
        public GamerPresence()
        {
            Properties = new Dictionary<string, object>();
        }

        public string PresenceModeString { get; set; }

        public IDictionary<string, object> Properties { get; private set; }
    }

    public class GamerProfile : IDisposable
    {
        public GamerProfile(AgeGroup ageGroup)
        {
            AgeGroup = ageGroup;
        }

        public AgeGroup AgeGroup { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class ShowParentControlPasscodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ShowParentControlPasscodeCompletedEventArgs(bool passCodeEntered, object userState) : base(null, false, userState)
        {
            PassCodeEntered = passCodeEntered;
        }

        public bool PassCodeEntered { get; private set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal readonly List<SignedInGamer> Gamers = new List<SignedInGamer>();

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return Gamers.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A gamer signed in on the console. SignIn and SignOut, called by a host, raise SignedIn and
    /// SignedOut. The parental passcode screen stays open until CompletePasscode answers it.
    /// </summary>
    public class SignedInGamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();
        private object passcodeUserState;

        public SignedInGamer(string gamertag, long xuid, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            Xuid = xuid;
            PlayerIndex = playerIndex;
            IsSignedInToLive = true;
            AgeGroup = AgeGroup.Adult;
            LiveLocale = "en-US";
            Privileges = new GamerPrivileges() { AllowExplicitContent = true, AllowPremiumVideo = false, AllowPurchaseContent = true, AllowSocialNetworkAccess = true, AllowUnsafeProgramming = true };
            Presence = new GamerPresence();
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public event EventHandler<ShowParentControlPasscodeCompletedEventArgs> ShowParentControlPasscodeCompleted;

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// The console user id that XAuth tokens of this gamer name.
        /// </summary>
        public long Xuid { get; private set; }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get; set; }

        public AgeGroup AgeGroup { get; set; }

        public string LiveLocale { get; set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerPresence Presence { get; private set; }

        public static void SignIn(SignedInGamer gamer)
        {
            signedInGamers.Gamers.Add(gamer);
            SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
        }

        public static void SignOut(SignedInGamer gamer)
        {
            signedInGamers.Gamers.Remove(gamer);
            SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
        }

        /// <summary>
        /// Both arguments are ignored and only Guide.IsVisible is set; unlike the console's sign-in
        /// pane, this signs no one in until a host calls SignIn.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Guide.IsVisible = true;
        }

        public static void ShowSignInForTrackedUser(int trackingId, bool onlineOnly)
        {
            Guide.IsVisible = true;
        }

        public string GetLiveLocale()
        {
            return LiveLocale;
        }

        public GamerProfile GetProfile()
        {
            return new GamerProfile(AgeGroup);
        }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            // The profile call completes at once, running the callback before it returns, whereas
            // the console looks the profile up and answers later.
            return Complete(callback, asyncState);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return GetProfile();
        }

        public IAsyncResult BeginShowMarketplace(int? trackingId, string purchaseOrder, AsyncCallback callback, object state)
        {
            return Complete(callback, state);
        }

        /// <summary>
        /// Nothing is bought here: the receipt is empty.
        /// </summary>
        public string EndShowMarketplace(IAsyncResult result)
        {
            return string.Empty;
        }

        /// <summary>
        /// The offer to upgrade the membership; nothing is offered here.
        /// </summary>
        public void ShowUpSell()
        {
        }

        public void ShowUpSell(int trackingId)
        {
        }

        public void ShowParentalControlPasscodeAsync(int trackingId, object userState)
        {
            ShowParentalControlPasscodeAsync(userState);
        }

        public void ShowParentalControlPasscodeAsync(object userState)
        {
            passcodeUserState = userState;
        }

        /// <summary>
        /// Closes the passcode screen, with the passcode entered or not.
        /// </summary>
        public void CompletePasscode(bool passCodeEntered)
        {
            ShowParentControlPasscodeCompleted?.Invoke(this, new ShowParentControlPasscodeCompletedEventArgs(passCodeEntered, passcodeUserState));
        }

        private static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        private class CompletedResult : IAsyncResult
        {
            public CompletedResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }

            public bool CompletedSynchronously { get { return true; } }

            public bool IsCompleted { get { return true; } }
        }
    }

    public class MessageBoxCompletedEventArgs : AsyncCompletedEventArgs
    {
        public MessageBoxCompletedEventArgs(bool cancelled, object userState) : base(null, cancelled, userState)
        {
        }
    }

    /// <summary>
    /// A console dialog; it stays open until Close answers it.
    /// </summary>
    public class MessageBox
    {
        private object userState;

        /// <summary>
        /// The dialog opened last.
        /// </summary>
        public static MessageBox Open { get; private set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public List<string> Buttons { get; set; }

        /// <summary>
        /// The tracking id of the Kinect user it was opened for, if any.
        /// </summary>
        public int? TrackingId { get; private set; }

        public event EventHandler<MessageBoxCompletedEventArgs> Completed;

        public void OpenAsync(int trackingId, object userState)
        {
            OpenAsync(userState);
            TrackingId = trackingId;
        }

        public void OpenAsync(object userState)
        {
            this.userState = userState;
            TrackingId = null;
            Open = this;
        }

        public void Close(bool cancelled)
        {
            Open = null;
            Completed?.Invoke(this, new MessageBoxCompletedEventArgs(cancelled, userState));
        }
    }

    public class VideoSharingConfirmationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public VideoSharingConfirmationCompletedEventArgs(bool isEnabled, object userState) : base(null, false, userState)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }
    }

    /// <summary>
    /// The console's video-sharing confirmation; it stays pending until Complete answers it.
    /// </summary>
    public static class VideoSharing
    {
        private static object pendingUserState;

        public static event EventHandler<VideoSharingConfirmationCompletedEventArgs> ConfirmationCompleted;

        public static SignedInGamer PendingGamer { get; private set; }

        public static void ConfirmAsync(SignedInGamer gamer, int trackingId, object userState)
        {
            ConfirmAsync(gamer, userState);
        }

        public static void ConfirmAsync(SignedInGamer gamer, object userState)
        {
            PendingGamer = gamer;
            pendingUserState = userState;
        }

        public static void Complete(bool isEnabled)
        {
            PendingGamer = null;
            ConfirmationCompleted?.Invoke(null, new VideoSharingConfirmationCompletedEventArgs(isEnabled, pendingUserState));
        }
    }

    public static class Guide
    {
        public static bool IsVisible { get; set; }
    }

    public static class NuiGuide
    {
        /// <summary>
        /// Opens the Kinect troubleshooting pages in the Guide.
        /// </summary>
        public static void ShowTroubleShooting()
        {
            Guide.IsVisible = true;
        }
    }
}
