/*
 * Shows the first eight entries of a bound list in eight fixed template slots, plus a "more"
 * button that opens an overflow page when the list has more than eight entries. Applying the
 * template and changing ItemsSource or ItemTemplate all run AttemptToBuildGridUi. It first sets
 * each slot's visual state and then copies list entries into Item0 to Item7 and the count text.
 * Gamepad focus is kept as an index stored on the grid through GamePadFocusManager. The index is
 * saved when a child button gets focus or when a navigating message arrives, and it is restored
 * when the grid itself gets focus. Focus that reaches the eighth slot is sent on to the more
 * button while that button is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;
using Microsoft.Xbox.Samples.Video.Controls.GamePad;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Button = System.Windows.Controls.Button;

namespace Microsoft.Xbox.Samples.Video.Controls.GridLayout
{
    // OnApplyTemplate looks up template parts by these names, and VisualStateManager switches
    // states by these names. Each slot has its own state group, so the eight slots change
    // visibility independently of each other and of the more button.
    [TemplatePart(Name = "btn0", Type = typeof(System.Windows.Controls.Control))]
    [TemplatePart(Name = "btn7", Type = typeof(System.Windows.Controls.Control))]
    [TemplatePart(Name = "btnMore", Type = typeof(System.Windows.Controls.Control))]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonVisible")]
    [TemplateVisualState(GroupName = "MoreButtonStates", Name = "MoreButtonNotVisible")]

    [TemplateVisualState(Name = "Button0Visible", GroupName = "Button0States")]
    [TemplateVisualState(Name = "Button0NotVisible", GroupName = "Button0States")]
    [TemplateVisualState(Name = "Button1Visible", GroupName = "Button1States")]
    [TemplateVisualState(Name = "Button1NotVisible", GroupName = "Button1States")]
    [TemplateVisualState(Name = "Button2Visible", GroupName = "Button2States")]
    [TemplateVisualState(Name = "Button2NotVisible", GroupName = "Button2States")]
    [TemplateVisualState(Name = "Button3Visible", GroupName = "Button3States")]
    [TemplateVisualState(Name = "Button3NotVisible", GroupName = "Button3States")]
    [TemplateVisualState(Name = "Button4Visible", GroupName = "Button4States")]
    [TemplateVisualState(Name = "Button4NotVisible", GroupName = "Button4States")]
    [TemplateVisualState(Name = "Button5Visible", GroupName = "Button5States")]
    [TemplateVisualState(Name = "Button5NotVisible", GroupName = "Button5States")]
    [TemplateVisualState(Name = "Button6Visible", GroupName = "Button6States")]
    [TemplateVisualState(Name = "Button6NotVisible", GroupName = "Button6States")]
    [TemplateVisualState(Name = "Button7Visible", GroupName = "Button7States")]
    [TemplateVisualState(Name = "Button7NotVisible", GroupName = "Button7States")]
    public class FourByTwoGrid : System.Windows.Controls.Control
    {
        #region Fields
        // The bound list. Only its first eight entries fill slots, but the whole list, including
        // any entries past eight, goes to the overflow page.
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource",
            typeof(IList),
            typeof(FourByTwoGrid),
            new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        // Setting this only triggers a rebuild of states and slot values.
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(FourByTwoGrid),
            new PropertyMetadata(null, OnItemTemplatePropertyChanged));

        // Holds the count of the whole list, not just the shown slots, formatted with the
        // invariant culture. For example, a list of 12 entries gives "12".
        public static readonly DependencyProperty ItemsCountTextProperty = DependencyProperty.Register(
            "ItemsCountText",
           typeof(string),
           typeof(FourByTwoGrid),
           new PropertyMetadata(null));

        // Item0 to Item7 are the slot values the template binds to. A slot is written only when
        // the list has an entry at that index, so after the list shrinks, higher slots keep their
        // old values and only their visual state hides them.
        public static readonly DependencyProperty Item0Property =
            DependencyProperty.Register("Item0", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item1Property =
            DependencyProperty.Register("Item1", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item2Property =
            DependencyProperty.Register("Item2", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item3Property =
            DependencyProperty.Register("Item3", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item4Property =
            DependencyProperty.Register("Item4", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item5Property =
            DependencyProperty.Register("Item5", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item6Property =
            DependencyProperty.Register("Item6", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty Item7Property =
            DependencyProperty.Register("Item7", typeof(object), typeof(FourByTwoGrid), new PropertyMetadata(null));

        // Title passed to the overflow page. It keeps this placeholder default unless it is set
        // directly or through OverflowPageTitleKey.
        public static readonly DependencyProperty OverflowPageTitleProperty =
            DependencyProperty.Register(
            "OverflowPageTitle",
            typeof(string),
            typeof(FourByTwoGrid),
            new PropertyMetadata("Set overflow title"));

        // Changing this key replaces OverflowPageTitle with the localized string for the key.
        public static readonly DependencyProperty OverflowPageTitleKeyProperty =
            DependencyProperty.Register(
            "OverflowPageTitleKey",
            typeof(string),
            typeof(FourByTwoGrid),
            new PropertyMetadata(null, OverflowPageTitleKeyPropertyChanged));

        // Protected so that subclasses overriding MoreButtonClick can check it as the base method
        // does.
        protected System.Windows.Controls.Primitives.ButtonBase moreButton;
        // Filled in OnApplyTemplate. button7 is the slot whose focus gets redirected to the more
        // button.
        System.Windows.Controls.Control button0, button7;
        #endregion

        #region Constructors
        public FourByTwoGrid()
        {
            // Selects the default style keyed to this type, which supplies the template with the
            // named parts.
            DefaultStyleKey = typeof(FourByTwoGrid);
            Loaded += new RoutedEventHandler(FourByTwoGrid_Loaded);
            GotFocus += new RoutedEventHandler(FourByTwoGrid_GotFocus);
        }

        // Registers on every Loaded event. The true argument makes MvvmLight also deliver messages
        // of types derived from NavigatingMessage.
        private void FourByTwoGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // We need to cleanup these sort of data after we navigate, once a navigating message has been received.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NavigatingMessage>(this, true, OnNavigatingMessage);
        }

        // Unregistering right away means each load handles one navigation. Saving the index then
        // lets SetFocusOnChildControl put focus back on the same slot later.
        private void OnNavigatingMessage(NavigatingMessage navigatingMessage)
        {
            // Unregister this message
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<NavigatingMessage>(this, OnNavigatingMessage);

            SaveFocusIndex();
        }

        private void FourByTwoGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from children. When the grid itself is focused, or focus is not
            // inside it, focus is moved down to a slot. When a Button inside the grid gets focus,
            // its position is recorded instead.
            if (FocusManager.GetFocusedElement() == this ||
                !FocusHelper.ContainsFocus(this))
            {
                // Load, have it syaynchronously set focus when there are items
                SetFocusOnChildControl();
            }
            else
            {
                // Save the focused element index when focus is on a Button
                if (e.OriginalSource is Button)
                {
                    SaveFocusIndex();
                }
            }
        }

        private void SetFocusOnChildControl()
        {
            // Math.Max clamps a negative stored index to 0, so with no saved index focus goes to
            // the first ContentControl.
            int focusIndex = Math.Max(0, GamePadFocusManager.GetFocusIndex(this));
            List<System.Windows.Controls.ContentControl> contentControls = VisualTreeQueryHelper.FindChildrenOfType<System.Windows.Controls.ContentControl>(this).ToList();
            if (focusIndex >= 0 && focusIndex < contentControls.Count)
            {
                // Focus is deferred to the end of the UI queue so that it runs after the current
                // focus change finishes. The list of controls is captured now.
                DispatcherHelper.BeginInvokeAtEndOfUiQueue(()=>
                {
                    // Rechecked because focus may have left the grid before the queued call runs.
                    // In that case focus is not pulled back.
                    if (FocusHelper.ContainsFocus(this))
                    {
                        GamePadFocusManager.FocusOn(contentControls[focusIndex]);
                    }
                });
            }
        }

        private void SaveFocusIndex()
        {
            // The index is a position in the same FindChildrenOfType order that
            // SetFocusOnChildControl uses, so saving and restoring agree. The first control
            // containing focus wins.
            var controls = VisualTreeQueryHelper.FindChildrenOfType<System.Windows.Controls.ContentControl>(this).ToList();
            for (int i = 0; i < controls.Count; i++)
            {
                if (FocusHelper.ContainsFocus(controls[i]))
                {
                    GamePadFocusManager.SetFocusIndex(this, i);
                    break;
                }
            }
        }
        #endregion

        #region Public Members
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // button0 is looked up by name, but unlike button7 no handler is attached to it.
            button0 = GetTemplateChild("btn0") as System.Windows.Controls.Control;
            button7 = GetTemplateChild("btn7") as System.Windows.Controls.Control;

            if (button7 != null)
            {
                // Handlers are attached every time the template is applied, and only when the part
                // exists. A template without btn7 or btnMore still works, just without the focus
                // redirect or navigation.
                button7.GotFocus += new RoutedEventHandler(Button7GotFocus);
            }

            moreButton = GetTemplateChild("btnMore") as System.Windows.Controls.Primitives.ButtonBase;

            if (moreButton != null)
            {
                moreButton.Click += new RoutedEventHandler(MoreButtonClick);
            }

            // Properties may have been set before the template existed, when there were no states
            // to switch, so the grid is rebuilt once the parts are present.
            AttemptToBuildGridUi();
        }

        protected virtual void MoreButtonClick(object sender, RoutedEventArgs e)
        {
            // With eight or fewer entries a click does nothing, even though the button itself is
            // shown or hidden only through visual states.
            if (ShouldMoreButtonBeVisible && moreButton != null)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<NavigateToMessage>(
                    new NavigateToMessage(
                        Pages.MoreOverflowPage,
                        new MorePageData
                        {
                            MoreOverflowTitle = OverflowPageTitle,
                            List = ItemsSource
                        }));
            }
        }

        // Makes moving to the eighth slot land on the more button when there is overflow. For
        // example, with 12 entries, focus entering btn7 jumps to btnMore. With exactly 8 entries,
        // btn7 keeps focus.
        private void Button7GotFocus(object sender, RoutedEventArgs e)
        {
            if (FocusHelper.ContainsFocus(this))
            {
                if (ShouldMoreButtonBeVisible && moreButton != null)
                {
                    moreButton.Focus();
                }
            }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FourByTwoGrid grid = d as FourByTwoGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FourByTwoGrid grid = d as FourByTwoGrid;
            if (grid != null)
            {
                grid.AttemptToBuildGridUi();
            }
        }

        // Worked example: 3 entries set Button0 to Button2 Visible, which leaves index at 3, so
        // Button3 to Button7 become NotVisible. With 20 entries the first loop stops at 8 and the
        // second loop does nothing. A null or empty list leaves index at 0, so all eight slots are
        // hidden.
        private void UpdateVisualState()
        {
            var index = 0;
            if (ItemsSource != null)
            {
                for (int i = 0; i < ItemsSource.Count && i < 8 ; i++)
                {
                    index = i + 1;
                    VisualStateManager.GoToState(this, string.Format("Button{0}Visible", i), false);
                }
            }

            // Set rest of the buttons to NotVisible state
            for (int i = index; i < 8; i++)
            {
                VisualStateManager.GoToState(this, string.Format("Button{0}NotVisible", i), false);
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

        private void AttemptToBuildGridUi()
        {
            // Visual states are set first. They are updated even when ItemsSource is null, while
            // the slot values are not.
            UpdateVisualState();
            UpdateItemsSourceBindings();
        }

        private void UpdateItemsSourceBindings()
        {
            // A null list leaves the slot values and count text as they were.
            if (ItemsSource == null)
            {
                return;
            }

            // Each slot is written only when its entry differs from the current value. Equals is
            // called on the list entry, so every entry within the first eight must be non-null.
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

            if (ItemsSource.Count > 5 && !ItemsSource[5].Equals(Item5))
            {
                Item5 = ItemsSource[5];
            }

            if (ItemsSource.Count > 6 && !ItemsSource[6].Equals(Item6))
            {
                Item6 = ItemsSource[6];
            }

            if (ItemsSource.Count > 7 && !ItemsSource[7].Equals(Item7))
            {
                Item7 = ItemsSource[7];
            }

            // Updated on every rebuild with a non-null list, including empty lists, which give
            // "0".
            ItemsCountText = ItemsSource.Count.ToString(CultureInfo.InvariantCulture);
        }

        public string ItemsCountText
        {
            get { return (string)GetValue(ItemsCountTextProperty); }
            set { SetValue(ItemsCountTextProperty, value); }
        }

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

        public object Item5
        {
            get { return GetValue(Item5Property); }
            set { SetValue(Item5Property, value); }
        }

        public object Item6
        {
            get { return GetValue(Item6Property); }
            set { SetValue(Item6Property, value); }
        }

        public object Item7
        {
            get { return GetValue(Item7Property); }
            set { SetValue(Item7Property, value); }
        }

        // True only for more than eight entries. Exactly eight entries fill every slot, so there
        // is no overflow.
        protected bool ShouldMoreButtonBeVisible
        {
            get
            {
                if (ItemsSource == null)
                {
                    return false;
                }

                return ItemsSource.Count > 8;
            }
        }

        public string OverflowPageTitle
        {
            get { return (string)GetValue(OverflowPageTitleProperty); }
            set { SetValue(OverflowPageTitleProperty, value); }
        }

        public string OverflowPageTitleKey
        {
            get { return (string)GetValue(OverflowPageTitleKeyProperty); }
            set { SetValue(OverflowPageTitleKeyProperty, value); }
        }

        // Runs on every key change and overwrites any OverflowPageTitle set directly before it.
        private static void OverflowPageTitleKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as FourByTwoGrid;
            if (grid != null)
            {
                grid.OverflowPageTitle = Localization.GetByLocalizationKey(e.NewValue as string);
            }
        }
        #endregion

    }
}
