/*
 * Wraps a NuiTimeline template part in a templated control that adds three marker lists and zoom
 * states. Duration and SegmentMarkers are pushed into the timeline, and TextMarkers,
 * FavoriteMarkers and AggregateFavoriteMarkers become the ItemsSource of three ItemsControl parts.
 * All of this happens in UpdateQuickJumpSliderLayout, which is called from the collection
 * callbacks, Loaded and OnApplyTemplate, and which does nothing until the timeline part exists.
 * BaseWidth and IsScrubbing are bound one way from the timeline, and each IsScrubbing change moves
 * the control between ZoomedIn and ZoomedOut. The timeline's three scrubbing events are re-raised
 * from this control.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xbox.Controls;

namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump{
	/// <summary>
	/// Declares what a template supplies. Only PART_NuiTimeline is required, because
	/// OnApplyTemplate throws without it; a missing ItemsControl part just leaves that marker list
	/// unshown.
	/// </summary>
	[TemplateVisualState(GroupName = STATES_ZoomStates, Name = STATE_ZoomedIn)]
	[TemplateVisualState(GroupName = STATES_ZoomStates, Name = STATE_ZoomedOut)]

	[TemplatePart(Name = PART_NuiTimeline, Type = typeof(NuiTimeline))]
	[TemplatePart(Name = PART_TextMarkers, Type = typeof(ItemsControl))]
	[TemplatePart(Name = PART_FavoriteMarkers, Type = typeof(ItemsControl))]
	[TemplatePart(Name = PART_AggregateFavoriteMarkers, Type = typeof(ItemsControl))]
	public class QuickJumpSlider : Control
	{
		#region Part and State Definitions

		/// <summary>
		/// These names are used by the attributes above, by GetTemplateChild and by GoToState, so a
		/// template must use exactly these names.
		/// </summary>
		private const string PART_NuiTimeline = "PART_NuiTimeline";
		private const string PART_TextMarkers = "PART_TextMarkers";
		private const string PART_FavoriteMarkers = "PART_FavoriteMarkers";
		private const string PART_AggregateFavoriteMarkers = "PART_AggregateFavoriteMarkers";
		private const string STATES_ZoomStates = "ZoomStates";
		private const string STATE_ZoomedIn = "ZoomedIn";
		private const string STATE_ZoomedOut = "ZoomedOut";
		#endregion

		#region Control members
		/// <summary>
		/// _nuiTimeline is looked up once and kept for the life of the control. The three
		/// ItemsControls are fetched again on every template application.
		/// </summary>
		private NuiTimeline _nuiTimeline;
		private ItemsControl _textMarkers;
		private ItemsControl _favoriteMarkers;
		private ItemsControl _aggregateFavoriteMarkers;
		#endregion

		#region public DP's

		/// <summary>
		/// Label text for range start (ToolTip/Popup)
		/// </summary>
		public object RangeLabelStart
		{
			get { return GetValue(RangeLabelStartProperty); }
			set { SetValue(RangeLabelStartProperty, value); }
		}

		public static readonly DependencyProperty RangeLabelStartProperty =
			DependencyProperty.Register("RangeLabelStart", typeof(object), typeof(QuickJumpSlider), new PropertyMetadata(null));

		/// <summary>
		/// Label text for range end (ToolTip/Popup)
		/// </summary>
		public object RangeLabelEnd
		{
			get { return GetValue(RangeLabelEndProperty); }
			set { SetValue(RangeLabelEndProperty, value); }
		}

		public static readonly DependencyProperty RangeLabelEndProperty =
			DependencyProperty.Register("RangeLabelEnd", typeof(object), typeof(QuickJumpSlider), new PropertyMetadata(null));


		/// <summary>
		/// Label text for thumb (Popup)
		/// </summary>
		public object ThumbLabel
		{
			get { return GetValue(ThumbLabelProperty); }
			set { SetValue(ThumbLabelProperty, value); }
		}

		public static readonly DependencyProperty ThumbLabelProperty =
			DependencyProperty.Register("ThumbLabel", typeof(object), typeof(QuickJumpSlider), new PropertyMetadata(null));

		/// <summary>
		/// Current position of media playback
		/// </summary>
		public TimeSpan Position
		{
			get { return (TimeSpan)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(TimeSpan), typeof(QuickJumpSlider), new PropertyMetadata(TimeSpan.Zero));

		/// <summary>
		/// Duration of slider
		/// </summary>
		public TimeSpan Duration
		{
			get { return (TimeSpan)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}

		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(QuickJumpSlider),
				new PropertyMetadata(TimeSpan.Zero,
				new PropertyChangedCallback(OnDurationPropertyChanged)));

		private static void OnDurationPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				slider.DoDurationPropertyChange(e.OldValue, e.NewValue);
			}
		}

		/// <summary>
		/// Only the new value is used. Before the template exists there is no timeline, and
		/// UpdateQuickJumpSliderLayout pushes Duration once it does.
		/// </summary>
		private void DoDurationPropertyChange(object oldValue, object newValue)
		{
			if (_nuiTimeline != null)
			{
				_nuiTimeline.Duration = (TimeSpan)newValue;
			}
		}

		/// <summary>
		/// Base width of timeline control when not scrubbing
		/// </summary>
		public double BaseWidth
		{
			get { return (double)GetValue(BaseWidthProperty); }
			set { SetValue(BaseWidthProperty, value); }
		}

		public static readonly DependencyProperty BaseWidthProperty =
			DependencyProperty.Register("BaseWidth", typeof(double), typeof(QuickJumpSlider), new PropertyMetadata(0.0));

		/// <summary>
		/// Scrubbing state, which is proxied from the properties in the NuiTimeline.
		/// </summary>
		public bool IsScrubbing
		{
			get { return (bool)GetValue(IsScrubbingProperty); }
			private set { SetValue(IsScrubbingProperty, value); }
		}

		/// <summary>
		/// Driven by the one-way binding from the timeline made in OnApplyTemplate. A call to the
		/// private setter would store a local value, which replaces that binding.
		/// </summary>
		public static readonly DependencyProperty IsScrubbingProperty =
			DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(QuickJumpSlider),
			new PropertyMetadata(false, new PropertyChangedCallback(OnIsScrubbingChanged)));

		private static void OnIsScrubbingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				// Transitions are used here because this runs on live changes, unlike the initial
				// state set in OnApplyTemplate.
				slider.UpdateVisualState(true);
			}
		}

		/// <summary>
		/// Segment markers, the markers for the chapters in media.
		/// </summary>
		public ObservableCollection<NuiTimelineMarker> SegmentMarkers
		{
			get { return (ObservableCollection<NuiTimelineMarker>)GetValue(SegmentMarkersProperty); }
			set { SetValue(SegmentMarkersProperty, value); }
		}

		/// <summary>
		/// This default collection lives in the metadata and would be shared, so each slider sets
		/// its own collection in its constructor.
		/// </summary>
		public static readonly DependencyProperty SegmentMarkersProperty =
			DependencyProperty.Register("SegmentMarkers", typeof(ObservableCollection<NuiTimelineMarker>), typeof(QuickJumpSlider),
			new PropertyMetadata(new ObservableCollection<NuiTimelineMarker>(), new PropertyChangedCallback(OnSegmentMarkersPropertyChanged)));

		/// <summary>
		/// This and the other marker callbacks refresh all targets at once. They fire only when the
		/// property is set to a different collection, so adding items to an existing collection
		/// does not come through here.
		/// </summary>
		private static void OnSegmentMarkersPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				slider.UpdateQuickJumpSliderLayout();
			}
		}

		/// <summary>
		/// Text marker collection.
		/// </summary>
		public ObservableCollection<NuiTimelineMarker> TextMarkers
		{
			get { return (ObservableCollection<NuiTimelineMarker>)GetValue(TextMarkersProperty); }
			set { SetValue(TextMarkersProperty, value); }
		}

		public static readonly DependencyProperty TextMarkersProperty =
			DependencyProperty.Register("TextMarkers", typeof(ObservableCollection<NuiTimelineMarker>), typeof(QuickJumpSlider),
			new PropertyMetadata(null, new PropertyChangedCallback(OnTextMarkersChanged)));

		private static void OnTextMarkersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				slider.UpdateQuickJumpSliderLayout();
			}
		}

		/// <summary>
		/// Favorites for this user for this asset
		/// </summary>
		public ObservableCollection<NuiTimelineMarker> FavoriteMarkers
		{
			get { return (ObservableCollection<NuiTimelineMarker>)GetValue(FavoriteMarkersProperty); }
			set { SetValue(FavoriteMarkersProperty, value); }
		}

		public static readonly DependencyProperty FavoriteMarkersProperty =
			DependencyProperty.Register("FavoriteMarkers", typeof(ObservableCollection<NuiTimelineMarker>), typeof(QuickJumpSlider),
			new PropertyMetadata(null, new PropertyChangedCallback(OnFavoriteMarkersChanged)));

		private static void OnFavoriteMarkersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				slider.UpdateQuickJumpSliderLayout();
			}
		}

		/// <summary>
		/// Aggregate favorites for all users for this asset
		/// </summary>
		public ObservableCollection<NuiTimelineMarker> AggregateFavoriteMarkers
		{
			get { return (ObservableCollection<NuiTimelineMarker>)GetValue(AggregateFavoriteMarkersProperty); }
			set { SetValue(AggregateFavoriteMarkersProperty, value); }
		}

		public static readonly DependencyProperty AggregateFavoriteMarkersProperty =
			DependencyProperty.Register("AggregateFavoriteMarkers", typeof(ObservableCollection<NuiTimelineMarker>), typeof(QuickJumpSlider),
			new PropertyMetadata(null, new PropertyChangedCallback(OnAggregateFavoriteMarkersChanged)));

		private static void OnAggregateFavoriteMarkersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			QuickJumpSlider slider = o as QuickJumpSlider;
			if (slider != null)
			{
				slider.UpdateQuickJumpSliderLayout();
			}
		}

		#endregion

		#region Additional Events
		/// <summary>
		/// Raised after scrubbing has occurred, as the user drags the thumb.
		/// </summary>
		public event EventHandler<ScrubbingEventArgs> Scrubbing;
		protected virtual void OnScrubbing(ScrubbingEventArgs e)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler<ScrubbingEventArgs> handler = Scrubbing;
			if (null != handler)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raised after scrubbing has started, after the first thumb scrubbing
		/// event has occurred.
		/// </summary>
		public event EventHandler<ScrubbingEventArgs> ScrubbingStarted;
		protected virtual void OnScrubbingStarted(ScrubbingEventArgs e)
		{
			EventHandler<ScrubbingEventArgs> handler = ScrubbingStarted;
			if (null != handler)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raised after scrubbing has completed.
		/// </summary>
		public event EventHandler<ScrubbingCompletedEventArgs> ScrubbingCompleted;
		protected virtual void OnScrubbingCompleted(ScrubbingCompletedEventArgs e)
		{
			EventHandler<ScrubbingCompletedEventArgs> handler = ScrubbingCompleted;
			if (null != handler)
			{
				handler(this, e);
			}
		}

		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		public QuickJumpSlider()
		{
			// The SegmentMarkers assignment runs its change callback, which does nothing yet
			// because no template parts have been found.
			DefaultStyleKey = typeof(QuickJumpSlider);
			SegmentMarkers = new ObservableCollection<NuiTimelineMarker>();
			Loaded += new RoutedEventHandler(QuickJumpSlider_Loaded);
		}

		private void QuickJumpSlider_Loaded(object sender, RoutedEventArgs e)
		{
			// ApplyTemplate builds the template if it has not been built, so the parts exist
			// before the layout push.
			ApplyTemplate();
			UpdateQuickJumpSliderLayout();
		}

		/// <summary>
		/// Attach events and handlers to the template parts after
		/// the template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The null guard means bindings and event subscriptions are made once. If the template
			// is applied again, the first timeline instance stays in use.
			if (_nuiTimeline == null)
			{
				_nuiTimeline = GetTemplateChild(PART_NuiTimeline) as NuiTimeline;
				if (_nuiTimeline == null)
				{
					// A missing part, or one that is not a NuiTimeline, stops template
					// application, since the control cannot work without it.
					throw new ArgumentNullException("PART_NuiTimeline is not found!");
				}
				// BaseWidth mirrors the timeline's TimelineBaseWidth. Setting BaseWidth directly
				// would replace this binding and stop the mirroring.
				this.SetBinding(
					BaseWidthProperty,
					new Binding()
					{
						Path = new PropertyPath("TimelineBaseWidth"),
						Source = _nuiTimeline,
						Mode = BindingMode.OneWay
					});
				this.SetBinding(
					IsScrubbingProperty,
					new Binding()
					{
						Path = new PropertyPath("IsScrubbing"),
						Source = _nuiTimeline,
						Mode = BindingMode.OneWay
					});
				// These handlers forward each timeline event to this control's matching event.
				_nuiTimeline.Scrubbing += _nuiTimeline_Scrubbing;
				_nuiTimeline.ScrubbingStarted += _nuiTimeline_ScrubbingStarted;
				_nuiTimeline.ScrubbingCompleted += _nuiTimeline_ScrubbingCompleted;
			}

			_textMarkers = GetTemplateChild(PART_TextMarkers) as ItemsControl;
			_favoriteMarkers = GetTemplateChild(PART_FavoriteMarkers) as ItemsControl;
			_aggregateFavoriteMarkers = GetTemplateChild(PART_AggregateFavoriteMarkers) as ItemsControl;

			// Pushes values that were set before the template existed, such as Duration and marker
			// collections assigned from markup.
			UpdateQuickJumpSliderLayout();

			// No transitions, so the control appears in the correct zoom state immediately.
			UpdateVisualState(false);
		}

		/// <summary>
		/// Sets the values of the object properties to the timeline (as needed)
		/// </summary>
		private void UpdateQuickJumpSliderLayout()
		{
			if (_nuiTimeline != null)
			{
				// Every call writes all five targets, whichever property changed. The three
				// ItemsControls also wait for the timeline: if it is not found, they stay unset
				// even when present.
				_nuiTimeline.Duration = this.Duration;
				_nuiTimeline.Markers = this.SegmentMarkers;

				if (_textMarkers != null)
				{
					_textMarkers.ItemsSource = this.TextMarkers;
				}

				if (_favoriteMarkers != null)
				{
					_favoriteMarkers.ItemsSource = this.FavoriteMarkers;
				}

				if (_aggregateFavoriteMarkers != null)
				{
					_aggregateFavoriteMarkers.ItemsSource = this.AggregateFavoriteMarkers;
				}
			}
		}

		#region NuiTimeline Event Handlers

		/// <summary>
		/// Scrubbing while dragging the thumb
		/// </summary>
		private void _nuiTimeline_Scrubbing(object sender, ScrubbingEventArgs e)
		{
			// The event is re-raised with this control as sender and the timeline's own args
			// object, so subscribers see the timeline's values.
			OnScrubbing(e);
		}

		/// <summary>
		/// Scrubbing started while dragging the thumb
		/// </summary>
		private void _nuiTimeline_ScrubbingStarted(object sender, ScrubbingEventArgs e)
		{
			OnScrubbingStarted(e);
		}

		/// <summary>
		/// Scrubbing is complete while dragging the thumb
		/// </summary>
		private void _nuiTimeline_ScrubbingCompleted(object sender, ScrubbingCompletedEventArgs e)
		{
			OnScrubbingCompleted(e);
		}

		#endregion

		/// <summary>
		/// Sets state to ZoomedIn if scrubbing, or ZoomedOut if not.
		/// </summary>
		/// <param name="useTransitions">Whether or not to use transitions when moving to the state.</param>
		private void UpdateVisualState(bool useTransitions)
		{
			// IsScrubbing true gives ZoomedIn, false gives ZoomedOut. The state names must match
			// the ZoomStates group in the template for GoToState to find them.
			VisualStateManager.GoToState(this, IsScrubbing ? STATE_ZoomedIn : STATE_ZoomedOut, useTransitions);
		}
	}
}
