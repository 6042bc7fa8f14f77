namespace ValrariaXbox.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
    using Microsoft.Xbox.Samples.Video.Common.Helpers;
    using Microsoft.Xbox.Samples.Video.Common.Serialization;
    using Microsoft.Xbox.Samples.Video.Services;
    using Microsoft.Xbox.Samples.Video.Services.Authentication;
    using Microsoft.Xbox.Samples.Video.Services.Messages;
    using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

    /// <summary>
    /// One gamer's settings as they are kept.
    /// </summary>
    public class UserSettings
    {
        public string GamerTag { get; set; }

        public string ClosedCaptionLanguage { get; set; }

        public bool SendUsageData { get; set; }

        public bool PromptedUserForUsageData { get; set; }

        public bool NotifiedPresenceSharing { get; set; }
    }

    /// <summary>
    /// Each gamer's settings, kept in an XML file across runs. The current settings are those of
    /// the app's authenticated user; a gamer's settings become available once the gamer is
    /// authenticated.
    /// </summary>
    public class UserSettingsDataRepository : IUserSettingsDataRepository, IAppService
    {
        public UserSettingsDataRepository()
        {
            this.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValrariaXbox", "UserSettings.xml");
        }

        public event EventHandler<UserSettingsAvailableEventArgs> UserSettingsAvailable;

        /// <summary>
        /// The file the settings are kept in.
        /// </summary>
        public string FilePath { get; set; }

        [Inject]
        public ISignedInGamersProvider SignedInGamersProvider { get; set; }

        [Inject]
        public IAuthenticatedUserRepository AuthenticatedUserRepository { get; set; }

        public string ClosedCaptionLanguage
        {
            get { return Current.ClosedCaptionLanguage; }
            set { UserSettings settings = Current; settings.ClosedCaptionLanguage = value; Save(settings); }
        }

        public bool SendUsageData
        {
            get { return Current.SendUsageData; }
            set { UserSettings settings = Current; settings.SendUsageData = value; Save(settings); }
        }

        public bool PromptedUserForUsageData
        {
            get { return Current.PromptedUserForUsageData; }
            set { UserSettings settings = Current; settings.PromptedUserForUsageData = value; Save(settings); }
        }

        /// <summary>
        /// The settings of the app's authenticated user.
        /// </summary>
        private UserSettings Current
        {
            get
            {
                IAuthenticatedUser user = this.AuthenticatedUserRepository.AuthenticatedUser;
                return Load((user == null) ? null : user.GamerTag);
            }
        }

        public bool GetNotifiedPresenceSharingForGamer(string gamerTag)
        {
            return Load(gamerTag).NotifiedPresenceSharing;
        }

        public void SetNotifiedPresenceSharingForGamer(string gamerTag)
        {
            UserSettings settings = Load(gamerTag);
            settings.NotifiedPresenceSharing = true;
            Save(settings);
        }

        public void StartService()
        {
            Messenger.Default.Register<UserAuthenticatedMessage>(this, this.OnUserAuthenticated);
        }

        public void StopService()
        {
            Messenger.Default.Unregister<UserAuthenticatedMessage>(this, this.OnUserAuthenticated);
        }

        private void OnUserAuthenticated(UserAuthenticatedMessage message)
        {
            // The notice is queued like a read from storage, so the settings arrive after the
            // authentication that asked for them has finished.
            DispatcherHelper.BeginInvokeAtEndOfUiQueue(() =>
            {
                if (UserSettingsAvailable != null)
                {
                    UserSettingsAvailable(this, new UserSettingsAvailableEventArgs() { Gamer = this.SignedInGamersProvider.GetSignedInGamer(message.GamerTag) });
                }
            });
        }

        private List<UserSettings> LoadAll()
        {
            if (!File.Exists(this.FilePath))
            {
                return new List<UserSettings>();
            }
            return XmlSerialization.Deserialize<List<UserSettings>>(File.ReadAllText(this.FilePath));
        }

        /// <summary>
        /// The gamer's kept settings, or new ones for a gamer seen for the first time.
        /// </summary>
        private UserSettings Load(string gamerTag)
        {
            return LoadAll().Find(settings => settings.GamerTag == gamerTag) ?? new UserSettings() { GamerTag = gamerTag };
        }

        private void Save(UserSettings settings)
        {
            List<UserSettings> all = LoadAll();
            all.RemoveAll(kept => kept.GamerTag == settings.GamerTag);
            all.Add(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
            File.WriteAllText(this.FilePath, XmlSerialization.Serialize(all));
        }
    }
}
