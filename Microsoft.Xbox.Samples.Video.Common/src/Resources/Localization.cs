namespace Microsoft.Xbox.Samples.Video.Common.Resources
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;
    using System.Windows;
    using Microsoft.Xbox.Controls;

    /// <summary>
    /// Helper class for retrieving resource strings at runtime.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The dependency property used to reference a resource identifier for a localized string
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached("Key", typeof(string), typeof(Localization), new PropertyMetadata(OnKeyChanged));

        /// <summary>
        /// "en" selects the resource files; "en-us" is the full-locale fallback and the only locale
        /// that enables the VuiBar.
        /// </summary>
        private const string DefaultCultureName = "en";
        private const string DefaultCultureLocaleName = "en-us";

        private const string ResourceBaseName = "Strings";
        /// <summary>
        /// Resource files named "Strings" are loaded from the GAME: drive.
        /// </summary>
        private const string ResourceDir = @"GAME:\";
        /// <summary>
        /// False only inside the design tool. When false, lookups return keys and formats use
        /// placeholder patterns.
        /// </summary>
        private static readonly bool IsXboxEnvironment;

        /// <summary>
        /// A flag which allows us to wait for the VuiBar to show before showing the current console language
        /// </summary>
        public static bool VuiBarLoaded { get; set; }

        /// <summary>
        /// Gets the console culture locale string, by default being "en-us".
        /// </summary>
        public static string ConsoleCultureLocale { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the currently set console language is not supported -- e.g. if the user has a language set that we don't localize.
        /// </summary>
        public static bool UnsupportedUserLanguage { get; private set; }

        private static CultureInfo activeCultureInfo = null;
        private static CultureInfo activeCultureLocaleInfo = null;
        private static ResourceManager resourcesManager = null;
        private static ResourceSet resourceSet = null;
        private static bool initCultureInfoHasBeenCalled = false;

        /// <summary>
        /// Initializes static members of the <see cref="Localization"/> class.
        /// </summary>
        static Localization()
        {
            // In the designer, console language and region are never queried.
            if (DesignerProperties.IsInDesignTool)
            {
                IsXboxEnvironment = false;
            }
            else
            {
                IsXboxEnvironment = true;
            }

            UnsupportedUserLanguage = false;
            ConsoleCultureLocale = DefaultCultureLocaleName;
            if (IsXboxEnvironment)
            {
                var consoleLanguage = GetConsoleLanguage();
                var consoleRegion = GetConsoleRegion();

                // Both parts must be known. An unlisted language or unknown region keeps "en-us";
                // for example, Japanese with region JP gives "ja-jp".
                if (!string.IsNullOrEmpty(consoleLanguage) && !string.IsNullOrEmpty(consoleRegion))
                {
                    ConsoleCultureLocale = string.Format("{0}-{1}", consoleLanguage, consoleRegion).ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Sets the attached <see cref="Key"/> property value on the specified dependency object.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetKey(DependencyObject o, string value)
        {
            o.SetValue(KeyProperty, value);
        }

        /// <summary>
        /// Gets the attached <see cref="Key"/> property value on the specified dependency object.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <returns>The value of the attached <see cref="Key"/> property.</returns>
        public static string GetKey(DependencyObject o)
        {
            return (string)o.GetValue(KeyProperty);
        }

        /// <summary>
        /// The dependency property changed callback.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed.</param>
        /// <param name="e">The property changed event args.</param>
        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only do the retrieval if the new value is set
            var newKey = e.NewValue as string;
            // An empty or cleared key leaves the current text in place.
            if (!string.IsNullOrEmpty(newKey))
            {
                var localizedString = GetByLocalizationKey(newKey);
                UpdateLocalizedText(d, localizedString);
            }
        }

        /// <summary>
        /// Updates the text of the object with the supplied localized text.
        /// </summary>
        /// <param name="d">The object to update.</param>
        /// <param name="newText">The new text.</param>
        private static void UpdateLocalizedText(DependencyObject d, string newText)
        {
            // PivotItem is tested before ContentControl, so it gets its Header set rather than its
            // Content. Any type not listed is ignored silently.
            if (d is System.Windows.Controls.TextBlock)
            {
                var tx = (System.Windows.Controls.TextBlock)d;
                tx.Text = newText;
            }
            else if (d is Microsoft.Xbox.Controls.PivotItem)
            {
                var tx = (Microsoft.Xbox.Controls.PivotItem)d;
                tx.Header = newText;
            }
            else if (d is System.Windows.Controls.TextBox)
            {
                var tx = (System.Windows.Controls.TextBox)d;
                tx.Text = newText;
            }
            else if (d is System.Windows.Controls.ContentControl)
            {
                var tx = (System.Windows.Controls.ContentControl)d;
                // The designer case is matched by simple type name only.
                if (DesignerProperties.IsInDesignTool && d.GetType().Name == "PivotItem")
                {
                    // in the designer a pivot item is not recognized as such, so its Header is set via reflection.
                    var property = d.GetType().GetProperty("Header");
                    property.SetValue(d, newText, new object[0]);
                }
                else
                {
                   tx.Content = newText;
                }                
            }
            else if (d is System.Windows.Controls.ContentPresenter)
            {
                var tx = (System.Windows.Controls.ContentPresenter)d;
                tx.Content = newText;
            }
            else if (d is System.Windows.Documents.Run)
            {
                var tx = (System.Windows.Documents.Run)d;
                tx.Text = newText;
            }
            else if (d is Microsoft.Xbox.Controls.Rune)
            {
                var tx = (Microsoft.Xbox.Controls.Rune)d;
                // For a Rune, the key sets the text shown when it is empty.
                tx.EmptyTextString = newText;
            }
        }

        /// <summary>
        /// Updates the localized text for the specified dependency object by retrieving the new content
        /// from the resource file.
        /// </summary>
        /// <param name="d">The dependency object to update.</param>
        public static void RefreshLocalizedText(DependencyObject d)
        {
            // Re-applies the stored key, for example after InitializeCultureInfo has switched
            // culture.
            var key = GetKey(d);
            if (!string.IsNullOrEmpty(key))
            {
                var localizedString = GetByLocalizationKey(key);
                UpdateLocalizedText(d, localizedString);
            }
        }

        /// <summary>
        /// Returns the value of the resource key's localized string.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <returns>The string associated with the specified resource key</returns>
        public static string GetByLocalizationKey(string resourceKey)
        {
            if (!IsXboxEnvironment)
            {
                // The key itself comes back unchanged, so Settings and any other callers see raw
                // keys in the designer.
                return resourceKey;
            }

            // Lazy initialization from the console locale on the first lookup. Once
            // InitializeCultureInfo has run with any culture, this is skipped.
            if (!initCultureInfoHasBeenCalled)
            {
                InitializeCultureInfo(ConsoleCultureLocale);
            }

            string result = null;
            if (resourceSet != null)
            {
                result = resourceSet.GetString(resourceKey);
            }

            // A missing or empty string yields text such as "LANGUAGE_EN resource key not found",
            // so callers never get null or empty.
            if (string.IsNullOrEmpty(result))
            {
                result = string.Format(CultureInfo.InvariantCulture, "{0} resource key not found", resourceKey);
            }

            return result;
        }

        /// <summary>
        /// Returns the value of the resource key's localized string formatted using the supplied data.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="args">Data to use for string formatting.</param>
        /// <returns>The string associated with the specified resource key formatted using the supplied data.</returns>
        public static string Format(string resourceKey, params object[] args)
        {
            string formatString;
            if (IsXboxEnvironment)
            {
                formatString = GetByLocalizationKey(resourceKey);
            }
            else
            {
                // This gets executed only in unit tests, which provide an empty class
                // for Resources and won't be able to find a string by the key. If not
                // found, return a placeholder for each argument so tests still work OK.
                formatString = GetFormatForUnitTestEnvironment(args.Length);
            }

            // Invariant culture means only the resource pattern controls presentation. A pattern
            // that references more placeholders than there are args makes string.Format throw
            // FormatException.
            return string.Format(CultureInfo.InvariantCulture, formatString, args);
        }

        /// <summary>
        /// Formats an integer with localized presentation rules.
        /// </summary>
        /// <param name="valueToFormat">The value to be formatted.</param>
        /// <returns>The formatted string.</returns>
        public static string Format(int valueToFormat)
        {
            // Outside the Xbox environment the value is shown with no decimals and no grouping.
            string formatString = IsXboxEnvironment ? GetByLocalizationKey("FormatIntegerPattern") : "{0:0}";
            return string.Format(CultureInfo.InvariantCulture, formatString, valueToFormat);
        }

        /// <summary>
        /// Formats a decimal with localized presentation rules.
        /// </summary>
        /// <param name="valueToFormat">The value to be formatted.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatCurrency(decimal valueToFormat)
        {
            // Outside the Xbox environment the amount is shown with no decimal places and no
            // currency symbol.
            string formatString = IsXboxEnvironment ? GetByLocalizationKey("FormatDecimalCurrencyPattern") : "{0:0}";
            return string.Format(CultureInfo.InvariantCulture, formatString, valueToFormat);
        }
        
        /// <summary>
        /// Formats a DateTime value with localized presentation rules.
        /// </summary>
        /// <param name="valueToFormat">The value to be formatted.</param>
        /// <returns>The formatted string.</returns>
        public static string Format(DateTime valueToFormat)
        {
            // An empty format makes ToString fall back to the invariant general date pattern.
            string formatString = IsXboxEnvironment ? GetByLocalizationKey("FormatDateTimePattern") : string.Empty;
            return valueToFormat.ToString(formatString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used to create a format string with placeholders to be used in unit tests when
        /// the Resources class is empty, causing GetByLocalizationKey() to return null
        /// since the keys won't exist.
        /// </summary>
        /// <param name="placeholderCount">The number of placeholders to add.</param>
        /// <returns>The format string.</returns>
        private static string GetFormatForUnitTestEnvironment(int placeholderCount)
        {
            var format = string.Empty;
            for (var i = 0; i < placeholderCount; i++)
            {
                format += "{" + i + "}";
            }

            return format;
        }

        /// <summary>
        /// Returns true if the current console locale is Locale English United States.
        /// </summary>
        public static bool IsLocaleUs
        {
            get
            {
                return RuntimeHelpers.GetLocale() == (uint)RuntimeHelpers.Locale.US;
            }
        }

        /// <summary>
        /// Gets the name of the currently initialized culture.
        /// </summary>
        public static string CurrentCulture
        { 
            get
            {
                if (activeCultureInfo != null)
                {
                    return activeCultureInfo.Name;
                }

                // Empty until InitializeCultureInfo has run.
                return string.Empty;
            }
        }

        /// <summary>
        /// Compares the supplied string to the active culture string.
        /// </summary>
        /// <param name="liveLocale">Locale string to compare.</param>
        /// <returns>True if culture is not initialized, not supported or does not match.</returns>
        public static bool CultureDiffersFromActiveCulture(string liveLocale)
        {
            // This flag is set only by InitializeCultureInfo, including the lazy call from the
            // first lookup.
            if (!initCultureInfoHasBeenCalled)
            {
                // something went wrong...
                return true;
            }

            if (UnsupportedUserLanguage)
            {
                return true;
            }

            // Compares against the SDK culture set during initialization, which is the full locale
            // rather than the language-only culture. Case is ignored.
            return 0 != string.Compare(liveLocale, Microsoft.Xbox.Controls.Localization.Culture.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Initialiazes culture, resource manager and resource set based on the supplied culture
        /// and xbox console locale.
        /// </summary>
        /// <param name="cultureName">the culture name</param>
        public static void InitializeCultureInfo(string cultureName)
        {
            // create culture info, resource manager and resources from user settings in xbox
            var cultureInfo = RuntimeHelpers.CreateCustomCultureInfoForResources(cultureName);

            // The flag is set before loading, so a failed load still counts as initialized and is
            // not retried by later lookups. Calling this again switches culture; the resource
            // manager is created only once.
            initCultureInfoHasBeenCalled = true;
            if (resourcesManager == null)
            {
                // initialize once
                resourcesManager = RuntimeHelpers.CreateFileBasedResourceManager(Localization.ResourceBaseName, Localization.ResourceDir, null);
            }

            // if the culture info is valid
            if (cultureInfo != null)
            {
                // get language for resource selection
                string[] culture = cultureInfo.Name.Split('-');
                // Resources are picked by language only, so "fr-ca" loads "fr". A name with no
                // region part goes to the fallback even if resources for its language exist.
                if (culture != null && culture.Length > 1)
                {
                    var langCultureInfo = RuntimeHelpers.CreateCustomCultureInfoForResources(culture[0].ToLower());
                    // Parent cultures are not tried, so a language without its own resource files
                    // returns null and falls back.
                    var primaryResourceSet = resourcesManager.GetResourceSet(langCultureInfo, true, false);

                    // if we have resource files for the given locale
                    if (primaryResourceSet != null)
                    {
                        activeCultureLocaleInfo = cultureInfo;
                        activeCultureInfo = langCultureInfo;
                        resourceSet = primaryResourceSet;
                        UnsupportedUserLanguage = false;
                        // update the SDK's version in case they want to use it.
                        Microsoft.Xbox.Controls.Localization.Culture = cultureInfo;

                        // Only the "en-us" locale enables the VuiBar. Other supported locales
                        // leave it as it was.
                        if (Microsoft.Xbox.Controls.VuiBar.Current != null && string.Compare(cultureInfo.Name, Localization.DefaultCultureLocaleName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // This code enables the VuiBar for english.
                            Microsoft.Xbox.Controls.VuiBar.Current.IsEnabled = true;
                        }

                        return;
                    }
                }
            }

            // didn't find a valid resource, use fallback
            activeCultureInfo = RuntimeHelpers.CreateCustomCultureInfoForResources(DefaultCultureName);
            activeCultureLocaleInfo = RuntimeHelpers.CreateCustomCultureInfoForResources(DefaultCultureLocaleName);
            // If "en" resources are also missing, resourceSet is null and every lookup returns the
            // not-found text.
            resourceSet = resourcesManager.GetResourceSet(activeCultureInfo, true, false);
            UnsupportedUserLanguage = true;
            Microsoft.Xbox.Controls.Localization.Culture = activeCultureLocaleInfo;

            if (Microsoft.Xbox.Controls.VuiBar.Current != null)
            {
                Microsoft.Xbox.Controls.VuiBar.Current.IsEnabled = false;
            }
        }

        private static string GetConsoleLanguage()
        {
            // Unlisted languages give an empty string, which keeps the locale at "en-us". Both
            // Chinese variants map to "zh".
            uint lang = RuntimeHelpers.GetLanguage();

            switch (lang)
            {
                case (uint)RuntimeHelpers.Language.Japanese:
                    return "ja";
                case (uint)RuntimeHelpers.Language.English:
                    return DefaultCultureName;
                case (uint)RuntimeHelpers.Language.Spanish:
                    return "es";
                case (uint)RuntimeHelpers.Language.French:
                    return "fr";
                case (uint)RuntimeHelpers.Language.German:
                    return "de";
                case (uint)RuntimeHelpers.Language.Italian:
                    return "it";
                case (uint)RuntimeHelpers.Language.Korean:
                    return "ko";
                case (uint)RuntimeHelpers.Language.Polish:
                    return "pl";
                case (uint)RuntimeHelpers.Language.Portugese:
                    return "pt";
                case (uint)RuntimeHelpers.Language.Russian:
                    return "ru";
                case (uint)RuntimeHelpers.Language.ChineseTraditional:
                    return "zh";
                case (uint)RuntimeHelpers.Language.ChineseSimple:
                    return "zh";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the region code for the console locale.
        /// </summary>
        /// <returns>The region code of the console locale, or an empty string if it is not known.</returns>
        private static string GetConsoleRegion()
        {
            // Unknown locales and LANG_NONE give an empty string, which keeps the locale at
            // "en-us".
            uint locale = RuntimeHelpers.GetLocale();

            switch (locale)
            {
                case (uint)RuntimeHelpers.Locale.JP: 
                    return "JP";
                case (uint)RuntimeHelpers.Locale.US: 
                    return "US";
                case (uint)RuntimeHelpers.Locale.MX: 
                    return "MX";
                case (uint)RuntimeHelpers.Locale.AU: 
                    return "AU";
                case (uint)RuntimeHelpers.Locale.AT: 
                    return "AT";
                case (uint)RuntimeHelpers.Locale.BR: 
                    return "BR";
                case (uint)RuntimeHelpers.Locale.BE: 
                    return "BE";
                case (uint)RuntimeHelpers.Locale.CA: 
                    return "CA";
                case (uint)RuntimeHelpers.Locale.CL: 
                    return "CL";
                case (uint)RuntimeHelpers.Locale.CN: 
                    return "CN";
                case (uint)RuntimeHelpers.Locale.CO: 
                    return "CO";
                case (uint)RuntimeHelpers.Locale.CZ: 
                    return "CZ";
                case (uint)RuntimeHelpers.Locale.DK: 
                    return "DK";
                case (uint)RuntimeHelpers.Locale.FI: 
                    return "FI";
                case (uint)RuntimeHelpers.Locale.FR: 
                    return "FR";
                case (uint)RuntimeHelpers.Locale.DE: 
                    return "DE";
                case (uint)RuntimeHelpers.Locale.GB: 
                    return "GB";
                case (uint)RuntimeHelpers.Locale.GR: 
                    return "GR";
                case (uint)RuntimeHelpers.Locale.HK: 
                    return "HK";
                case (uint)RuntimeHelpers.Locale.HU: 
                    return "HU";
                case (uint)RuntimeHelpers.Locale.IN: 
                    return "IN";
                case (uint)RuntimeHelpers.Locale.IE: 
                    return "IE";
                case (uint)RuntimeHelpers.Locale.IT: 
                    return "IT";
                case (uint)RuntimeHelpers.Locale.KR: 
                    return "KR";
                case (uint)RuntimeHelpers.Locale.NL: 
                    return "NL";
                case (uint)RuntimeHelpers.Locale.NZ: 
                    return "NZ";
                case (uint)RuntimeHelpers.Locale.NO: 
                    return "NO";
                case (uint)RuntimeHelpers.Locale.PL: 
                    return "PL";
                case (uint)RuntimeHelpers.Locale.PT: 
                    return "PT";
                case (uint)RuntimeHelpers.Locale.SG: 
                    return "SG";
                case (uint)RuntimeHelpers.Locale.SK: 
                    return "SK";
                case (uint)RuntimeHelpers.Locale.ZA: 
                    return "ZA";
                case (uint)RuntimeHelpers.Locale.ES: 
                    return "ES";
                case (uint)RuntimeHelpers.Locale.SE: 
                    return "SE";
                case (uint)RuntimeHelpers.Locale.CH: 
                    return "CH";
                case (uint)RuntimeHelpers.Locale.TW: 
                    return "TW";
                case (uint)RuntimeHelpers.Locale.RU: 
                    return "RU";
                case (uint)RuntimeHelpers.Locale.LANG_NONE: 
                    return string.Empty;
            }

            return string.Empty;
        }
    }
}
