/*
 * Fixed application settings, exposed as static read-only properties that each return a constant
 * or a value built on every read. The only stored value is the closed-caption language table,
 * filled once when the type is initialized from localized language names.
 */
namespace Microsoft.Xbox.Samples.Video.Common
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xbox.Samples.Video.Common.Resources;

    public static class Settings
    {
        public static int ResultsPageSize
        {
            get
            {
                return 20;
            }
        }

        public static string FullAvatarUrlTemplate
        {
            get
            {
                return @"http://avatar.xboxlive.com/avatar/{0}/avatar-body.png";
            }
        }

        /// <summary>
        /// Returns the shared dictionary itself, so a change made by one caller is seen by every
        /// later reader.
        /// </summary>
        public static Dictionary<string, string> ClosedCaptionLanguages
        {
            get
            {
                return closedCaptionLanguages;
            }
        }

        public static bool IsPurchasingEnabled
        {
            get
            {
                return true;
            }
        }

        public static double PlayerSecondsForBufferingTimeout
        {
            get
            {
                return 40.0;
            }
        }

        public static AdType AdType
        {
            get
            {
                return AdType.Smooth;
            }
        }

        /// <summary>
        /// The three ad timeouts are nullable, but each one returns a new ten-second span on every
        /// read.
        /// </summary>
        public static TimeSpan? AdInitTimeout
        {
            get
            {
                return TimeSpan.FromSeconds(10);
            }
        }

        public static TimeSpan? AdStartTimeout
        {
            get
            {
                return TimeSpan.FromSeconds(10);
            }
        }

        public static TimeSpan? AdStopTimeout
        {
            get
            {
                return TimeSpan.FromSeconds(10);
            }
        }

        public static bool AdFailurePolicyIsAbort
        {
            get
            {
                return true;
            }
        }

        public static bool IsGridProgramGuideEnabled
        {
            get
            {
                return true;
            }
        }

        public static bool IsLiveChannelModelCorrectionEnabled
        {
            get
            {
                return true;
            }
        }

        public static DateTime? FakeClockLocalTime
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Maps localized display names to three-letter language codes, so the string for
        /// LANGUAGE_FR maps to "fra". Outside the Xbox environment, Localization hands the keys
        /// back unchanged as the names. If two keys resolved to the same text, the initializer's
        /// Add would throw and the Settings type initializer would fail.
        /// </summary>
        private static readonly Dictionary<string, string> closedCaptionLanguages = new Dictionary<string, string>
            {
                { Localization.GetByLocalizationKey("LANGUAGE_EN"), "eng" },
                { Localization.GetByLocalizationKey("LANGUAGE_FR"), "fra" },
                { Localization.GetByLocalizationKey("LANGUAGE_DE"), "deu" },
                { Localization.GetByLocalizationKey("LANGUAGE_ES"), "spa" },
                { Localization.GetByLocalizationKey("LANGUAGE_IT"), "ita" },
                { Localization.GetByLocalizationKey("LANGUAGE_JA"), "jpn" },
                { Localization.GetByLocalizationKey("LANGUAGE_PT"), "por" }
            };
    }
}
