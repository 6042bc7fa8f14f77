// Stand-ins for the console SDK's Microsoft.Xbox.Controls: the application frame, the voice bar
// and its commands, the SDK's culture, the button legend, runtime helpers and gamepad input data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Microsoft.Xbox.Controls
{
    /// <summary>
    /// The console's root navigation frame, which also reports gamepad buttons.
    /// </summary>
    public class XboxApplicationFrame : Frame
    {
        public XboxApplicationFrame()
        {
            // The console's frame has no browser-style back/forward bar.
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
        }

        public event EventHandler<GamePadButtonEventArgs> GamePadButtonDown;

        public void RaiseGamePadButtonDown(GamePadButton button)
        {
            GamePadButtonDown?.Invoke(this, new GamePadButtonEventArgs(button));
        }
    }

    public enum GamePadButton { A, B, X, Y }

    public class GamePadButtonEventArgs : EventArgs
    {
        public GamePadButtonEventArgs(GamePadButton button)
        {
            Button = button;
        }

        public GamePadButton Button { get; private set; }
    }

    /// <summary>
    /// The voice bar. No speech is recognized here: a host says a phrase with Recognize, which
    /// runs the command of that semantic value among the loaded commands.
    /// </summary>
    public class VuiBar
    {
        private static VuiBar current;

        public VuiBar()
        {
            IsEnabled = true;
            PrimaryCommands = new List<VuiCommand>();
            SecondaryCommands = new List<VuiCommand>();
        }

        /// <summary>
        /// The console's voice bar.
        /// </summary>
        public static VuiBar Current
        {
            get { return current ?? (current = new VuiBar()); }
            set { current = value; }
        }

        public bool IsEnabled { get; set; }

        public IList<VuiCommand> PrimaryCommands { get; private set; }

        public IList<VuiCommand> SecondaryCommands { get; private set; }

        public bool IsRecognitionStarted { get; private set; }

        public bool IsActiveListening { get; set; }

        public void LoadGrammar(VuiGrammar grammar)
        {
            grammar.IsLoaded = true;
        }

        public void UnloadGrammar(VuiGrammar grammar)
        {
            grammar.IsLoaded = false;
        }

        public void StartRecognition()
        {
            IsRecognitionStarted = true;
        }

        public void StopRecognition()
        {
            IsRecognitionStarted = false;
        }

        /// <summary>
        /// Runs the command with the semantic value when recognition is on; false when none runs.
        /// </summary>
        public bool Recognize(string semanticValue)
        {
            if (!IsEnabled || !IsRecognitionStarted)
            {
                return false;
            }
            List<VuiCommand> commands = new List<VuiCommand>(PrimaryCommands);
            commands.AddRange(SecondaryCommands);
            VuiCommand command = commands.Find(c => c.SemanticValue == semanticValue);
            if (command != null)
            {
                command.Execute();
                return true;
            }
            return false;
        }
    }

    public enum VuiPersistence { Persistent, Temporary, UntilViewIsUnloaded }

    public class VuiCommand
    {
        public string SemanticValue { get; set; }

        public string DisplayText { get; set; }

        public VuiPersistence Persistence { get; set; }

        public ICommand TargetCommand { get; set; }

        public event EventHandler<VuiCommandExecutedEventArgs> Executed;

        internal void Execute()
        {
            Executed?.Invoke(this, new VuiCommandExecutedEventArgs());
            if (TargetCommand != null && TargetCommand.CanExecute(null))
            {
                TargetCommand.Execute(null);
            }
        }
    }

    public class VuiCommandExecutedEventArgs : EventArgs
    {
    }

    public static class VuiCommands
    {
        private static readonly VuiCommand goBack = new VuiCommand() { SemanticValue = "GoBack", DisplayText = "go back" };

        public static VuiCommand GoBack
        {
            get { return goBack; }
        }
    }

    public class VuiGrammar
    {
        public bool IsLoaded { get; internal set; }

        /// <summary>
        /// No speech is recognized here, so the phrase is not kept; VuiBar.Recognize goes by the
        /// commands' semantic values.
        /// </summary>
        public void AddPhrase(string phrase, string semanticValue)
        {
        }
    }

    /// <summary>
    /// The SDK's culture; setting it raises CultureChanged.
    /// </summary>
    public static class Localization
    {
        private static CultureInfo culture = CultureInfo.InvariantCulture;

        public static event EventHandler<CultureChangedEventArgs> CultureChanged;

        public static CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                culture = value;
                CultureChanged?.Invoke(null, new CultureChangedEventArgs());
            }
        }
    }

    public class CultureChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The button legend's texts, attached to an element.
    /// </summary>
    public static class Legend
    {
        public static readonly DependencyProperty AButtonTextProperty = DependencyProperty.RegisterAttached("AButtonText", typeof(string), typeof(Legend));
        public static readonly DependencyProperty BButtonTextProperty = DependencyProperty.RegisterAttached("BButtonText", typeof(string), typeof(Legend));
        public static readonly DependencyProperty XButtonTextProperty = DependencyProperty.RegisterAttached("XButtonText", typeof(string), typeof(Legend));
        public static readonly DependencyProperty YButtonTextProperty = DependencyProperty.RegisterAttached("YButtonText", typeof(string), typeof(Legend));

        public static void SetAButtonText(DependencyObject element, string value)
        {
            element.SetValue(AButtonTextProperty, value);
        }

        public static void SetBButtonText(DependencyObject element, string value)
        {
            element.SetValue(BButtonTextProperty, value);
        }

        public static void SetXButtonText(DependencyObject element, string value)
        {
            element.SetValue(XButtonTextProperty, value);
        }

        public static void SetYButtonText(DependencyObject element, string value)
        {
            element.SetValue(YButtonTextProperty, value);
        }
    }

    public class PivotItem : HeaderedContentControl
    {
    }

    /// <summary>
    /// The console's text-entry control.
    /// </summary>
    public class Rune : Control
    {
        public string EmptyTextString { get; set; }
    }

    /// <summary>
    /// The console's language and locale (English, United States unless a host sets them) and
    /// its file-based resources, where the GAME:\ drive is the app's folder.
    /// </summary>
    public static class RuntimeHelpers
    {
        public enum Language : uint
        {
            English = 1, Japanese, German, French, Spanish, Italian, Korean, ChineseTraditional, Portugese, ChineseSimple, Polish, Russian
        }

        public enum Locale : uint
        {
            LANG_NONE = 0, AU, AT, BE, BR, CA, CL, CN, CO, CZ, DK, FI, FR, DE, GR, HK, HU, IN, IE, IT, JP, KR, MX, NL, NZ, NO, PL, PT, SG, SK, ZA, ES, SE, CH, TW, GB, US, RU
        }

        public static uint ConsoleLanguage = (uint)Language.English;

        public static uint ConsoleLocale = (uint)Locale.US;

        public static uint GetLanguage()
        {
            return ConsoleLanguage;
        }

        public static uint GetLocale()
        {
            return ConsoleLocale;
        }

        /// <summary>
        /// The culture of the name, or null for a name that names no culture.
        /// </summary>
        public static CultureInfo CreateCustomCultureInfoForResources(string cultureName)
        {
            try
            {
                return new CultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        public static ResourceManager CreateFileBasedResourceManager(string baseName, string resourceDir, Type usingResourceSet)
        {
            if (resourceDir.StartsWith(@"GAME:\", StringComparison.OrdinalIgnoreCase))
            {
                resourceDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, resourceDir.Substring(6).Replace('\\', Path.DirectorySeparatorChar));
            }
            return ResourceManager.CreateFileBasedResourceManager(baseName, resourceDir, usingResourceSet);
        }
    }
}
