namespace Microsoft.Xbox.Samples.Video.Controls.Vui
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Microsoft.Xbox.Controls;
    using Microsoft.Xbox.Samples.Video.Common.Resources;
    using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;
    using Microsoft.Xbox.Samples.Video.Services.VuiApp;

    /// <summary>
    /// Helpers that build speech commands and register them in the current VuiBar's primary and
    /// secondary lists.
    /// </summary>
    public class VuiUtils
    {
        /// <summary>
        /// The grammar AddPhraseToGrammar loaded for each semantic value.
        /// </summary>
        private static readonly Dictionary<string, VuiGrammar> loadedGrammars = new Dictionary<string, VuiGrammar>();

        /// <summary>
        /// Creates a VUI Command with a localized key
        /// </summary>
        /// <param name="tag">Localization tag</param>
        /// <param name="cmd">Command to execute</param>
        /// <returns>Vui Command that gets created</returns>
        public static VuiCommand CreateLocalizedVuiCommand(string tag, ICommand cmd)
        {
            string text = Localization.GetByLocalizationKey(tag);
            // The localized text serves as both display text and, lowercased, the semantic value.
            return CreateVuiCommand(text, cmd);
        }

        /// <summary>
        /// Creates a VuiCommand with a Command attached
        /// </summary>
        /// <param name="displayText">Display Text</param>
        /// <param name="cmd">Command to execute</param>
        /// <returns>Vui Command that gets created</returns>
        public static VuiCommand CreateVuiCommand(string displayText, ICommand cmd)
        {
            // Lowercase display text becomes the semantic value; a null displayText throws here.
            return CreateVuiCommand(displayText.ToLower(), displayText, cmd, null);
        }

        /// <summary>
        /// Creates a VuiCommand with a handler attached
        /// </summary>
        /// <param name="displayText">Display Text</param>
        /// <param name="handler">Event Handler to invoke</param>
        /// <returns>Vui Command that gets created</returns>
        public static VuiCommand CreateVuiCommand(string displayText, EventHandler<VuiCommandExecutedEventArgs> handler)
        {
            return CreateVuiCommand(displayText.ToLower(), displayText, null, handler);
        }

        /// <summary>
        /// Creates a VuiCommand with both Command and Handler attached
        /// </summary>
        /// <param name="semanticValue">Semantic Value</param>
        /// <param name="displayText">Display Text</param>
        /// <param name="cmd">Command to execute</param>
        /// <param name="handler">Event Handler to invoke</param>
        /// <returns>Vui Command that gets created</returns>
        public static VuiCommand CreateVuiCommand(string semanticValue, string displayText, ICommand cmd, EventHandler<VuiCommandExecutedEventArgs> handler)
        {
            // The phrase goes into the grammar before the command exists so it can be recognized
            // once registered.
            AddPhraseToGrammar(semanticValue, displayText);

            var command = new VuiCommand
            {
                DisplayText = displayText,
                SemanticValue = semanticValue,
                Persistence = VuiPersistence.Persistent,
                TargetCommand = cmd
            };

            if (handler != null)
            {
                command.Executed += handler;
            }

            return command;
        }

        /// <summary>
        /// Adds a phrase to a specific Vui Grammar
        /// </summary>
        /// <param name="semanticValue">Semantic Value</param>
        /// <param name="displayText">Display Text</param>
        public static void AddPhraseToGrammar(string semanticValue, string displayText)
        {
            // A new grammar holding one phrase is built each call, so every command loads its own
            // grammar; it is kept by semantic value for RemovePhraseFromGrammar.
            VuiGrammar grammar = new VuiGrammar();
            grammar.AddPhrase(displayText, semanticValue);
            loadedGrammars[semanticValue] = grammar;

            if (!grammar.IsLoaded)
            {
                // Recognition is stopped around the grammar change and restarted only where speech
                // is supported, so it stays off elsewhere.
                VuiBar.Current.StopRecognition();
                VuiBar.Current.LoadGrammar(grammar);
                if (GlobalVuiAppService.VuiIsSupported)
                {
                    VuiBar.Current.StartRecognition();
                }
            }
        }

        /// <summary>
        /// Removes a phrase from a specific Vui Grammar
        /// </summary>
        /// <param name="semanticValue">Semantic Value</param>
        /// <param name="displayText">Display Text</param>
        public static void RemovePhraseFromGrammar(string semanticValue, string displayText)
        {
            // The grammar AddPhraseToGrammar loaded for this semantic value is unloaded.
            VuiGrammar grammar;
            if (loadedGrammars.TryGetValue(semanticValue, out grammar) && grammar.IsLoaded)
            {
                loadedGrammars.Remove(semanticValue);
                VuiBar.Current.StopRecognition();
                VuiBar.Current.UnloadGrammar(grammar);
                if (GlobalVuiAppService.VuiIsSupported)
                {
                    VuiBar.Current.StartRecognition();
                }
            }
        }

        /// <summary>
        /// Registers Primary Vui Command
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static void RegisterPrimaryVuiCommand(VuiCommand command)
        {
            // With no current VuiBar this does nothing; the Contains check keeps one command from
            // being listed twice.
            if (VuiBar.Current != null
                && !VuiBar.Current.PrimaryCommands.Contains(command))
            {
                VuiBar.Current.PrimaryCommands.Add(command);
            }
        }

        /// <summary>
        /// Unregisters Primary Vui Command
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static void UnregisterPrimaryVuiCommand(VuiCommand command)
        {
            // Missing bar or unregistered command is a no-op, so calling this repeatedly is
            // harmless.
            if (VuiBar.Current != null
                && VuiBar.Current.PrimaryCommands.Contains(command))
            {
                VuiBar.Current.PrimaryCommands.Remove(command);
            }
        }

        /// <summary>
        /// Checks if Primary Vui Command is registered
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static bool IsPrimaryVuiCommandRegistered(VuiCommand command)
        {
            // Reports false whenever no VuiBar exists, even for commands added earlier.
            return VuiBar.Current != null
                && VuiBar.Current.PrimaryCommands.Contains(command);
        }

        /// <summary>
        /// Registers Secondary Vui Command
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static void RegisterSecondaryVuiCommand(VuiCommand command)
        {
            if (VuiBar.Current != null
                && !VuiBar.Current.SecondaryCommands.Contains(command))
            {
                VuiBar.Current.SecondaryCommands.Add(command);
            }
        }

        /// <summary>
        /// Unregisters Secondary Vui Command
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static void UnregisterSecondaryVuiCommand(VuiCommand command)
        {
            if (VuiBar.Current != null
                && VuiBar.Current.SecondaryCommands.Contains(command))
            {
                VuiBar.Current.SecondaryCommands.Remove(command);
            }
        }

        /// <summary>
        /// Checks if Secondary Vui Command is registered
        /// </summary>
        /// <param name="command">Vui Command</param>
        public static bool IsSecondaryVuiCommandRegistered(VuiCommand command)
        {
            return VuiBar.Current != null
                && VuiBar.Current.SecondaryCommands.Contains(command);
        }
    }
}
