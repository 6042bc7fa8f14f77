/*
 * User settings contract covering caption language, usage-data flags and a per-gamer-tag
 * presence-sharing notice flag. It raises an event when the settings become available.
 */
using System;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface IUserSettingsDataRepository
    {
        event EventHandler<UserSettingsAvailableEventArgs> UserSettingsAvailable;

        string ClosedCaptionLanguage { get; set; }

        bool SendUsageData { get; set; }

        bool GetNotifiedPresenceSharingForGamer(string gamerTag);

        void SetNotifiedPresenceSharingForGamer(string gamerTag);

        bool PromptedUserForUsageData { get; set; }
    }
}
