// Stand-ins for the console SDK's controls that only the UI controls use: the Kinect timeline and
// its markers, the voice host contract and the thumbstick input.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Xbox.Controls
{
    /// <summary>
    /// The timeline a Kinect user scrubs with a hand. Its template belongs to the console; here it
    /// holds the values and raises the scrubbing events it is given.
    /// </summary>
    public class NuiTimeline : Control
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(NuiTimeline), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty TimelineBaseWidthProperty = DependencyProperty.Register("TimelineBaseWidth", typeof(double), typeof(NuiTimeline), new PropertyMetadata(0.0));
        public static readonly DependencyProperty IsScrubbingProperty = DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(NuiTimeline), new PropertyMetadata(false));

        public ObservableCollection<NuiTimelineMarker> Markers { get; set; }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public double TimelineBaseWidth
        {
            get { return (double)GetValue(TimelineBaseWidthProperty); }
            set { SetValue(TimelineBaseWidthProperty, value); }
        }

        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            private set { SetValue(IsScrubbingProperty, value); }
        }

        public event EventHandler<ScrubbingEventArgs> ScrubbingStarted;

        public event EventHandler<ScrubbingEventArgs> Scrubbing;

        public event EventHandler<ScrubbingCompletedEventArgs> ScrubbingCompleted;

        /// <summary>
        /// The hand moved the timeline to the position: starts scrubbing or goes on with it.
        /// </summary>
        public void Scrub(TimeSpan position)
        {
            if (!IsScrubbing)
            {
                IsScrubbing = true;
                ScrubbingStarted?.Invoke(this, new ScrubbingEventArgs(position));
            }
            Scrubbing?.Invoke(this, new ScrubbingEventArgs(position));
        }

        /// <summary>
        /// The hand let go at the position.
        /// </summary>
        public void CompleteScrubbing(TimeSpan position)
        {
            IsScrubbing = false;
            ScrubbingCompleted?.Invoke(this, new ScrubbingCompletedEventArgs(position));
        }
    }

    public class NuiTimelineMarker : Control
    {
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(NuiTimelineMarker), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty IsSnappableProperty = DependencyProperty.Register("IsSnappable", typeof(bool), typeof(NuiTimelineMarker), new PropertyMetadata(true));

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// Whether the thumb is pulled to the marker's time.
        /// </summary>
        public bool IsSnappable
        {
            get { return (bool)GetValue(IsSnappableProperty); }
            set { SetValue(IsSnappableProperty, value); }
        }
    }

    /// <summary>
    /// A marker of a chapter, or of a favourite place, on the timeline.
    /// </summary>
    public class ChapterMarker : NuiTimelineMarker
    {
    }

    public class ScrubbingEventArgs : EventArgs
    {
        public ScrubbingEventArgs(TimeSpan position)
        {
            Position = position;
        }

        public TimeSpan Position { get; private set; }
    }

    public class ScrubbingCompletedEventArgs : EventArgs
    {
        public ScrubbingCompletedEventArgs(TimeSpan position)
        {
            Position = position;
        }

        public TimeSpan Position { get; private set; }
    }

    /// <summary>
    /// An element that hosts voice targets and says whether one of them is active.
    /// </summary>
    public interface IVuiElementHost
    {
        bool IsElementVuiActive(DependencyObject element, IList<DependencyObject> parentPath, int iHost);
    }

    public enum GamePadSide { Left, Right }

    public class GamePadThumbStickMovedEventArgs : RoutedEventArgs
    {
        public GamePadThumbStickMovedEventArgs(GamePadSide side, double xPosition) : base(GamePadEvents.GamePadThumbStickMovedEvent)
        {
            Side = side;
            XPosition = xPosition;
        }

        public GamePadSide Side { get; private set; }

        public double XPosition { get; private set; }
    }

    /// <summary>
    /// The console's gamepad events on elements, which WPF's UIElement lacks, as routed events.
    /// </summary>
    public static class GamePadEvents
    {
        public static readonly RoutedEvent GamePadThumbStickMovedEvent = EventManager.RegisterRoutedEvent(
            "GamePadThumbStickMoved", RoutingStrategy.Bubble, typeof(EventHandler<GamePadThumbStickMovedEventArgs>), typeof(GamePadEvents));
    }
}

namespace Expression.Samples.Interactivity.DataHelpers
{
    /// <summary>
    /// Watches the value of a binding on an element and tells its owner when it changes. The
    /// binding is set on the element itself, through an attached property of this listener's
    /// own, so that it resolves as it would on the element.
    /// </summary>
    public class BindingListener
    {
        public delegate void ChangedHandler(object sender, BindingChangedEventArgs e);

        private static int count;

        private readonly DependencyProperty valueProperty;
        private System.Windows.Data.Binding binding;
        private FrameworkElement element;

        public BindingListener(object owner, ChangedHandler changedHandler)
        {
            valueProperty = DependencyProperty.RegisterAttached(
                "BindingListenerValue" + System.Threading.Interlocked.Increment(ref count), typeof(object), typeof(BindingListener),
                new PropertyMetadata(null, (d, e) => changedHandler(this, new BindingChangedEventArgs(e))));
        }

        public System.Windows.Data.Binding Binding
        {
            get { return binding; }
            set { binding = value; Attach(); }
        }

        public FrameworkElement Element
        {
            get
            {
                return element;
            }
            set
            {
                if (element != null)
                {
                    System.Windows.Data.BindingOperations.ClearBinding(element, valueProperty);
                }
                element = value;
                Attach();
            }
        }

        private void Attach()
        {
            if (binding != null && element != null)
            {
                element.SetBinding(valueProperty, binding);
            }
        }
    }

    public class BindingChangedEventArgs : EventArgs
    {
        public BindingChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            EventArgs = e;
        }

        public DependencyPropertyChangedEventArgs EventArgs { get; private set; }
    }
}
