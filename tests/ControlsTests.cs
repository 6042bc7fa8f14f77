/*
 * Exercises control logic that runs without WPF: turning display text into words a speech
 * recognizer can match, building the quick-jump control's half-hour time list and its midnight
 * markers, and creating, registering and triggering voice commands. The voice test works on
 * VuiBar.Current as one shared instance across all of its calls.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Samples.Video.Controls.QuickJump;
using Microsoft.Xbox.Samples.Video.Controls.Vui;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The controls' rules that run without WPF.
    /// </summary>
    public class ControlsTests : ConsoleTestBase
    {
        [Fact]
        public void DisplayTextBecomesSpeakableText()
        {
            // Digits are spelled out one at a time, so 10 becomes onezero, & becomes and, and the
            // ! is dropped, which leaves the trailing space; null yields an empty string.
            Assert.Equal("Top onezero and more ", VuiTextHelper.DisplayTextToSemanticText("Top 10 & more!"));
            Assert.Equal("My zhahn ruhs cue", VuiTextHelper.DisplayTextToSemanticText("My genres queue"));
            Assert.Equal(string.Empty, VuiTextHelper.DisplayTextToSemanticText(null));
        }

        [Fact]
        public void QuickJumpListsHalfHoursToTheEndOfTheDayWithMidnightSegments()
        {
            // The start of 10:15 is rounded down to 10:00, and the list runs in half-hour steps to
            // 23:30, which gives 14 hours times two, or 28 items.
            var items = QuickJumpHelper.GetDateTimeItemsList(new DateTime(2012, 5, 1, 10, 15, 0), TimeSpan.FromHours(1));
            Assert.Equal(28, items.Count);
            Assert.Equal(new DateTime(2012, 5, 1, 10, 0, 0), items.First());
            Assert.Equal(new DateTime(2012, 5, 1, 23, 30, 0), items.Last());

            items = QuickJumpHelper.GetDateTimeItemsList(new DateTime(2012, 5, 1, 22, 0, 0), TimeSpan.FromHours(3));
            // Counting in half-hour steps from 22:00, index 4 is the 00:00 item, so the single
            // marker sits on the first item of the next day.
            Assert.Equal(new[] { 4 }, QuickJumpHelper.GetSegmentMarkerItemsIndiciesForDateTimeItemsList(items));
        }

        [Fact]
        public void VoiceCommandsAreMadeFromLocalizedTextAndRegisteredOnTheBar()
        {
            int searched = 0;
            // The display text comes from the localized entry for the key, and the RelayCommand
            // counts its executions so the test can check recognition.
            VuiCommand command = VuiUtils.CreateLocalizedVuiCommand("GoToSearchCommand", new RelayCommand(() => searched++));
            Assert.Equal("search", command.DisplayText);
            Assert.Equal(VuiPersistence.Persistent, command.Persistence);

            VuiUtils.RegisterSecondaryVuiCommand(command);
            // Registering the same command twice leaves one secondary entry and never puts it on
            // the primary list.
            VuiUtils.RegisterSecondaryVuiCommand(command);
            Assert.True(VuiUtils.IsSecondaryVuiCommandRegistered(command));
            Assert.False(VuiUtils.IsPrimaryVuiCommandRegistered(command));
            Assert.Single(VuiBar.Current.SecondaryCommands);

            VuiUtils.AddPhraseToGrammar(command.SemanticValue, command.DisplayText);
            VuiBar.Current.StartRecognition();
            // With the phrase in the grammar and recognition started, the spoken text matches and
            // runs the wrapped command exactly once.
            Assert.True(VuiBar.Current.Recognize("search"));
            Assert.Equal(1, searched);

            VuiUtils.UnregisterSecondaryVuiCommand(command);
            Assert.False(VuiUtils.IsSecondaryVuiCommandRegistered(command));
        }
    }
}
