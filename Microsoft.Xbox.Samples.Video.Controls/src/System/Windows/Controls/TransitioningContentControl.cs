using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    /// <summary>
    /// Slides between one ContentPresenter per ContentList item by animating each presenter's
    /// TranslateTransform.X, and raises TransitionCompleted when the shared storyboard ends.
    /// </summary>
    public class TransitioningContentControl : Control
    {
        public static readonly DependencyProperty IsTransitioningProperty = DependencyProperty.Register("IsTransitioning", typeof(bool), typeof(TransitioningContentControl), new PropertyMetadata(OnIsTransitioningPropertyChanged));       
        private Grid Panel;
        private Storyboard Sb;
        private const string GridName = "LayoutRoot";
        private const int ClipAdjustment = 2;
        private bool allowIsTransitioningWrite;

        public bool IsTransitioning
        {
            get { return (bool)GetValue(IsTransitioningProperty); }
            // The flag is raised only around this write so the change callback accepts it; the
            // public setter of the dependency property would otherwise let outside code overwrite
            // the value.
            private set { allowIsTransitioningWrite = true; SetValue(IsTransitioningProperty, value); allowIsTransitioningWrite = false; }
        }

        private static void OnIsTransitioningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TransitioningContentControl)d;
            // A write from outside the private setter is undone by writing the old value back
            // through the private setter, which re-enters this callback with the flag set.
            if (!control.allowIsTransitioningWrite)
            {
                control.IsTransitioning = (bool)e.OldValue;
            }
        }

        public event RoutedEventHandler TransitionCompleted;

        public TransitioningContentControl()
        {
            this.DefaultStyleKey = typeof(TransitioningContentControl);
        }

        #region Animation supporting methods

        private ContentPresenter[] PresentationSites;
        private DoubleAnimation[] Animations;
        private int CurrentIndex; // the content index that is currently on the screen
        private int LastIndex; // the last content index received
        /// <summary>
        /// Set to the sign of the last increment, so +1 slides content out to the left and -1
        /// slides it out to the right.
        /// </summary>
        private int Direction = 1; // -1 will support left-to right transitions

        /// <summary>
        /// Called when visual tree changes
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // 1. Re-initialize the layout root grid
            if (this.Panel == null)
            {
                Panel = GetTemplateChild(GridName) as Grid;
                if (Panel == null)
                {
                    return;
                }
            }
            // 2. Force start transitioning if an ContentList has been set
            if (ContentList != null)
            {
                // The template may arrive after ContentList was set, and the list callback returns
                // early while Panel is null, so the presenters are built here instead.
                OnContentListPropertyChanged(this, new DependencyPropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// Returns the currently selected content
        /// </summary>
        public ContentPresenter GetSelectedContent()
        {
            //  1. Use the CurrentIndex to get the right PresentationSite and return the content
            if (null != PresentationSites && PresentationSites.Length > 0)
            {
                // CurrentIndex always refers to an existing presenter because StartTransition
                // rejects indices outside the presenters, and a new list starts again at 0.
                return PresentationSites[CurrentIndex];
            }
            return null;
        }

        /// <summary>
        /// Do the transition
        /// </summary>
        /// <param name="newIndex"></param>
        private void StartTransition(int newIndex)
        {           
            if (PresentationSites != null && PresentationSites.Length > 0)
            {
                // 1. Do the index bounds checking here
                if (newIndex >= this.PresentationSites.Length || newIndex < 0)
                {
                    // Out-of-range indices, including items added to the list after the
                    // presenters were built, are ignored, so the current item and state stay
                    // unchanged.
                    return;
                }
                else if (newIndex == this.CurrentIndex)
                {
                    // Selecting the item already on screen only makes sure it is visible; no
                    // animation runs and IsTransitioning stays unchanged.
                    this.PresentationSites[newIndex].Visibility = Visibility.Visible;
                    return;
                }

                //Set the clipping
                RectangleGeometry clipping = new RectangleGeometry();
                // The panel is clipped to its own bounds so presenters that sit off to the side
                // during the slide are not drawn outside the control.
                clipping.Rect = new Rect(0, 0, this.Panel.ActualWidth, this.Panel.ActualHeight);
                this.Panel.Clip = clipping;

                //Find the interesting sites
                ContentPresenter currentSite = this.PresentationSites[this.CurrentIndex];
                ContentPresenter newSite = this.PresentationSites[newIndex];
                ContentPresenter lastSite = this.PresentationSites[this.LastIndex];

                //Find the interesting animations
                DoubleAnimation oldAnim = this.Animations[this.CurrentIndex];
                DoubleAnimation newAnim = this.Animations[newIndex];
                DoubleAnimation lastAnim = this.Animations[this.LastIndex];

                //Move off based on movement direction indicated
                double currTranslation = (this.PresentationSites[this.CurrentIndex].RenderTransform as TranslateTransform).X;
                double lastTranslation = (this.PresentationSites[this.LastIndex].RenderTransform as TranslateTransform).X;
                //if movement direction is -1, we transition left-to-right
                //+1, and we do right to left
                this.Sb.Stop();

                newSite.Visibility = Visibility.Visible;
                // Only the outgoing, incoming and previous items are shown during the slide; every
                // other presenter is collapsed so stale items cannot appear.
                currentSite.Visibility = Visibility.Visible;
                lastSite.Visibility = Visibility.Visible;
                for (int i = 0; i < PresentationSites.Length; i++)
                {
                    if (i != CurrentIndex && i != newIndex && i != LastIndex)
                        PresentationSites[i].Visibility = Visibility.Collapsed;
                }
                //Old items always transition out the same way...
                oldAnim.From = currTranslation;
                    
                //Out "to"s are always based on the direction
                oldAnim.To = -1 * this.Panel.ActualWidth * Direction;

                //If we're not going back to the item we were at before...
                if (this.LastIndex != newIndex)
                {
                    //The incomings are based on their new relationship to the selection
                    newAnim.From = (this.Panel.ActualWidth + Math.Abs(currTranslation)) * Direction;
                    // The incoming item starts one panel width past the outgoing item's current
                    // offset on the incoming side, so with width 800 and the current item at -100
                    // moving right-to-left it starts at 900.
                    newAnim.To = 0;
                }
                else  //incoming and outgoing use the same animation params since this is a "back" transition
                {
                    // Going back to the previous item resumes from wherever that item currently
                    // sits, which may be partway through an earlier slide.
                    newAnim.From = lastTranslation;
                    newAnim.To = 0;
                }

                //to get to the position 1-away from current, we might have queued up one or more animations to another position
                //we need to contiue the transition from where we are and end back on the current position
                //but we need to skip the duplicated animation
                if (this.LastIndex != newIndex && this.LastIndex != CurrentIndex)
                {
                    lastAnim.From = lastTranslation;
                    // The previous item is pushed two panel widths away so it keeps moving
                    // off-screen past the outgoing item instead of stopping where it was.
                    lastAnim.To = -1 * this.Panel.ActualWidth * Direction * 2;
                }

                // Indices are rotated only after all From/To values are computed, since those
                // depend on the old CurrentIndex and LastIndex.
                this.LastIndex = this.CurrentIndex;
                this.CurrentIndex = newIndex;

                this.IsTransitioning = true;
                //Start!
                this.Sb.Begin();
            }
        }

        /// <summary>
        /// Called when the currently-running transition times out
        /// </summary>
        private void OnTransitionCompleted(object sender, EventArgs e)
        {
            
            // Cleared before the event is raised so handlers see the control as idle.
            this.IsTransitioning = false;
            //Raise event
            if (this.TransitionCompleted != null)
            {
                this.TransitionCompleted(this, new RoutedEventArgs());
            }
            for (int i = 0; i < PresentationSites.Length; i++)
            {
                // After a slide only the current item remains visible.
                PresentationSites[i].Visibility = Visibility.Collapsed;
            }
            PresentationSites[CurrentIndex].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This method sets NewIndex according to the provided increments. It is "meant" for buttons menu and keyboard navigation.
        /// It sets NewIndex to an index which is += increments; and if needed, it may jump to the beginning or the end of the List.
        /// </summary>
        /// <param name="increments"></param>
        /// <returns>the index that is set.</returns>
        public int IncrementDisplayItemBy(int increments)
        {
            // An empty list always yields 0 without starting a transition.
            if (this.ContentList.Count == 0)
            {
                return 0;
            }
            // Throws DivideByZeroException when increments is 0; otherwise gives -1 or +1.
            this.Direction = Math.Abs(increments) / increments;

            int newIndex = this.CurrentIndex + increments;
            if (Math.Abs(newIndex) >= this.ContentList.Count)
            {
                // Wraps large steps, for example with 5 items and CurrentIndex 3, +4 gives 7 then
                // 2.
                newIndex = newIndex % this.ContentList.Count;
            }
            if (newIndex < 0)
            {
                // Negative results wrap to the end, for example 0 - 1 gives -1 then 4 with 5
                // items.
                newIndex += this.ContentList.Count;
            }
            this.NewIndex = newIndex;
            return newIndex;
        }
        #endregion

        #region DepProps

        public IList ContentList
        {
            get { return GetValue(ContentListProperty) as IList; }
            set { SetValue(ContentListProperty, value); }
        }

        public static readonly DependencyProperty ContentListProperty =
            DependencyProperty.Register("ContentList", typeof(IList), typeof(TransitioningContentControl), new PropertyMetadata(default(IList), OnContentListPropertyChanged));

        private static void OnContentListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitioningContentControl control = d as TransitioningContentControl;
            if (control == null) return;
            if (control.Panel == null || control.ContentList == null) return;

            XboxApplicationFrame xboxApplicationFrame = VisualTreeQueryHelper.FindParentOfType<XboxApplicationFrame>(control);
            // Nothing is built until the control is inside an XboxApplicationFrame;
            // OnApplyTemplate retries later.
            if (xboxApplicationFrame == null) return;

            control.Panel.Children.Clear();

            //1. Prepare animation Storyboard
            control.Sb = new System.Windows.Media.Animation.Storyboard();
            // A new storyboard is created each time the list changes, and the old one's handler is
            // not detached.
            control.Sb.Completed += new EventHandler(control.OnTransitionCompleted);

            // 2. Prepare enough stuff for each presentation sites
            control.PresentationSites = new ContentPresenter[control.ContentList.Count];
            control.Animations = new DoubleAnimation[control.ContentList.Count];

            int i = 0;
            foreach (var content in control.ContentList)
            {
                control.PresentationSites[i] = new ContentPresenter();
                control.PresentationSites[i].HorizontalAlignment = control.HorizontalAlignment;
                control.PresentationSites[i].VerticalAlignment = control.VerticalAlignment;
                control.PresentationSites[i].ContentTemplate = control.ContentTemplate;
                control.PresentationSites[i].Content = content;

                control.PresentationSites[i].Visibility = Visibility.Visible;
                control.PresentationSites[i].RenderTransform = new TranslateTransform();
                RectangleGeometry clip = new RectangleGeometry();
                double width = control.Panel.ActualWidth - ClipAdjustment;
                // Each presenter is clipped ClipAdjustment pixels in from the left edge; the width
                // is floored at 0 for panels not yet measured.
                clip.Rect = new Rect(ClipAdjustment, 0, width > 0 ? width : 0, control.Panel.ActualHeight);
                control.PresentationSites[i].Clip = clip;

                control.Animations[i] = new DoubleAnimation();
                control.Animations[i].Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                // One second with a steep ease-out, so most of the movement happens at the start.
                control.Animations[i].EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 8 };

                Storyboard.SetTarget(control.Animations[i], control.PresentationSites[i].RenderTransform as TranslateTransform);
                Storyboard.SetTargetProperty(control.Animations[i], new PropertyPath("X"));
                control.Sb.Children.Add(control.Animations[i]);
                i++;
            }

            // 3. Add PresentationSites to Panel
            for (i = control.PresentationSites.Length - 1; i >= 0; i--)
            {
                // Added in reverse so item 0 is added last and is drawn on top.
                control.Panel.Children.Add(control.PresentationSites[i]);
            }

            //5. Do animating (transition)
            // The indices of the earlier list may lie past the end of this one.
            control.CurrentIndex = 0;
            control.LastIndex = 0;
            control.StartTransition(0);
        }

        private int _newIndex;
        public int NewIndex 
        {
            get
            {
                return _newIndex;
            }
            set
            {
                _newIndex = value;
                // Every assignment starts a transition, including assigning the same value.
                StartTransition(value);
            }        
        }

        private DataTemplate _contentTemplate;
        public DataTemplate ContentTemplate
        {
            get
            {
                return _contentTemplate;
            }
            set
            {
                // Applied only when presenters are built, so set this before ContentList or before
                // the template is applied.
                _contentTemplate = value;
            }
        }
        #endregion
    }
}
