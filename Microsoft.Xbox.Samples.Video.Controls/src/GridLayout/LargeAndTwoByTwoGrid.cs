/*
 * Shows the first five items of a bound list in five template slots and, when the list holds more
 * than five, a "more" button whose click sends the whole list to an overflow page. Setting
 * ItemsSource or ItemTemplate, or applying the template, runs AttemptToBuildGridUi. That method
 * first switches each slot's visual state and then copies list entries into the Item0–Item4
 * properties the template binds to. Focus is remembered across navigation: when a
 * NavigatingMessage arrives, the grid stores the index of its focused content control. When the
 * grid later gets focus, it moves focus back to that child after the UI queue drains.
 */
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;
using Microsoft.Xbox.Samples.Video.Controls.GamePad;
using Microsoft.Xbox.Samples.Video.Services;
using Microsoft.Xbox.Samples.Video.Services.Messages;

using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Controls.GridLayout
{
    /// <summary>
    /// Parts btn0, btn4 and btnMore are looked up by name. UpdateVisualState builds state names as
    /// "Button" + index + "Visible"/"NotVisible", so those strings must match these attributes and
    /// the XAML.
    /// </summary>
    [TemplatePart(Name = "btn0", Type = typeof(Control))]
    [TemplatePart(Name = "btn4", Type = typeof(Control))]
    [TemplatePart(Name = "btnMore", Type = typeof(Control))]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonVisible")]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonNotVisible")]
    [TemplateVisualState(GroupName = "Button3States", Name = "Button3Visible")]
    [TemplateVisualState(GroupName = "Button3States", Name = "Button3NotVisible")]
    [TemplateVisualState(GroupName = "Button2States", Name = "Button2Visible")]
    [TemplateVisualState(GroupName = "Button2States", Name = "Button2NotVisible")]
    [TemplateVisualState(GroupName = "Button1States", Name = "Button1Visible")]
    [TemplateVisualState(GroupName = "Button1States", Name = "Button1NotVisible")]
    [TemplateVisualState(GroupName = "Button0States", Name = "Button0Visible")]
    [TemplateVisualState(GroupName = "Button0States", Name = "Button0NotVisible")]
    [TemplateVisualState(GroupName = "Button4States", Name = "Button4Visible")]
    [TemplateVisualState(GroupName = "Button4States", Name = "Button4NotVisible")]
    public class LargeAndTwoByTwoGrid : Control
    {
        /// <summary>
        /// Receives focus in OnApplyTemplate when the grid itself holds focus at that moment.
        /// </summary>
        private Control button0;
        /// <summary>
        /// The fifth slot. Its GotFocus hands focus on to the more button while that button is
        /// shown.
        /// </summary>
        private Control button4;
        /// <summary>
        /// Read as ButtonBase so its Click can be handled. A btnMore part of another type leaves
        /// this null, and the click and focus redirection then do nothing.
        /// </summary>
        private ButtonBase moreButton;

        /// <summary>
        /// The style key selects this type's default template. Loaded and GotFocus hook up the
        /// focus save and restore.
        /// </summary>
        public LargeAndTwoByTwoGrid()
        {
            DefaultStyleKey = typeof (LargeAndTwoByTwoGrid);
            Loaded += LargeAndTwoByTwoGrid_Loaded;
            GotFocus += LargeAndTwoByTwoGrid_GotFocus;
        }

        /// <summary>
        /// The true argument also delivers messages of types derived from NavigatingMessage. The
        /// handler removes this registration, so at most one save happens per load.
        /// </summary>
        private void LargeAndTwoByTwoGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<NavigatingMessage>(this, true, OnNavigatingMessage);
        }

        /// <summary>
        /// Unregistering first stops further messages until Loaded runs again. The index is then
        /// stored so focus can return to the same child later.
        /// </summary>
        private void OnNavigatingMessage(NavigatingMessage navigatingMessage)
        {            
            Messenger.Default.Unregister<NavigatingMessage>(this, OnNavigatingMessage);
            this.SaveFocusIndex();
        }

        /// <summary>
        /// GotFocus bubbles up from children. The restore runs only when the grid itself is the
        /// focused element or focus is not inside it, so moves between tiles inside the grid are
        /// left alone.
        /// </summary>
        private void LargeAndTwoByTwoGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            if (FocusManager.GetFocusedElement() == this || !FocusHelper.ContainsFocus(this))
            {
                this.SetFocusOnChildControl();
            }
        }

        /// <summary>
        /// The stored index is the child's position in FindChildrenOfType order, the same order
        /// SetFocusOnChildControl reads back. The first child containing focus wins. If none does,
        /// the earlier stored index stays.
        /// </summary>
        private void SaveFocusIndex()
        {
            // Keep track of which child is focused
            var contentControls = VisualTreeQueryHelper.FindChildrenOfType<ContentControl>(this).ToList();
            for (int i = 0; i < contentControls.Count; i++)
            {
                if (FocusHelper.ContainsFocus(contentControls[i]))
                {
                    GamePadFocusManager.SetFocusIndex(this, i);
                    return;
                }
            }
        }

        /// <summary>
        /// Focuses the child at the saved position; for example, a saved 3 focuses the fourth
        /// content control found in the visual tree.
        /// </summary>
        private void SetFocusOnChildControl()
        {
            // A negative stored index is read as 0, the first child.
            int focusIndex = Math.Max(0, GamePadFocusManager.GetFocusIndex(this));
            // Gathered now and captured by the deferred action, which indexes into this list when
            // it runs.
            var contentControls = VisualTreeQueryHelper.FindChildrenOfType<ContentControl>(this).ToList();

            // NOTE: We want to do this at the end of the UI Queue so the UI has a chance to update
            // its states. Previously, for content in the overflow page, we would not be able to 
            // set back focus to the correct content in this grid. This was because the 
            // Visibility states for the Content Controls were not set to visible.
            DispatcherHelper.BeginInvokeAtEndOfUiQueue(
                () =>
                {
                    // Focus can move between queuing and running. This check leaves focus alone if
                    // it has left the grid by then.
                    if (FocusHelper.ContainsFocus(this))
                    {
                        GamePadFocusManager.FocusOn(contentControls[focusIndex]);
                    }
                });
        }

        /// <summary>
        /// Parts are fetched before the UI is built so that states and slot values apply to the
        /// current template. Property values set before any template existed take effect here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            button0 = GetTemplateChild("btn0") as Control;
            if (button0 != null && FocusManager.GetFocusedElement() == this)
            {
                // Passes focus from the grid to the first tile when the grid is focused as its
                // template is applied.
                button0.Focus();  
            }

            button4 = GetTemplateChild("btn4") as Control;
            if (button4 != null)
            {
                // Redirects focus while overflow exists; see Button4GotFocus.
                button4.GotFocus += this.Button4GotFocus;
            }

            moreButton = GetTemplateChild("btnMore") as ButtonBase;
            if (moreButton != null)
            {
                moreButton.Click += MoreButtonClick;
            }

            // Re-applies slot states and item values against the new template.
            AttemptToBuildGridUi();
        }

        /// <summary>
        /// Event handler for when the more button is clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void MoreButtonClick(object sender, RoutedEventArgs e)
        {
            // The list size is checked again at click time, so with five or fewer items a click
            // sends nothing. The message carries the full ItemsSource, including the five items
            // already shown, plus the current OverflowPageTitle.
            if (ShouldMoreButtonBeVisible && moreButton != null)
            {
                Messenger.Default.Send(
                    new NavigateToMessage(
                        Pages.MoreOverflowPage,
                        new MorePageData { MoreOverflowTitle = this.OverflowPageTitle, List = this.ItemsSource }));
            }
        }

        /// <summary>
        /// Event handler for when button 4 gets focus
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Button4GotFocus(object sender, RoutedEventArgs e)
        {
            // While the list has more than five items, focus landing on btn4 is passed to the more
            // button instead.
            if (FocusHelper.ContainsFocus(this) && ShouldMoreButtonBeVisible && moreButton != null)
            {
                moreButton.Focus();
            }
        }

        #region Takes a list of items, displays the first 5 and offers 'more' for the overflow
        /// <summary>
        /// Provides items to display in the control. If the number of items passed in
        /// exceed what the control can display, then the control will show
        /// a 'more' button
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        /// <summary>
        /// Controls the look of the item's in the Control
        /// </summary>
        public IList ItemsSource
        {
            get { return GetValue(ItemsSourceProperty) as IList; }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Any new list, including null, rebuilds states and slots. Changing the contents of the
        /// same list instance does not change the property value, so it does not reach this
        /// callback.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as LargeAndTwoByTwoGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null, OnItemTemplatePropertyChanged));

        public DataTemplate ItemTemplate
        {
            get { return GetValue(ItemTemplateProperty) as DataTemplate; }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// The template is not read here; a change only re-runs the state and slot update.
        /// </summary>
        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as LargeAndTwoByTwoGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }

        /// <summary>
        /// With 3 items, Button0–Button2 go Visible, Button3 and Button4 go NotVisible, and the
        /// more button is hidden. With 8 items, all five slots and MoreButtonVisible apply. A null
        /// list hides every slot and the more button. The false argument skips transitions.
        /// </summary>
        private void UpdateVisualState()
        {
            var visibleCount = 0;
            if (ItemsSource != null)
            {
                for (int i = 0; i < ItemsSource.Count && i < 5; i++)
                {
                    // After the loop, visibleCount is the lesser of Count and 5.
                    visibleCount = i + 1;
                    VisualStateManager.GoToState(this, "Button" + i + "Visible", false);
                }
            }

            // Slots from visibleCount onward are hidden, which also covers a list that shrank
            // since the last update.
            for (int i = visibleCount; i < 5; i++)
            {
                VisualStateManager.GoToState(this, "Button" + i + "NotVisible", false);
            }

            if (ShouldMoreButtonBeVisible)
            {
                VisualStateManager.GoToState(this, "MoreButtonVisible", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "MoreButtonNotVisible", false);
            }
        }

        /// <summary>
        /// States first, then slot values. Both steps run on list, template and template-part
        /// changes.
        /// </summary>
        private void AttemptToBuildGridUi()
        {
            UpdateVisualState();
            UpdateItemsSourceBindings();
        }

        private void UpdateItemsSourceBindings()
        {
            // A null list returns before anything is written, so Item0–Item4 and ItemsCountText
            // keep their last values while UpdateVisualState hides the slots.
            if (ItemsSource == null)
            {
                return;
            }

            // A slot is written only when its entry differs by Equals from the current value.
            // Slots past the end of a shorter list are not cleared; they keep the old item, but
            // their state is NotVisible.
            if (ItemsSource.Count > 0 && !ItemsSource[0].Equals(Item0))
            {
                Item0 = ItemsSource[0];
            }

            if (ItemsSource.Count > 1 && !ItemsSource[1].Equals(Item1))
            {
                Item1 = ItemsSource[1];
            }

            if (ItemsSource.Count > 2 && !ItemsSource[2].Equals(Item2))
            {
                Item2 = ItemsSource[2];
            }

            if (ItemsSource.Count > 3 && !ItemsSource[3].Equals(Item3))
            {
                Item3 = ItemsSource[3];
            }

            if (ItemsSource.Count > 4 && !ItemsSource[4].Equals(Item4))
            {
                Item4 = ItemsSource[4];
            }

            // The total count, not the number shown, formatted without culture; for example, 12
            // items give "12".
            ItemsCountText = ItemsSource.Count.ToString(CultureInfo.InvariantCulture);
        }

        public static readonly DependencyProperty ItemsCountTextProperty =
            DependencyProperty.Register("ItemsCountText", typeof(string), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));

        /// <summary>
        /// ItemsCountText is supplied so that the xaml has 
        /// knowledge of how many items are in the control.
        /// This is useful when specifying VisualStates for 
        /// things like arrows that appear in the middle
        /// of List items but should not if they are at
        /// the end or beginning.
        /// </summary>
        public string ItemsCountText
        {
            get { return GetValue(ItemsCountTextProperty) as string; }
            set { SetValue(ItemsCountTextProperty, value); }
        }

        public static readonly DependencyProperty Item0Property =
            DependencyProperty.Register("Item0", typeof(object), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty Item1Property =
            DependencyProperty.Register("Item1", typeof(object), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty Item2Property =
            DependencyProperty.Register("Item2", typeof(object), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty Item3Property =
            DependencyProperty.Register("Item3", typeof(object), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty Item4Property =
            DependencyProperty.Register("Item4", typeof(object), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata(null));

        public object Item0
        {
            get { return GetValue(Item0Property); }
            set { SetValue(Item0Property, value); }
        }

        public object Item1
        {
            get { return GetValue(Item1Property); }
            set { SetValue(Item1Property, value); }
        }

        public object Item2
        {
            get { return GetValue(Item2Property); }
            set { SetValue(Item2Property, value); }
        }

        public object Item3
        {
            get { return GetValue(Item3Property); }
            set { SetValue(Item3Property, value); }
        }

        public object Item4
        {
            get { return GetValue(Item4Property); }
            set { SetValue(Item4Property, value); }
        }

        /// <summary>
        /// More than five items shows the more button: 6 items give true, 5 give false, and a null
        /// list gives false.
        /// </summary>
        private bool ShouldMoreButtonBeVisible
        {
            get
            {
                if (ItemsSource == null)
                {
                    return false;
                }

                return ItemsSource.Count > 5;
            }
        }

        /// <summary>
        /// The placeholder text is used until OverflowPageTitle or OverflowPageTitleKey is set.
        /// </summary>
        public static readonly DependencyProperty OverflowPageTitleProperty =
            DependencyProperty.Register("OverflowPageTitle", typeof(string), typeof(LargeAndTwoByTwoGrid), new PropertyMetadata("Set overflow title"));

        public string OverflowPageTitle
        {
            get { return GetValue(OverflowPageTitleProperty) as string; }
            set { SetValue(OverflowPageTitleProperty, value); }
        }

        public static readonly DependencyProperty OverflowPageTitleKeyProperty =
            DependencyProperty.Register(
            "OverflowPageTitleKey", 
            typeof(string), 
            typeof(LargeAndTwoByTwoGrid), 
            new PropertyMetadata(null, OverflowPageTitleKeyPropertyChanged));

        public string OverflowPageTitleKey
        {
            get { return (string)GetValue(OverflowPageTitleKeyProperty); }
            set { SetValue(OverflowPageTitleKeyProperty, value); }
        }

        /// <summary>
        /// Each key change replaces OverflowPageTitle with the localized text for the new key, and
        /// a later direct set of OverflowPageTitle replaces it again. A non-string new value is
        /// passed on as null.
        /// </summary>
        private static void OverflowPageTitleKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as LargeAndTwoByTwoGrid;
            if (grid != null)
            {
                grid.OverflowPageTitle = Localization.GetByLocalizationKey(e.NewValue as string);
            }
        }
        #endregion
    }
}
