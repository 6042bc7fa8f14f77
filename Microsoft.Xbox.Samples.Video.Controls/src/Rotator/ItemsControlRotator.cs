using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Controls.GamePad;
using Microsoft.Xbox.Samples.Video.Controls.Vui;

namespace Microsoft.Xbox.Samples.Video.Controls.Rotator
{
    /// <summary>
    /// A rotating control that rotates through a list of items.  When the rotator has focus, it allows the user to selectively rotate the item while 
    /// the rotating control is paused.
    /// </summary>
    [TemplatePart(Name = TransitionControlName, Type = typeof(TransitioningContentControl))]
    [TemplatePart(Name = FocusBorderName, Type = typeof(Border))]
    [TemplatePart(Name = EmptyMessageTextBlockName, Type = typeof(TextBlock))]
    public class ItemsControlRotator : Control, IVuiElementHost, IDoNotRegister
    {
        #region Constants
        /// <summary>
        /// The transition control name for the template part
        /// </summary>
        private const string TransitionControlName = "TransitionControl";

        /// <summary>
        /// The empty message text block name for the template part
        /// </summary>
        private const string EmptyMessageTextBlockName = "EmptyMessageTextBlock";

        /// <summary>
        /// The focus border name for the template part
        /// </summary>
        private const string FocusBorderName = "FocusBorder";
        #endregion

        #region Global Variables
        /// <summary>
        /// The empty message text block
        /// </summary>
        private TextBlock emptyMessageTextBlock;

        /// <summary>
        /// The transitioning content control
        /// </summary>
        private TransitioningContentControl transitioningContentControl;

        /// <summary>
        /// The focus border
        /// </summary>
        private Border focusBorder;

        /// <summary>
        /// Indicates if the control has a mouse over
        /// </summary>
        private bool hasMouseOver;

        /// <summary>
        /// Indicates whether this control and all its children are loaded and in the visual tree
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// The index of the selected item
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Indicates whether a ThumbStick direction is still being held in a direction
        /// </summary>
        private bool thumbStickDirectionHeld;

        /// <summary>
        /// Ticks when the ThumbStick direction started
        /// </summary>
        private long ticksWhenHeldStarted;

        /// <summary>
        /// Ticks when the ThumbStick direction was last incremented
        /// </summary>
        private long ticksWhenLastHeldIncrement;

        /// <summary>
        /// The backing field for HasFocus
        /// </summary>
        private bool _hasFocus;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the index of the selected item
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                // Every assignment refreshes the indicators, even when the index is unchanged.
                SetSelectedStateItem();
            }
        }

        /// <summary>
        /// Gets or sets the displayed text when there are no items to display.  This property takes precedence for the empty message text over the empty message key
        /// </summary>
        public string EmptyMessageText
        {
            get { return (string)GetValue(EmptyMessageTextProperty); }
            set { SetValue(EmptyMessageTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the empty message resource key that maps to the empty message text to displayed when there are no items to display
        /// </summary>
        public string EmptyMessageKey
        {
            get { return (string)GetValue(EmptyMessageKeyProperty); }
            set { SetValue(EmptyMessageKeyProperty, value); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ItemsControlRotator class.
        /// </summary>
        public ItemsControlRotator()
        {
            // The handlers attached here live as long as the control. Per-load handlers are
            // attached in Loaded.
            this.DefaultStyleKey = typeof(ItemsControlRotator);
            this.GotFocus += this.ItemsRotator_GotFocus;
            this.LostFocus += this.ItemsRotator_LostFocus;
            this.Loaded += this.ItemsControlRotator_Loaded;
            this.Unloaded += this.ItemsControlRotator_Unloaded;
        }
        #endregion


        #region Methods

        private bool thumbStickReset = true;

        /// <summary>
        /// Handles when the thumb stick is moved.  This will allow selecting previous or next items via thumbstick gesturing.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The game pad thumb stick move event arguments.</param>
        private void ItemsControlRotator_GamePadThumbStickMoved(object sender, GamePadThumbStickMovedEventArgs e)
        {
            if (this.transitioningContentControl != null && e.Side == GamePadSide.Left && this.HasFocus && !VuiBar.Current.IsActiveListening && this.ItemsSource != null)
            {
                var movementAmount = Math.Abs(e.XPosition);
                // A deflection of 0.5 or less counts as centred. Only the X axis is read, so up
                // and down movement never steps.
                if (movementAmount > 0.5d)
                {
                    var ticksNow = DateTime.Now.Ticks;
                    // The time since the hold started.
                    var timeHeld = new TimeSpan(ticksNow - this.ticksWhenHeldStarted);
                    // Time since the last repeat step; it only means something once
                    // ticksWhenLastHeldIncrement is non-zero.
                    var timeSinceLastIncrement = new TimeSpan(ticksNow - this.ticksWhenLastHeldIncrement);

                    // The first push past the dead zone steps once right away and starts the hold
                    // timer. Later events while the stick stays pushed only step through the
                    // hold-repeat branches below.
                    if (this.thumbStickReset)
                    {
                        // Math.Round(|x| / x) is the sign of the stick's X position, so the step
                        // is +1 to the right and -1 to the left whatever the deflection; for
                        // example, X = -0.8 gives 0.8 / -0.8 = -1. X cannot be zero here because
                        // |X| is above 0.5.
                        this.SelectedIndex = this.transitioningContentControl.IncrementDisplayItemBy((int)Math.Round(movementAmount / e.XPosition, 0));
                        // Moves focus back onto this control after the shown item changes.
                        this.Focus();

                        this.thumbStickReset = false;
                        this.ticksWhenHeldStarted = ticksNow;
                        this.thumbStickDirectionHeld = true;
                    }
                    else if (this.thumbStickDirectionHeld && this.ticksWhenLastHeldIncrement == 0L && timeHeld.TotalMilliseconds >= 500d)
                    {
                        this.ticksWhenLastHeldIncrement = ticksNow;
                        this.SelectedIndex = this.transitioningContentControl.IncrementDisplayItemBy((int)Math.Round(movementAmount / e.XPosition, 0));
                        this.Focus();
                    }
                    else if (this.thumbStickDirectionHeld && this.ticksWhenLastHeldIncrement != 0L && timeSinceLastIncrement.TotalMilliseconds >= 200d)
                    {
                        this.ticksWhenLastHeldIncrement = ticksNow;
                        this.SelectedIndex = this.transitioningContentControl.IncrementDisplayItemBy((int)Math.Round(movementAmount / e.XPosition, 0));
                        this.Focus();
                    }
                }
                else
                {
                    // Returning inside the dead zone re-arms the immediate first step and clears
                    // the hold timing.
                    this.thumbStickReset = true;
                    this.thumbStickDirectionHeld = false;
                    this.ticksWhenHeldStarted = 0L;
                    this.ticksWhenLastHeldIncrement = 0L;
                }
            }
            else if (e.Side == GamePadSide.Left)
            {
                // Losing focus or starting voice listening also clears the hold state. The next
                // push then starts fresh instead of continuing an old hold.
                if (!this.HasFocus || VuiBar.Current.IsActiveListening)
                {
                    this.thumbStickReset = true;
                    this.thumbStickDirectionHeld = false;
                    this.ticksWhenHeldStarted = 0L;
                    this.ticksWhenLastHeldIncrement = 0L;
                }
            }
        }
        
        /// <summary>
        /// Handles the event when the mouse cursor is over this control
        /// </summary>
        /// <param name="e">The mouse event arguments</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.SetBorderVisibility(Visibility.Visible);
            this.hasMouseOver = true;
        }

        /// <summary>
        /// Handles the event when this control loses mouse capture
        /// </summary>
        /// <param name="e">Contains event data</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            this.SetBorderVisibility(Visibility.Collapsed);
            this.hasMouseOver = false;
        }

        /// <summary>
        /// Handles the event when the mouse cursor is leaving this control
        /// </summary>
        /// <param name="e">The mouse event arguments</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The border stays visible when the pointer leaves while the control still has focus.
            if (!this.HasFocus)
            {
                this.SetBorderVisibility(Visibility.Collapsed);
            }

            this.hasMouseOver = false;
        }

        /// <summary>
        /// Called when the Kinect input modality changes
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event arguments of the input modality changed event</param>
        private void Kinect_InputModalityChanged(object sender, InputModalityChangedEventArgs e)
        {
            if (Kinect.CurrentInputModality == InputModality.MouseAndKeyboard)
            {
                // When switching to mouse and keyboard, the border shows if the control has focus
                // or the pointer is over it. hasMouseOver is set in both of those cases.
                if (this.hasMouseOver || this.HasFocus)
                {
                    this.SetBorderVisibility(Visibility.Visible);
                    this.hasMouseOver = true;
                }
                else
                {
                    this.SetBorderVisibility(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Sets the focus border visibility
        /// </summary>
        /// <param name="visibility">The visibility setting</param>
        private void SetBorderVisibility(Visibility visibility)
        {
            if (this.focusBorder != null)
            {
                this.focusBorder.Visibility = visibility;
            }
        }

        /// <summary>
        /// Fired anytime the control's template changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // template may change dynamically at run time.  
            // In that case, we'll want to update the references 
            base.OnApplyTemplate();

            this.emptyMessageTextBlock = this.GetTemplateChild(EmptyMessageTextBlockName) as TextBlock;
            this.focusBorder = this.GetTemplateChild(FocusBorderName) as Border;
            this.transitioningContentControl = this.GetTemplateChild(TransitionControlName) as TransitioningContentControl;

            if (this.transitioningContentControl != null)
            {
                // The template may be applied after ItemTemplate or ItemsSource was set, so the
                // current template and list are copied into the new part here.
                this.transitioningContentControl.ContentTemplate = this.ItemTemplate;
                if (this.ItemsSource != null)
                {
                    this.transitioningContentControl.ContentList = this.ItemsSource;
                }
            }

            if (this.emptyMessageTextBlock != null && this.ItemsSource != null)
            {
                this.emptyMessageTextBlock.Visibility = this.ItemsSource.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fires when the control is loaded (e.g., added to the visual tree).
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void ItemsControlRotator_Loaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;

            // Handlers are attached in Loaded and removed in Unloaded. Kinect.InputModalityChanged
            // is static, so a handler left attached would keep this control referenced after it
            // leaves the tree.
            this.AddHandler(GamePadEvents.GamePadThumbStickMovedEvent, new EventHandler<GamePadThumbStickMovedEventArgs>(this.ItemsControlRotator_GamePadThumbStickMoved));

            if (this.RotationTimer != null)
            {
                // The timer exists only after ItemsSource has been set once, so loading before
                // then starts nothing.
                this.RotationTimer.Start();
            }

            Kinect.InputModalityChanged += this.Kinect_InputModalityChanged;
        }

        /// <summary>
        /// Fires when the control is unloaded (e.g., removed to the visual tree).
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void ItemsControlRotator_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = false;

            this.RemoveHandler(GamePadEvents.GamePadThumbStickMovedEvent, new EventHandler<GamePadThumbStickMovedEventArgs>(this.ItemsControlRotator_GamePadThumbStickMoved));

            if (this.RotationTimer != null)
            {
                this.RotationTimer.Stop();
            }

            Kinect.InputModalityChanged -= this.Kinect_InputModalityChanged;
        }
        #endregion

        #region Dependency Properies
        /// <summary>
        /// Identifies the <see cref="EmptyMessageText"/> dependency property
        /// </summary>
        public static readonly DependencyProperty EmptyMessageTextProperty = DependencyProperty.Register("EmptyMessageText", typeof(string), typeof(ItemsControlRotator), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="EmptyMessageKey"/> dependency property
        /// </summary>
        public static readonly DependencyProperty EmptyMessageKeyProperty = DependencyProperty.Register("EmptyMessageKey", typeof(string), typeof(ItemsControlRotator), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControlRotator), new PropertyMetadata(null, OnItemTemplatePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(ItemsControlRotator), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="AllStates"/> dependency property
        /// </summary>
        public static readonly DependencyProperty AllStatesProperty = DependencyProperty.Register("AllStates", typeof(IList), typeof(ItemsControlRotator), new PropertyMetadata(null, OnAllStatesPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="AllowRotationWithFocus"/> dependency property
        /// </summary>
        public static readonly DependencyProperty AllowRotationWithFocusProperty = DependencyProperty.Register("AllowRotationWithFocus", typeof(bool), typeof(ItemsControlRotator), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the control item template
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return this.GetValue(ItemTemplateProperty) as DataTemplate; }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Fires when the <see cref="ItemTemplateProperty"/> value is replaced.
        /// </summary>
        /// <param name="d">The dependency object whose property values changed.</param>
        /// <param name="e">The change event args.</param>
        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotator = d as ItemsControlRotator;
            var dataTemplate = e.NewValue as DataTemplate;

            if (rotator != null && dataTemplate != null)
            {
                if (rotator.transitioningContentControl != null)
                {
                    // The part may not exist yet. OnApplyTemplate copies the template later in
                    // that case.
                    rotator.transitioningContentControl.ContentTemplate = dataTemplate;
                }

                // A new template restarts the indicators and selection, but only when CanRotate
                // holds at that moment.
                rotator.InitializeAnimation();
            }
        }

        /// <summary>
        /// Initializes the selected item
        /// </summary>
        private void InitializeAnimation()
        {
            if (!this.CanRotate)
            {
                return;
            }

            // One indicator is created per item, so AllStates.Count matches ItemsSource.Count when
            // the list is assigned. Later changes to the list's contents are not reflected here.
            this.AllStates = this.ItemsSource.Cast<object>().Select(item => new SelectedItemIndicator()).ToList();

            // Selection always restarts at the first item when the template or list is replaced.
            this.SelectedIndex = 0;
            if (this.AllStates.Count > 0)
            {
                ((SelectedItemIndicator)this.AllStates[0]).IsSelected = true;
            }
        }

        /// <summary>
        /// Sets the selected state item
        /// </summary>
        private void SetSelectedStateItem()
        {
            // Every indicator is cleared and then the selected one is set, so at most one is
            // marked. An item added to the list after its indicators were made has none.
            if (this.AllStates != null && this.AllStates.Count > 0)
            {
                foreach (SelectedItemIndicator item in this.AllStates)
                {
                    item.IsSelected = false;
                }

                var selectedItem = this.SelectedIndex < this.AllStates.Count ? this.AllStates[this.SelectedIndex] as SelectedItemIndicator : null;
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the items control's items source
        /// </summary>
        public IList ItemsSource
        {
            get { return this.GetValue(ItemsSourceProperty) as IList; }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Fires when the <see cref="ItemsSourceProperty"/> value is replaced.
        /// </summary>
        /// <param name="d">The dependency object whose property values changed.</param>
        /// <param name="e">The change event args.</param>
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue as IList;
            var newValue = e.NewValue as IList;
            // Assigning the same list instance again does nothing, so selection and indicators are
            // not reset.
            if (oldValue == newValue)
            {
                return;
            }

            var rotator = d as ItemsControlRotator;

            // A null list leaves the previous ContentList, indicators and empty message as they
            // were.
            if (rotator != null && newValue != null)
            {
                if (rotator.transitioningContentControl != null)
                {
                    rotator.transitioningContentControl.ContentList = newValue;
                }

                rotator.InitializeAnimation();

                if (rotator.emptyMessageTextBlock != null)
                {
                    // The empty message shows only for a non-null list with zero items.
                    rotator.emptyMessageTextBlock.Visibility = rotator.ItemsSource != null && rotator.ItemsSource.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // The timer is created only once per control and never in a design tool. Later
            // ItemsSource changes reuse it, and each tick checks CanRotate again, so a timer that
            // is running does nothing while rotation is not allowed.
            if (!DesignerProperties.IsInDesignTool && rotator.RotationTimer == null)
            {
                // Steps forward one item every 5 seconds while the conditions below hold.
                rotator.RotationTimer = DispatcherTimerHelper.RepeatEvery(TimeSpan.FromSeconds(5d), () =>
                {
                    if (rotator.CanRotate)
                    {
                        if (rotator.transitioningContentControl != null)
                        {
                            try
                            {
                                // if the control is off screen, don't automatically rotate
                                double x = rotator.TransformToVisual(Application.Current.RootVisual).Transform(new Point()).X;

                                if (x > 0)
                                {
                                    if (x < Application.Current.RootVisual.RenderSize.Width)
                                    {
                                        rotator.SelectedIndex = rotator.transitioningContentControl.IncrementDisplayItemBy(1);
                                    }
                                }
                            }
                            catch (ArgumentException)
                            {
                                // expect exception at times when switching between pages
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Handles the event when the control or any of its children receives focus
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void ItemsRotator_GotFocus(object sender, RoutedEventArgs e)
        {
            this.HasFocus = true;
            this.SetBorderVisibility(Visibility.Visible);

            if (this.transitioningContentControl != null)
            {
                var selectedContent = this.transitioningContentControl.GetSelectedContent();
                if (selectedContent != null)
                {
                    // Gamepad focus is passed into the shown item so it can be activated directly.
                    GamePadFocusManager.FocusOn(selectedContent);
                }
            }
        }

        /// <summary>
        /// Handles the event when the control or any of its children loses focus
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void ItemsRotator_LostFocus(object sender, RoutedEventArgs e)
        {
            this.HasFocus = false;
            this.SetBorderVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Gets or sets all item states
        /// </summary>
        public IList AllStates
        {
            get { return this.GetValue(AllStatesProperty) as IList; }
            set { this.SetValue(AllStatesProperty, value); }
        }

        /// <summary>
        /// Fires when the <see cref="AllStatesProperty"/> value is replaced.
        /// </summary>
        /// <param name="d">The dependency object whose property values changed.</param>
        /// <param name="e">The change event args.</param>
        private static void OnAllStatesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotator = d as ItemsControlRotator;

            if (rotator != null)
            {
            }
        }

        /// <summary>
        /// Gets or sets the rotation timer
        /// </summary>
        private DispatcherTimer RotationTimer { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether rotation can continue even when the rotator has focus
        /// </summary>
        public bool AllowRotationWithFocus
        {
            get { return (bool)this.GetValue(AllowRotationWithFocusProperty); }
            set { this.SetValue(AllowRotationWithFocusProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the rotator can rotate
        /// </summary>
        public bool CanRotate
        {
            // Rotation needs a loaded control, a non-empty list and an item template. The voice
            // bar must not be listening, and the control must not have focus unless
            // AllowRotationWithFocus is set.
            get { return this.isLoaded && this.ItemsSource != null && this.ItemsSource.Count > 0 && this.ItemTemplate != null && (VuiBar.Current == null || !VuiBar.Current.IsActiveListening) && (this.AllowRotationWithFocus || !this.HasFocus); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether rotator has focus
        /// </summary>
        public bool HasFocus
        {
            get
            {
                return this._hasFocus;
            }

            set
            {
                this._hasFocus = value;

                // When rotation with focus is not allowed, focus changes stop and restart the
                // timer. When it is allowed, focus leaves the timer alone.
                if (!this.AllowRotationWithFocus && this.RotationTimer != null)
                {
                    if (this._hasFocus)
                    {
                        this.RotationTimer.Stop();
                    }
                    else
                    {
                        this.RotationTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// A method that can be used by the caller to determine if the element is active
        /// </summary>
        /// <param name="element">The element to check to see if it is in focus</param>
        /// <param name="parentPath">The parent path of the element, all the way to the root</param>
        /// <param name="iHost">The index of the host</param>
        /// <returns>The value indicating if the element is Vui Active</returns>
        public virtual bool IsElementVuiActive(DependencyObject element, IList<DependencyObject> parentPath, int iHost)
        {
            // Reads the template part without a null check, so this expects the template to have
            // been applied.
            var selectedContent = this.transitioningContentControl.GetSelectedContent();
            return selectedContent != null;
        }
        #endregion
    }
}
