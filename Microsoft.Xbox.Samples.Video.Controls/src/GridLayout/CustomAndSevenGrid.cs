/*
 * Shows up to seven list items plus an optional leading custom item, and turns on a More button
 * that opens an overflow page when the list holds more than seven. Applying the template, or
 * changing the source, either template or the custom item, runs AttemptToBuildGridUi. That sets
 * the per-button visual states, then copies the first seven items into Item1 to Item7 for the
 * template to bind to. Gamepad focus survives navigation: a NavigatingMessage records which child
 * held focus, and when focus later lands on the grid itself it is handed back to that child. When
 * the list overflows, btn7 passes any focus it gets on to btnMore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;
using Microsoft.Xbox.Samples.Video.Controls.GamePad;
using Microsoft.Xbox.Samples.Video.Services.Messages;

using GalaSoft.MvvmLight.Messaging;


namespace Microsoft.Xbox.Samples.Video.Controls.GridLayout
{
    // Button0 belongs to the custom item and Button1 to Button7 to list items 0 to 6;
    // UpdateVisualState drives Button1 to Button7 and More, while the CustomItemSource change
    // handler drives Button0.
    [TemplateVisualState(GroupName = "Button0States", Name = "Button0Visible")]
    [TemplateVisualState(GroupName = "Button0States", Name = "Button0NotVisible")]
    [TemplateVisualState(GroupName = "Button1States", Name = "Button1Visible")]
    [TemplateVisualState(GroupName = "Button1States", Name = "Button1NotVisible")]
    [TemplateVisualState(GroupName = "Button2States", Name = "Button2Visible")]
    [TemplateVisualState(GroupName = "Button2States", Name = "Button2NotVisible")]
    [TemplateVisualState(GroupName = "Button3States", Name = "Button3Visible")]
    [TemplateVisualState(GroupName = "Button3States", Name = "Button3NotVisible")]
    [TemplateVisualState(GroupName = "Button4States", Name = "Button4Visible")]
    [TemplateVisualState(GroupName = "Button4States", Name = "Button4NotVisible")]
    [TemplateVisualState(GroupName = "Button5States", Name = "Button5Visible")]
    [TemplateVisualState(GroupName = "Button5States", Name = "Button5NotVisible")]
    [TemplateVisualState(GroupName = "Button6States", Name = "Button6Visible")]
    [TemplateVisualState(GroupName = "Button6States", Name = "Button6NotVisible")]
    [TemplateVisualState(GroupName = "Button7States", Name = "Button7Visible")]
    [TemplateVisualState(GroupName = "Button7States", Name = "Button7NotVisible")]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonVisible")]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonNotVisible")]
    [TemplatePart(Name = "btn0", Type = typeof(Control))]
    [TemplatePart(Name = "btn7", Type = typeof(Control))]
    [TemplatePart(Name = "btnMore", Type = typeof(Control))]
    public class CustomAndSevenGrid : Control
    {
        #region Member
        // Template parts fetched in OnApplyTemplate; each stays null if the template lacks that
        // part or it has another type, and the code that uses them either checks for null or only
        // compares against them.
        Control button0;
        Control button7;
        ButtonBase moreButton;

        public CustomAndSevenGrid()
        {
            DefaultStyleKey = typeof(CustomAndSevenGrid);

            // Registering on Loaded rather than in the constructor means each load subscribes
            // again after OnNavigatingMessage's one-shot unregistration.
            Loaded += CustomAndSevenGrid_Loaded;
            // GotFocus is routed, so this also fires when a button inside the grid gets focus; the
            // handler filters those cases out.
            GotFocus += CustomAndSeven_GotFocus;
        }

        private void CustomAndSevenGrid_Loaded(object sender, RoutedEventArgs e)
        {

            // The true argument also delivers messages whose types derive from NavigatingMessage.
            Messenger.Default.Register<NavigatingMessage>(this, true, OnNavigatingMessage);
        }

        private void OnNavigatingMessage(NavigatingMessage navigatingMessage)
        {
            // Unregistering first makes the subscription one-shot per load, so the focus index is
            // saved once per navigation.
            Messenger.Default.Unregister<NavigatingMessage>(this, OnNavigatingMessage);

            // The stored index lets SetFocusOnChildControl put focus back on the same child when
            // the grid is focused again later.
            SaveFocusIndex();
        }

        private void CustomAndSeven_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is pushed down only when the grid itself holds it or it sits outside the grid,
            // so focus already on an inner button is left alone.
            if (FocusManager.GetFocusedElement() == this || !FocusHelper.ContainsFocus(this))
            {
                SetFocusOnChildControl();
            }
        }

        private void SaveFocusIndex()
        {
            // Children are listed in visual-tree order, the same order SetFocusOnChildControl
            // indexes into, so a stored index points back to the same slot. If no child holds
            // focus, the index stored earlier is left unchanged.
            var controls = VisualTreeQueryHelper.FindChildrenOfType<ContentControl>(this).ToList();
            for (int i = 0; i < controls.Count; i++)
            {
                if (FocusHelper.ContainsFocus(controls[i]))
                {
                    GamePadFocusManager.SetFocusIndex(this, i);
                    return;
                }
            }
        }

        private void SetFocusOnChildControl()
        {
            // A negative stored index is clamped to 0, so the first ContentControl is the fallback
            // target.
            int index = Math.Max(0, GamePadFocusManager.GetFocusIndex(this));
            var controls = VisualTreeQueryHelper.FindChildrenOfType<ContentControl>(this).ToList();

            // The move waits until the end of the UI queue so the current focus change finishes
            // first. The check inside runs at that later time: if focus has left the grid
            // meanwhile, or the index is past the child list captured above, nothing is focused.
            DispatcherHelper.BeginInvokeAtEndOfUiQueue(() =>
            {
                if (FocusHelper.ContainsFocus(this) && 0 <= index && index < controls.Count)
                {
                    GamePadFocusManager.FocusOn(controls[index]);
                }
            });
        }

        #endregion

        #region Protected Method
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the grid itself already has focus when the template arrives, focus goes straight
            // to the custom-item button.
            button0 = GetTemplateChild("btn0") as Control;
            if (button0 != null && FocusManager.GetFocusedElement() == this)
            {
                button0.Focus();
            }

            // Focus arriving on the seventh item's button is redirected to More whenever there are
            // more than seven items.
            button7 = GetTemplateChild("btn7") as Control;
            if (button7 != null)
            {
                button7.GotFocus += Button7GotFocus;
            }

            // Only a ButtonBase part gives Click; if btnMore is missing or of another type,
            // neither the click navigation nor the btn7 focus redirect happens.
            moreButton = GetTemplateChild("btnMore") as ButtonBase;
            if (moreButton != null)
            {
                moreButton.Click += MoreButtonClick;
            }

            // Template children exist only now, so the visual states and enabled flags for the
            // current properties are applied again.
            AttemptToBuildGridUi();
        }

        private void MoreButtonClick(object sender, RoutedEventArgs e)
        {
            // With seven or fewer items a click does nothing, matching the hidden and disabled
            // More button.
            if (ShouldMoreButtonBeVisible && moreButton != null)
            {
                // The overflow page gets the whole ItemsSource, not just the items after the
                // seventh, together with the current title.
                Messenger.Default.Send(new NavigateToMessage(Pages.MoreOverflowPage, new MorePageData()
                {
                    MoreOverflowTitle = OverflowPageTitle,
                    List = ItemsSource
                }));
            }
        }

        private void Button7GotFocus(object sender, RoutedEventArgs e)
        {
            // Example: with 9 items, moving onto btn7 lands on More instead.
            if (ShouldMoreButtonBeVisible && moreButton != null)
            {
                moreButton.Focus();
            }
        }

        #endregion

        #region Public Properties
        // Typed as IList so the code can read Count and index items; any change reruns
        // AttemptToBuildGridUi.
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(CustomAndSevenGrid), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public IList ItemsSource
        {
            get { return GetValue(ItemsSourceProperty) as IList; }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as CustomAndSevenGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }

        // Nothing in this class reads the template itself; changing it only reruns
        // AttemptToBuildGridUi.
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(CustomAndSevenGrid), new PropertyMetadata(null, OnItemTemplatePropertyChanged));

        public DataTemplate ItemTemplate
        {
            get { return GetValue(ItemTemplateProperty) as DataTemplate; }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as CustomAndSevenGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }


        // Fills the leading Button0 slot; besides a rebuild, its only effect here is choosing
        // Button0's visual state.
        public static readonly DependencyProperty CustomItemSourceProperty = DependencyProperty.Register("CustomItemSource", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null, OnCustomItemSourcePropertyChanged));

        public object CustomItemSource
        {
            get { return GetValue(CustomItemSourceProperty); }
            set { SetValue(CustomItemSourceProperty, value); }
        }

        static void OnCustomItemSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as CustomAndSevenGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
                // Button0 shows whenever a custom item is set, whatever ItemsSource holds.
                VisualStateManager.GoToState(
                    grid,
                    grid.CustomItemSource == null ? "Button0NotVisible" : "Button0Visible",
                    false);
            }
        }

        public static readonly DependencyProperty CustomItemTemplateProperty = DependencyProperty.Register("CustomItemTemplate", typeof(DataTemplate), typeof(CustomAndSevenGrid), new PropertyMetadata(null, OnCustomItemTemplatePropertyChanged));

        public DataTemplate CustomItemTemplate
        {
            get { return GetValue(CustomItemTemplateProperty) as DataTemplate; }
            set { SetValue(CustomItemTemplateProperty, value); }
        }

        private static void OnCustomItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as CustomAndSevenGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }
        #endregion


        #region Private Methods

        // States run one ahead of list positions: item i drives Button{i+1}. With 3 items Button1
        // to Button3 go Visible and Button4 to Button7 NotVisible; with a null source
        // maxVisibleButton stays -1 and all seven go NotVisible. Items past the seventh never get
        // a state of their own.
        void UpdateVisualState()
        {
            int maxVisibleButton = -1;
            if (ItemsSource != null)
            {
                for (int i = 0; i < ItemsSource.Count && i < 7; i++)
                {
                    maxVisibleButton = i;

                    VisualStateManager.GoToState(
                        this,
                        String.Format(CultureInfo.InvariantCulture, "Button{0}Visible", i + 1),
                        false);
                }
            }

            // Starting just after the last visible index hides only the slots the list cannot
            // fill.
            for (int i = maxVisibleButton + 1; i < 7; i++)
            {
                VisualStateManager.GoToState(
                    this,
                    String.Format(CultureInfo.InvariantCulture, "Button{0}NotVisible", i + 1),
                    false);
            }


            // MoreButton
            if (ShouldMoreButtonBeVisible)
            {
                VisualStateManager.GoToState(
                    this,
                    "MoreButtonVisible",
                    false);
            }
            else
            {
                VisualStateManager.GoToState(
                    this,
                    "MoreButtonNotVisible",
                    false);
            }
        }

        // Visual states are updated even for a null source, which hides every list button, while
        // UpdateItemsSourceBindings returns early in that case.
        void AttemptToBuildGridUi()
        {
            UpdateVisualState();
            UpdateItemsSourceBindings();
        }

        void UpdateItemsSourceBindings()
        {
            // With no source, enabled flags and Item slots keep the values they had before.
            if (ItemsSource == null)
            {
                return;
            }

            // The loop treats tree position 0 as the custom button, so position i maps to list
            // item i-1.
            var controls = VisualTreeQueryHelper.FindChildrenOfType<ContentControl>(this).ToList();

            for (int i = 0; i < controls.Count; i++)
            {
                var control = controls[i];
                // The custom button's enabled state is not touched here.
                if (control == button0)
                {
                    continue;
                }

                if (control == moreButton)
                {
                    // More is enabled under the same over-seven rule that makes it visible.
                    moreButton.IsEnabled = ItemsSource.Count > 7;
                }
                else
                {
                    // Example with 3 items: positions 1, 2 and 3 pass i-1 < 3 and are enabled, and
                    // position 4 onward is disabled. Position 0 passes too, but it is skipped
                    // above whenever it is button0.
                    control.IsEnabled = (i - 1 < ItemsSource.Count);
                }
            }

            // Each slot is reassigned only when Equals says the item differs, so unchanged items
            // raise no property change. Slots at or past the count keep their earlier values;
            // their buttons are hidden and disabled above instead.
            if (ItemsSource.Count > 0 && !ItemsSource[0].Equals(Item1))
            {
                Item1 = ItemsSource[0];
            }
            if (ItemsSource.Count > 1 && !ItemsSource[1].Equals(Item2))
            {
                Item2 = ItemsSource[1];
            }
            if (ItemsSource.Count > 2 && !ItemsSource[2].Equals(Item3))
            {
                Item3 = ItemsSource[2];
            }
            if (ItemsSource.Count > 3 && !ItemsSource[3].Equals(Item4))
            {
                Item4 = ItemsSource[3];
            }
            if (ItemsSource.Count > 4 && !ItemsSource[4].Equals(Item5))
            {
                Item5 = ItemsSource[4];
            }
            if (ItemsSource.Count > 5 && !ItemsSource[5].Equals(Item6))
            {
                Item6 = ItemsSource[5];
            }
            if (ItemsSource.Count > 6 && !ItemsSource[6].Equals(Item7))
            {
                Item7 = ItemsSource[6];
            }

            // The text shows the full count, items past the seventh included.
            ItemsCountText = ItemsSource.Count.ToString(CultureInfo.InvariantCulture);
        }

        public static readonly DependencyProperty ItemsCountTextProperty = DependencyProperty.Register("ItemsCountText", typeof(string), typeof(CustomAndSevenGrid), new PropertyMetadata(null));

        public string ItemsCountText
        {
            get { return GetValue(ItemsCountTextProperty) as string; }
            set { SetValue(ItemsCountTextProperty, value); }
        }

        public static readonly DependencyProperty Item0Property = DependencyProperty.Register("Item0", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item0
        {
            get { return GetValue(Item0Property); }
            set { SetValue(Item0Property, value); }
        }

        // Item1 to Item7 hold list items 0 to 6 for the template, and only
        // UpdateItemsSourceBindings writes them.
        public static readonly DependencyProperty Item1Property = DependencyProperty.Register("Item1", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item1
        {
            get { return GetValue(Item1Property); }
            set { SetValue(Item1Property, value); }
        }

        public static readonly DependencyProperty Item2Property = DependencyProperty.Register("Item2", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item2
        {
            get { return GetValue(Item2Property); }
            set { SetValue(Item2Property, value); }
        }

        public static readonly DependencyProperty Item3Property = DependencyProperty.Register("Item3", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item3
        {
            get { return GetValue(Item3Property); }
            set { SetValue(Item3Property, value); }
        }

        public static readonly DependencyProperty Item4Property = DependencyProperty.Register("Item4", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item4
        {
            get { return GetValue(Item4Property); }
            set { SetValue(Item4Property, value); }
        }

        public static readonly DependencyProperty Item5Property = DependencyProperty.Register("Item5", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item5
        {
            get { return GetValue(Item5Property); }
            set { SetValue(Item5Property, value); }
        }

        public static readonly DependencyProperty Item6Property = DependencyProperty.Register("Item6", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item6
        {
            get { return GetValue(Item6Property); }
            set { SetValue(Item6Property, value); }
        }

        public static readonly DependencyProperty Item7Property = DependencyProperty.Register("Item7", typeof(object), typeof(CustomAndSevenGrid), new PropertyMetadata(null));
        public object Item7
        {
            get { return GetValue(Item7Property); }
            set { SetValue(Item7Property, value); }
        }

        // More than seven items overflow the seven slots, and a null source counts as no overflow.
        // This one rule drives the More visual state, the click navigation and the btn7 focus
        // redirect.
        private bool ShouldMoreButtonBeVisible
        {
            get
            {
                if (ItemsSource == null)
                {
                    return false;
                }
                else
                {
                    return ItemsSource.Count > 7;
                }
            }
        }

        // Passed as the overflow page title; the default stands until this is set directly or
        // through OverflowPageTitleKey.
        public static readonly DependencyProperty OverflowPageTitleProperty = DependencyProperty.Register("OverflowPageTitle", typeof(string), typeof(CustomAndSevenGrid), new PropertyMetadata("Set overflow title"));
        public string OverflowPageTitle
        {
            get { return GetValue(OverflowPageTitleProperty) as string; }
            set { SetValue(OverflowPageTitleProperty, value); }
        }

        // Setting a key replaces OverflowPageTitle with the localized string for it; a later
        // direct set of OverflowPageTitle overrides that again.
        public static readonly DependencyProperty OverflowPageTitleKeyProperty = DependencyProperty.Register("OverflowPageTitleKey", typeof(string), typeof(CustomAndSevenGrid), new PropertyMetadata(null, OverflowPageTitleKeyPropertyChanged));
        public string OverflowPageTitleKey
        {
            get { return (string)GetValue(OverflowPageTitleKeyProperty); }
            set { SetValue(OverflowPageTitleKeyProperty, value); }
        }

        static void OverflowPageTitleKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as CustomAndSevenGrid;
            if (grid != null)
            {
                // Only a change of key runs the lookup, so setting the same key a second time does
                // not restore a title that was overwritten.
                grid.OverflowPageTitle = Localization.GetByLocalizationKey(e.NewValue as string);
            }
        }
    }
    #endregion
}
