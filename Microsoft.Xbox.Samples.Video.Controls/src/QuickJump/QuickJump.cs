using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Microsoft.Xbox.Controls;

namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    /// <summary>
    /// A control that allows users to browse a timeline for show/date navigation
    /// </summary>
    [TemplatePart(Name = PART_CloseButton, Type = typeof(Button))]
    [TemplatePart(Name = PART_ToggleContent, Type = typeof(ContentControl))]
    [TemplatePart(Name = PART_QuickJumpSlider, Type = typeof(QuickJumpSlider))]
    [TemplateVisualState(GroupName = STATES_OpenClosedStates, Name = STATE_Closed)]
    [TemplateVisualState(GroupName = STATES_OpenClosedStates, Name = STATE_Open)]
    [TemplateVisualState(GroupName = STATES_ZoomStates, Name = STATE_ZoomedIn)]
    [TemplateVisualState(GroupName = STATES_ZoomStates, Name = STATE_ZoomedOut)]
    public class QuickJump : Control
    {
        #region Constants
        private const string PART_QuickJumpSlider = "PART_QuickJumpSlider";
        private const string PART_CloseButton = "PART_CloseButton";
        private const string PART_ToggleContent = "PART_ToggleContent";

        private const string STATES_OpenClosedStates = "OpenClosedStates";
        private const string STATE_Open = "Open";
        private const string STATE_Closed = "Closed";
        private const string STATES_ZoomStates = "ZoomStates";
        private const string STATE_ZoomedIn = "ZoomedIn";
        private const string STATE_ZoomedOut = "ZoomedOut";
        #endregion

        #region Constructors

        public QuickJump()
        {
            DefaultStyleKey = typeof(QuickJump);
            Loaded += QuickJump_Loaded;
        }
        #endregion

        #region Properties
        #region ItemsSource
        /// <summary>
        /// Gets or sets the collection used to generate the content of the timeline.
        /// </summary>
        public IList<object> ItemsSource
        {
            get { return (IList<object>) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof (IList<object>), typeof (QuickJump),
            new PropertyMetadata(new List<object>(), OnItemsSourcePropertyChanged)
            );

        private static void OnItemsSourcePropertyChanged(DependencyObject o,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.UpdateQuickJumpLayout();
            }
        }
        #endregion

        #region SelectedItem
        /// <summary>
        /// Gets or sets the currently selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the SelectedItem dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register
            ("SelectedItem", typeof (object), typeof (QuickJump),
             new PropertyMetadata(null, OnSelectedItemPropertyChanged));

        private static void OnSelectedItemPropertyChanged(DependencyObject o,
                                                          DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.DoSelectedItemPropertyChange(e.OldValue, e.NewValue);
            }
        }

        private void DoSelectedItemPropertyChange(object oldValue, object newValue)
        {
            // Set just before this control writes SelectedIndex or SelectedItem itself, so the
            // change handler that runs as a result returns here instead of syncing back again. It
            // is reset on that first skipped call, which means exactly one echo is swallowed, and
            // cleared right after the write in case no change callback ran. Any new write path has
            // to set it right before the single property write it guards.
            if (_isPropertyChangeDisabled)
            {
                _isPropertyChangeDisabled = false;
                return;
            }

            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                var newIndex = 0;

                if (newValue != null)
                {
                    newIndex = ItemsSource.IndexOf(newValue);
                    if (newIndex == -1)
                    {
                        // The item is not in ItemsSource, so the old value is put back first. That
                        // write comes back through this method with the flag clear, and an old
                        // value that is in the list resyncs normally. Outside design mode the
                        // exception then reaches the caller.
                        SelectedItem = oldValue;

                        if (!QuickJumpHelper.IsDesignMode())
                        {
                            throw new ArgumentNullException();
                        }
                    }
                }

                // Setting SelectedIndex below re-enters DoSelectedIndexPropertyChange, which will
                // see this flag, clear it and return. That keeps index and item from bouncing off
                // each other. If SelectedIndex already equals newIndex, no change callback fires,
                // so the flag is cleared after the write.
                _isPropertyChangeDisabled = true;
                // A null new value maps to index 0. In design mode an item that is not found
                // leaves newIndex at -1 and it is written through as is.
                SelectedIndex = newIndex;
                _isPropertyChangeDisabled = false;
                SelectedValue = SelectedItem;
                OnSelectedItemChanged(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
            }
        }

        /// <summary>
        /// Occurs when the SelectedItem property has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        /// <summary>
        /// Called before the SelectedItemChanged event occurs.
        /// </summary>
        protected virtual void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, e);
            }
        }
        #endregion

        #region SelectedIndex
        /// <summary>
        /// Gets or sets the currently selected index.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int) GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the SelectedIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register
            ("SelectedIndex", typeof (int), typeof (QuickJump),
             new PropertyMetadata(0, OnSelectedIndexPropertyChanged));

        private static void OnSelectedIndexPropertyChanged(DependencyObject o,
                                                           DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.DoSelectedIndexPropertyChange((int) e.OldValue, (int) e.NewValue);
            }
        }

        private void DoSelectedIndexPropertyChange(int oldValue, int newValue)
        {
            if (_isPropertyChangeDisabled)
            {
                _isPropertyChangeDisabled = false;
                return;
            }

            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                if (newValue < 0 || newValue > ItemsSource.Count - 1)
                {
                    if (!QuickJumpHelper.IsDesignMode())
                    {
                        // Only throw if not in Design Mode
                        throw new ArgumentOutOfRangeException();
                    }
                }
                // Setting SelectedItem below re-enters DoSelectedItemPropertyChange, which
                // consumes this flag. In design mode an out-of-range index is not rejected, so the
                // indexer below can still throw.
                _isPropertyChangeDisabled = true;
                // The bounds test above only guards the non-design path. In design mode this
                // indexer receives the unchecked value.
                SelectedItem = ItemsSource[newValue];
                _isPropertyChangeDisabled = false;
                SelectedValue = SelectedItem;
                OnSelectedIndexChanged(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue));
            }
        }

        /// <summary>
        /// Occurs when the SelectedIndex property has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> SelectedIndexChanged;

        /// <summary>
        /// Called before the SelectedIndexChanged event occurs.
        /// </summary>
        protected virtual void OnSelectedIndexChanged(RoutedPropertyChangedEventArgs<int> e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }
        #endregion

        #region SelectedValue
        /// <summary>
        /// Gets the value of the currently selected item or value.
        /// </summary>
        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            private set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the SelectedValue dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register
            ("SelectedValue", typeof (object), typeof (QuickJump),
             new PropertyMetadata(null, OnSelectedValuePropertyChanged));

        private static void OnSelectedValuePropertyChanged(DependencyObject o,
                                                           DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                // Every route that changes the selection ends by setting SelectedValue, so the
                // thumb position and label are refreshed here in one place. This runs before the
                // public event is raised.
                control.UpdateThumbState();
                control.OnSelectedValueChanged(new RoutedPropertyChangedEventArgs<object>
                                                   (e.OldValue,
                                                    e.NewValue));
            }
        }

        /// <summary>
        /// Occurs when the SelectedValue property has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> SelectedValueChanged;

        /// <summary>
        /// Called before the SelectedValueChanged event occurs.
        /// </summary>
        protected virtual void OnSelectedValueChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedValueChanged != null)
            {
                SelectedValueChanged(this, e);
            }
        }
        #endregion

        #region SegmentMarkerItemsIndicies

        public IList<int> SegmentMarkerItemsIndicies
        {
            get { return (IList<int>) GetValue(SegmentMarkerItemsIndiciesProperty); }
            set { SetValue(SegmentMarkerItemsIndiciesProperty, value); }
        }

        public static readonly DependencyProperty SegmentMarkerItemsIndiciesProperty =
            DependencyProperty.Register("SegmentMarkerItemsIndicies", typeof(IList<int>),
                                        typeof(QuickJump),
                                        new PropertyMetadata(null,
                                                             OnSegmentMarkerItemsIndiciesPropertyChanged));


        private static void OnSegmentMarkerItemsIndiciesPropertyChanged(DependencyObject o,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.UpdateQuickJumpLayout();
            }
        }
        #endregion
        #region FavoriteMarkerItemsIndicies

        public IList<int> FavoriteMarkerItemsIndicies
        {
            get { return (IList<int>) GetValue(FavoriteMarkerItemsIndiciesProperty); }
            set { SetValue(FavoriteMarkerItemsIndiciesProperty, value); }
        }

        public static readonly DependencyProperty FavoriteMarkerItemsIndiciesProperty =
            DependencyProperty.Register("FavoriteMarkerItemsIndicies", typeof(IList<int>),
                                        typeof(QuickJump),
                                        new PropertyMetadata(null,
                                                             OnFavoriteMarkerItemsIndiciesPropertyChanged));


        private static void OnFavoriteMarkerItemsIndiciesPropertyChanged(DependencyObject o,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.UpdateQuickJumpLayout();
            }
        }
        #endregion
        #region IsOpen
        public event DependencyPropertyChangedEventHandler IsOpenedChanged;

        /// <summary>
        /// Gets or sets a value that indicates whether the menu is currently open.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool) GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the IsOpen dependency property. 
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof (bool), typeof (QuickJump), new PropertyMetadata(false, OnIsOpenPropertyChanged));

        private static void OnIsOpenPropertyChanged(DependencyObject o,
                                                    DependencyPropertyChangedEventArgs e)
        {
            var control = o as QuickJump;
            if (control != null)
            {
                control.OnIsOpenPropertyChanged(e);
            }
        }

        private void OnIsOpenPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualState(true);

            if (IsOpenedChanged != null)
            {
                IsOpenedChanged(this, e);
            }
        }
        #endregion

        #region IsJumping
        /// <summary>
        /// Gets whether the user is scrubbing quickly (true) or slowly scrubbing (false)
        /// </summary>
        public bool IsJumping
        {
            get { return (bool) GetValue(IsJumpingProperty); }
            private set { SetValue(IsJumpingProperty, value); }
        }

        public static readonly DependencyProperty IsJumpingProperty = DependencyProperty.Register
            ("IsJumping", typeof (bool), typeof (QuickJump),
             new PropertyMetadata(false));
        #endregion

        public object ToggleContent
        {
            get { return GetValue(ToggleContentProperty); }
            set { SetValue(ToggleContentProperty, value); }
        }

        public static readonly DependencyProperty ToggleContentProperty =
            DependencyProperty.Register
                ("ToggleContent", typeof (object), typeof (QuickJump), new PropertyMetadata(null));

        #region ShortTimeValueConverter
        public IValueConverter ShortTimeValueConverter
        {
            get { return (IValueConverter) GetValue(ShortTimeValueConverterProperty); }
            set { SetValue(ShortTimeValueConverterProperty, value); }
        }

        /// <summary>
        /// Provides the behavior for the ShortTimeValueConverter dependency property.
        /// </summary>
        public static readonly DependencyProperty ShortTimeValueConverterProperty =
            DependencyProperty.Register("ShortTimeValueConverter", typeof (IValueConverter),
                typeof (QuickJump),
                new PropertyMetadata(null));
        #endregion
        #region ShortDateValueConverter

        public IValueConverter ShortDateValueConverter
        {
            get { return (IValueConverter) GetValue(ShortDateValueConverterProperty); }
            set { SetValue(ShortDateValueConverterProperty, value); }
        }

        public static readonly DependencyProperty ShortDateValueConverterProperty =
            DependencyProperty.Register("ShortDateValueConverter", typeof (IValueConverter),
                                        typeof (QuickJump),
                                        new PropertyMetadata(new ShortDateValueConverter()));
        #endregion
        #region AbbreviatedDayOfWeekValueConverter

        public IValueConverter AbbreviatedDayOfWeekValueConverter
        {
            get { return (IValueConverter) GetValue(AbbreviatedDayOfWeekValueConverterProperty); }
            set { SetValue(AbbreviatedDayOfWeekValueConverterProperty, value); }
        }

        public static readonly DependencyProperty AbbreviatedDayOfWeekValueConverterProperty =
            DependencyProperty.Register("AbbreviatedDayOfWeekValueConverter", typeof (IValueConverter),
                                        typeof (QuickJump),
                                        new PropertyMetadata(new AbbreviatedDayOfWeekValueConverter()));
        #endregion
        #endregion //Properties

        #region Events
        public event EventHandler<EventArgs> JumpingStarted;
        protected virtual void OnJumpingStarted(EventArgs e)
        {
            if (JumpingStarted != null)
            {
                JumpingStarted(this, e);
            }
        }

        public event EventHandler<EventArgs> JumpingCompleted;
        protected virtual void OnJumpingCompleted(EventArgs e)
        {
            if (JumpingCompleted != null)
            {
                JumpingCompleted(this, e);
            }
        }
        #endregion

        #region Private members
        private QuickJumpSlider _quickJumpSlider;
        private Button _closeButton;
        private int _itemDuration;
        private bool _isPropertyChangeDisabled;
        #endregion

        private void QuickJump_Loaded(object sender, RoutedEventArgs e)
        {
            // This control's loaded event is the earliest time we have the actual screen dimensions,
            // except we need to call ApplyTemplate first to ensure the content control part is initialized
            ApplyTemplate();
            UpdateQuickJumpLayout();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts and handlers are wired only once, so re-applying the template never
            // subscribes twice.
            if (_quickJumpSlider == null)
            {
                _quickJumpSlider = GetTemplateChild(PART_QuickJumpSlider) as QuickJumpSlider;
                if (_quickJumpSlider == null)
                {
                    throw new ArgumentNullException(PART_QuickJumpSlider + " is not found!");
                }

                // Setup owner QuickJump to follow QuickJumpSlider
                SetBinding(IsJumpingProperty,
                    new Binding
                        {
                            Path = new PropertyPath("IsScrubbing"),
                            Source = _quickJumpSlider,
                            Mode = BindingMode.OneWay
                        }
                    );

                _quickJumpSlider.Scrubbing += _quickJumpSlider_Scrubbing;
                _quickJumpSlider.ScrubbingStarted += _quickJumpSlider_ScrubbingStarted;
                _quickJumpSlider.ScrubbingCompleted += _quickJumpSlider_ScrubbingCompleted;
            }

            if (_closeButton == null)
            {
                _closeButton = GetTemplateChild(PART_CloseButton) as Button;
                if (_closeButton == null)
                {
                    throw new ArgumentNullException(PART_CloseButton + " is not found!");
                }

                _closeButton.Click += (s, e) => { IsOpen = false; };
            }

            // Selects a visual state named after the current aspect ratio value. The template
            // needs a state with each such name for this to take effect.
            VisualStateManager.GoToState(this, QuickJumpHelper.GetCurrentAspectRatio.ToString(), false);
            UpdateQuickJumpLayout();
            UpdateVisualState(false);
        }

        private void UpdateQuickJumpLayout()
        {
            if (_quickJumpSlider != null)
            {
                if (ItemsSource != null && ItemsSource.Count > 0)
                {
                    SetDurationValues();
                    GenerateSegmentAndTextMarkers();
                    GenerateFavoriteMarkers();
                    SetRangeLabels();
                    if (SelectedItem == null)
                    {
                        // Skips the sync in DoSelectedItemPropertyChange, so SelectedIndex keeps
                        // its current value and no SelectedItemChanged event is raised for this
                        // default pick.
                        _isPropertyChangeDisabled = true;
                        // A negative SelectedIndex falls back to the first item. An index larger
                        // than the list is not clamped.
                        SelectedItem = ItemsSource[(SelectedIndex > 0) ? SelectedIndex : 0];
                        SelectedValue = SelectedItem;
                    }

                    UpdateThumbState();
                }
                // Runs even with an empty ItemsSource. In that case the slider keeps whatever
                // markers and labels it had before.
                UpdateLayout();
            }
        }

        private void _quickJumpSlider_Scrubbing(object sender, ScrubbingEventArgs e)
        {
            SetSelectedItemBasedOnRelativePosition(e.Position);
        }

        void _quickJumpSlider_ScrubbingStarted(object sender, ScrubbingEventArgs e)
        {
            UpdateThumbState();
            UpdateVisualState(true);
            OnJumpingStarted(new EventArgs());
        }

        void _quickJumpSlider_ScrubbingCompleted(object sender, ScrubbingCompletedEventArgs e)
        {
            SetSelectedItemBasedOnRelativePosition(e.Position);
            UpdateThumbState();
            UpdateVisualState(true);
            OnJumpingCompleted(new EventArgs());
        }

        /// <summary>
        /// Each item gets an equal slice of the slider timeline. The total is padded to at least
        /// 3600 seconds so a short list still spreads across the slider.
        /// </summary>
        private void SetDurationValues()
        {
            const int durationLimit = 3600;
            // Min duration is 21 seconds for DateTime, otherwise 12 seconds
            _itemDuration = ItemsSource[0] is DateTime ? 21 : 12;

            // Adjust item duration when there're not enough items
            if ((ItemsSource.Count * _itemDuration) < durationLimit)
            {
                // The integer division happens before Math.Ceiling, so the result is rounded down.
                // Example: 7 items give 3600/7 = 514, for a total of 3598 seconds. With 500 items,
                // 500*12 = 6000 is not below the limit, so 12 is kept. ItemsSource must be
                // non-empty, which every caller checks.
                _itemDuration = (int) Math.Ceiling((double) (durationLimit / ItemsSource.Count));
            }

            _quickJumpSlider.Duration = TimeSpan.FromSeconds(ItemsSource.Count * _itemDuration);
        }

        private void SetSelectedItemBasedOnRelativePosition(TimeSpan position)
        {
            // This maps a slider time back to an item by whole slices. Example: with a slice of
            // 514 s, position 1100 s gives index 2. A position exactly at Duration gives Count,
            // which fails the range check below and is ignored.
            var index = (int) Math.Floor(position.TotalSeconds / _itemDuration);
            if (index >= 0 && index < ItemsSource.Count)
            {
                var newItem = ItemsSource[index];

                // Re-selecting the same item is skipped, which avoids a change cascade on every
                // scrub tick. A null entry in ItemsSource would throw here.
                if (!newItem.Equals(SelectedItem))
                {
                    SelectedItem = newItem;
                    UpdateThumbState();
                }
            }
        }

        private void UpdateThumbState()
        {
            // Before the template is applied there is no slider; OnApplyTemplate updates the
            // thumb once it exists.
            if (_quickJumpSlider == null)
            {
                return;
            }

            // While the user is scrubbing, the slider owns the position. Writing the position back
            // would fight the drag, so only the label is refreshed.
            if (!_quickJumpSlider.IsScrubbing)
            {
                SetAbsolutePositionBasedOnSelectedItem();
            }

            SetThumbLabel();
        }

        /// <summary>
        /// The first and last items snap to the exact ends of the slider. Index times slice can
        /// fall short of Duration only at the last item, so the end is pinned there.
        /// </summary>
        private void SetAbsolutePositionBasedOnSelectedItem()
        {
            if (SelectedIndex == 0)
            {
                _quickJumpSlider.Position = TimeSpan.Zero;
                return;
            }
            if (SelectedIndex == ItemsSource.Count - 1)
            {
                _quickJumpSlider.Position = _quickJumpSlider.Duration;
                return;
            }

            _quickJumpSlider.Position = TimeSpan.FromSeconds(SelectedIndex * _itemDuration);
        }

        private void SetThumbLabel()
        {
            if (SelectedItem is DateTime)
            {
                // While scrubbing, the label also shows the date, because the user may cross days.
                // At rest only the time is shown.
                _quickJumpSlider.ThumbLabel = _quickJumpSlider.IsScrubbing
                                                  ?
                                                      GetDateTimeLabel((DateTime) SelectedItem)
                                                  : GetTimeLabel((DateTime) SelectedItem);
            }
            else
            {
                // A cleared selection shows no label.
                _quickJumpSlider.ThumbLabel = SelectedItem != null ? SelectedItem.ToString() : string.Empty;
            }
        }

        private void SetRangeLabels()
        {
            if (ItemsSource[0] is DateTime)
            {
                _quickJumpSlider.RangeLabelStart = GetDateLabel((DateTime) ItemsSource[0]);
                _quickJumpSlider.RangeLabelEnd = GetDateLabel((DateTime) ItemsSource[ItemsSource.Count - 1]);
            }
            else
            {
                _quickJumpSlider.RangeLabelStart = ItemsSource[0].ToString();
                _quickJumpSlider.RangeLabelEnd = ItemsSource[ItemsSource.Count - 1].ToString();
            }
        }

        private string GetTextMarkerLabel(object input)
        {
            var retVal = input.ToString();
            if (input is DateTime)
            {
                retVal = GetDateLabel((DateTime) input);
            }
            return retVal;
        }

        private void GenerateSegmentAndTextMarkers()
        {
            var segmentMarkers = new ObservableCollection<NuiTimelineMarker>();
            var textMarkers = new ObservableCollection<NuiTimelineMarker>();
            if (SegmentMarkerItemsIndicies != null)
            {
                for (int i = 0, j = SegmentMarkerItemsIndicies.Count; i < j; i++)
                {
                    int idIndex = SegmentMarkerItemsIndicies[i];
                    var time = TimeSpan.FromSeconds(idIndex * _itemDuration);
                    segmentMarkers.Add(new QuickJumpSliderSegmentMarker {Time = time});
                    textMarkers.Add(new QuickJumpSliderTextMarker
                        {
                            Time = time,
                            Text = GetTextMarkerLabel(ItemsSource[idIndex])
                        });
                }
            }

            _quickJumpSlider.SegmentMarkers = segmentMarkers;
            _quickJumpSlider.TextMarkers = textMarkers;
            _quickJumpSlider.UpdateLayout();
        }

        private void GenerateFavoriteMarkers()
        {
            var favoriteMarkers = new ObservableCollection<NuiTimelineMarker>();
            var aggregateFavoriteMarkers = new ObservableCollection<NuiTimelineMarker>();
            if (FavoriteMarkerItemsIndicies != null)
            {
                for (int i = 0, j = FavoriteMarkerItemsIndicies.Count; i < j; i++)
                {
                    favoriteMarkers.Add(new ChapterMarker
                        {
                            Time = TimeSpan.FromSeconds(FavoriteMarkerItemsIndicies[i] * _itemDuration)
                        });
                }

                // Cluster averages can fall between items, so these are fractional indices. They
                // are scaled by the slice length just as the whole indices above are.
                var aggregateChapterMarkerItemsIndicies = GetAggregateFavoriteMarkerItems();
                for (int i = 0, j = aggregateChapterMarkerItemsIndicies.Count; i < j; i++)
                {
                    aggregateFavoriteMarkers.Add(new ChapterMarker
                        {
                            Time = TimeSpan.FromSeconds(aggregateChapterMarkerItemsIndicies[i] * _itemDuration)
                        });
                }
            }

            _quickJumpSlider.FavoriteMarkers = favoriteMarkers;
            _quickJumpSlider.AggregateFavoriteMarkers = aggregateFavoriteMarkers;
            _quickJumpSlider.UpdateLayout();
        }

        /// <summary>
        /// This method finds clusters of favorite items that are within a certian threshold of each other
        /// and groups them together by averaging their positon to one over all position along the slider.
        /// </summary>
        private List<double> GetAggregateFavoriteMarkerItems()
        {
            var clusterLimit = 30;
            var groupedFavoriteMarkerItems = new List<double>();
            var clusterArray = new List<int>();

            // If BaseWidth is an integer type, this is integer division, so the width per item is
            // truncated.
            var segmentWidth = (_quickJumpSlider.BaseWidth / ItemsSource.Count);

            // A single favourite has no pair to compare, so it stands as its own group.
            if (FavoriteMarkerItemsIndicies.Count == 1)
            {
                groupedFavoriteMarkerItems.Add(FavoriteMarkerItemsIndicies[0]);
            }

            for (int i = 0, j = FavoriteMarkerItemsIndicies.Count - 1; i < j; i++)
            {
                double currentItem;
                
                //Find the first favorite item 
                if (clusterArray.Count == 0)
                {
                    currentItem = FavoriteMarkerItemsIndicies[i];
                }
                else
                {
                    //This calculation finds the avrage of all favorites in the cluster to get
                    //the value to compare the next favorite item to see if it belongs in the cluster
                    double total = 0;
                    for (int x = 0, y = clusterArray.Count; x < y; x++)
                    {
                        total += clusterArray[x];
                    }

                    // Once a cluster has started, the next favourite is compared against the
                    // running average of the cluster, not the previous favourite. Because both
                    // members of each pair are added, clusterArray can hold repeated indices,
                    // which weight that average.
                    currentItem = total / clusterArray.Count;
                }
                
                var nextItem = FavoriteMarkerItemsIndicies[i + 1];

                //check to see if the next favorite item is within the cluster limit
                if ((nextItem - currentItem) * segmentWidth < clusterLimit)
                {   
                    clusterArray.Add(FavoriteMarkerItemsIndicies[i]);
                    clusterArray.Add(nextItem);

                    //if we are at the intersection of two items then average those two items to get one favorite
                    if (i >= FavoriteMarkerItemsIndicies.Count - 2)
                    {
                        currentItem = 0;

                        for (int p = 0, q = clusterArray.Count; p < q; p++)
                        {
                            currentItem += clusterArray[p];
                        }

                        currentItem /= clusterArray.Count;
                        groupedFavoriteMarkerItems.Add(currentItem);
                    }
                }
                else if (i >= FavoriteMarkerItemsIndicies.Count - 2)
                {
                    //if we are not within the clusterLimit and at the end add the current item followed by last item.
                    groupedFavoriteMarkerItems.Add(currentItem);
                    // On the last pair with a gap, both the current value and the last favourite
                    // are emitted, so the final one is not lost.
                    groupedFavoriteMarkerItems.Add(nextItem);
                }
                else
                {
                    //the next item is far away so add the current item to favorite item list and empty the cluster array
                    groupedFavoriteMarkerItems.Add(currentItem);

                    // The far item is not added to the cluster. The next iteration starts a fresh
                    // cluster from it.
                    clusterArray.Clear();
                }
            }

            return groupedFavoriteMarkerItems;
        }

        private string GetDateTimeLabel(DateTime dateTime)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}",
                GetDateLabel(dateTime), GetTimeLabel(dateTime));
        }

        private string GetDateLabel(DateTime dateTime)
        {
            // Both converters are called without a null check. Their defaults are set in the
            // property metadata, so assigning null to either one makes this call throw.
            return string.Format("{0} {1}",
                AbbreviatedDayOfWeekValueConverter.Convert(dateTime, typeof (string), null, CultureInfo.InvariantCulture),
                ShortDateValueConverter.Convert(dateTime, typeof (string), null, CultureInfo.InvariantCulture));
        }

        private string GetTimeLabel(DateTime dateTime)
        {
            if (ShortTimeValueConverter != null)
            {
                return ShortTimeValueConverter.Convert(
                    dateTime, typeof (string), null, CultureInfo.InvariantCulture).ToString();
            }

            // Without a converter the time format follows the current culture, not the invariant
            // culture the converters are given.
            return dateTime.ToShortTimeString(); // Fallback to primitive shorttime representation.
        }

        /// <summary>
        /// Update the visual state of the control
        /// </summary>
        /// <param name="useTransitions">true to use
        /// transitions when updating the visual state, false to
        /// snap directly to the new visual state.</param>
        private void UpdateVisualState(bool useTransitions)
        {
            // The zoom state follows the slider's own scrubbing flag. IsJumping is bound to that
            // flag one-way, so the two always agree. Before the template there is no slider, and
            // the state is zoomed out.
            VisualStateManager.GoToState(this,
                                         _quickJumpSlider != null && _quickJumpSlider.IsScrubbing ? STATE_ZoomedIn : STATE_ZoomedOut,
                                         useTransitions);
            if (IsOpen)
            {
                VisualStateManager.GoToState(this, STATE_Open, useTransitions);
                // A closed panel is both hidden from hit testing and disabled, so it cannot take
                // focus or input while off screen.
                IsHitTestVisible = true;
                IsEnabled = true;
            }
            else
            {
                VisualStateManager.GoToState(this, STATE_Closed, useTransitions);
                IsHitTestVisible = false;
                IsEnabled = false;
            }
        }
    }
}
