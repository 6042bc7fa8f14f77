/*
 * Tracks the voice commands and grammars that a view adds to the shared VuiBar so they can be
 * taken off again later. AddAllCustomVuiCommands builds one VuiCommand per phrase and one grammar
 * per call, and records both in two lists. AddCustomVuiBarCommandAt and
 * RemoveCustomVuiBarCommandAt put a recorded command on, or take it off, the bar's primary or
 * secondary list by its list index. RemoveAllCustomVuiCommands detaches every recorded command,
 * unloads each grammar and empties both lists. Both bulk methods pause recognition while grammars
 * change and resume it only if it was running on entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Samples.Video.Common;

namespace Microsoft.Xbox.Samples.Video.Services.VuiApp
{
    /// <summary>
    /// Class for VUI View interface for the app
    /// </summary>
    public class VuiViewService : IVuiViewService, IAppService
    {   
        /// <summary>
        /// Holds commands in the order AddAllCustomVuiCommands recorded them; the index arguments
        /// of AddCustomVuiBarCommandAt and RemoveCustomVuiBarCommandAt refer to positions in this
        /// list.
        /// </summary>
        private readonly List<VuiCommand> customViewVuiCommands = new List<VuiCommand>();
        /// <summary>
        /// Holds one grammar per AddAllCustomVuiCommands call that had input, so
        /// RemoveAllCustomVuiCommands can unload each one.
        /// </summary>
        private readonly List<VuiGrammar> customViewVuiGrammers = new List<VuiGrammar>();

        public void AddAllCustomVuiCommands(List<KeyValuePair<string, ICommand>> viewCommands)
        {
            // Null or empty input returns without stopping recognition or loading a grammar.
            if (viewCommands != null && viewCommands.Count > 0)
            {
                bool restartVuiService = false;

                // Recognition is stopped before the grammar is loaded, and the flag makes sure it
                // is restarted only if it was running on entry.
                if (VuiBar.Current.IsRecognitionStarted)
                {
                    VuiBar.Current.StopRecognition();
                    restartVuiService = true; 
                }

                VuiGrammar newGrammar = new VuiGrammar();

                foreach (KeyValuePair<string, ICommand> phrase in viewCommands)
                {
                    string phraseKey = phrase.Key;

                    // The phrase text is used as both the semantic value and the display text, and
                    // the command lasts until its view is unloaded.
                    VuiCommand newCommand = new VuiCommand
                    {
                        SemanticValue = phraseKey,
                        DisplayText = phraseKey,
                        Persistence = VuiPersistence.UntilViewIsUnloaded,
                        TargetCommand = phrase.Value
                    };

                    // A phrase goes into the grammar and the recorded list only when no equal
                    // command is found among the recorded, primary or secondary commands. For
                    // example, three phrases with one already present yield a grammar with two
                    // phrases and two new list entries.
                    if (!this.customViewVuiCommands.Contains(newCommand) &&
                       !VuiBar.Current.PrimaryCommands.Contains(newCommand) &&
                       !VuiBar.Current.SecondaryCommands.Contains(newCommand) )
                    {
                        newGrammar.AddPhrase(phraseKey, phraseKey);
                        this.customViewVuiCommands.Add(newCommand);
                    }
                }

                customViewVuiGrammers.Add(newGrammar);
                VuiBar.Current.LoadGrammar(newGrammar);

                if (restartVuiService)
                {
                    VuiBar.Current.StartRecognition();
                }
            }
        }

        /// <summary>
        /// Removes all the custom Vui commands.  Restarts the recognition if it was previously on.
        /// </summary>
        public void RemoveAllCustomVuiCommands()
        {
            if (this.customViewVuiCommands != null && this.customViewVuiCommands.Count > 0)
            {
                bool restartVuiService = false;

                if (VuiBar.Current.IsRecognitionStarted)
                {
                    VuiBar.Current.StopRecognition();
                    restartVuiService = true; 
                }

                // Takes each recorded command off whichever bar list holds it before the grammars
                // are unloaded.
                for (int index = 0; index < this.customViewVuiCommands.Count; index++)
                {
                    this.RemoveCustomVuiBarCommandAt(index);
                }

                foreach (VuiGrammar gram in this.customViewVuiGrammers)
                {
                    VuiBar.Current.UnloadGrammar(gram);
                }

                if (restartVuiService)
                {
                    VuiBar.Current.StartRecognition();
                }

                // Both lists are cleared only after unloading, so the next add starts its indices
                // at zero again.
                this.customViewVuiCommands.Clear();
                this.customViewVuiGrammers.Clear();
            }
        }

        /// <summary>
        /// Removes the Custom Vui Command at index
        /// </summary>
        /// <param name="index">Index</param>
        public void RemoveCustomVuiBarCommandAt(int index)
        {
            if (index < 0 || index >= this.customViewVuiCommands.Count)
            {
                return;
            }

            var command = this.customViewVuiCommands[index];
            // A command found in the primary list is removed there, and the secondary list is not
            // checked.
            if (VuiBar.Current.PrimaryCommands.Contains(command))
            {
                VuiBar.Current.PrimaryCommands.Remove(command);
                return;
            }

            if (VuiBar.Current.SecondaryCommands.Contains(command))
            {
                VuiBar.Current.SecondaryCommands.Remove(command);
            }
        }

        /// <summary>
        /// Adds the Custom Vui Command to either Primary or Secondary commands
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="isPrimary">Flag to add to Primary or Secondary Commands List</param>
        public void AddCustomVuiBarCommandAt(int index, bool isPrimary)
        {
            if (index < 0 || index >= this.customViewVuiCommands.Count)
            {
                return;
            }

            var command = this.customViewVuiCommands[index];

            // The command is added to only one list, and a command already in that list leaves it
            // unchanged.
            if (isPrimary)
            {
                if (!VuiBar.Current.PrimaryCommands.Contains(command))
                {
                    VuiBar.Current.PrimaryCommands.Add(command);
                }

                return;
            }

            if (!VuiBar.Current.SecondaryCommands.Contains(command))
            {
                VuiBar.Current.SecondaryCommands.Add(command);
            }
        }
        public void StartService()
        {
        }

        public void StopService()
        {
        }
    }
}
