/*
 * Declares the bar's bindable Title, Subtitle and ButtonVisibility properties and fetches its
 * template parts. It turns clicks on the back, home and search buttons into the bar's own click
 * events, with the bar as sender. OnApplyTemplate stores each part in a field, and the field stays
 * null if the template lacks that part. The title text is fitted with an ellipsis once it has
 * loaded and again on each resize of its row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Controls.EllipsisTextBlock;

namespace Microsoft.Xbox.Samples.Video.Controls.MasterPage
{
    public partial class TopMasterPageBar : Control
    {
        /// <summary>
        /// No change callback is registered, so setting Title does not by itself re-run truncation.
        /// Truncation runs only on title load and on title row resizes.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TopMasterPageBar), new PropertyMetadata(null));

        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(TopMasterPageBar), new PropertyMetadata(null));

        /// <summary>
        /// The Visible default is overwritten on Loaded by UpdateVisibility, based on the current
        /// input modality.
        /// </summary>
        public static readonly DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register("ButtonVisibility", typeof(Visibility), typeof(TopMasterPageBar), new PropertyMetadata(Visibility.Visible));

        #region Define Events

        // Back Button
        public event EventHandler<RoutedEventArgs> BackButtonClick;
        private void RaiseBackButtonClick(RoutedEventArgs e)
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot lead to a null invocation. The button's own
            // event args are passed through unchanged.
            var handler = BackButtonClick;
            if (handler != null) handler(this, e);
        }

        // Home Button
        public event EventHandler<RoutedEventArgs> HomeButtonClick;
        private void RaiseHomeButtonClick(RoutedEventArgs e)
        {
            // Same copy-then-invoke pattern as the back button event.
            var handler = HomeButtonClick;
            if (handler != null) handler(this, e);
        }

        // Search Button
        public event EventHandler<RoutedEventArgs> SearchButtonClick;
        private void RaiseSearchButtonClick(RoutedEventArgs e)
        {
            // Same copy-then-invoke pattern as the back button event.
            var handler = SearchButtonClick;
            if (handler != null) handler(this, e);
        }
        #endregion

        #region Contained UI Element Members
        // Buttons
        private ButtonBase backButton;
        /// <summary>
        /// Each part field stays null when the applied template has no element of that name and
        /// type.
        /// </summary>
        private ButtonBase homeButton;
        private ButtonBase searchButton;

        // Title text
        private Grid titleRow;
        private TextBlock titleText;
        /// <summary>
        /// Set only by OnTitleLoaded. SetTitleTruncation does nothing until this is true.
        /// </summary>
        private bool titleLoaded = false;

        /// <summary>
        /// Returns null until OnApplyTemplate has found a TextBlock named PageTitle.
        /// </summary>
        public TextBlock TitleText
        {
            get
            {
                return titleText;
            }
        }
        #endregion

        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Back button
            backButton = this.GetTemplateChild("BackButton") as ButtonBase;
            if (backButton != null)
            {
                // The lambda drops the button as sender, so subscribers to BackButtonClick receive
                // the bar as sender.
                backButton.Click += (s, args) =>
                {
                    RaiseBackButtonClick(args);
                };
                // BackButtonGotFocus, in the input partial, redirects focus when the modality is
                // not gamepad.
                backButton.GotFocus += BackButtonGotFocus;
            }

            // Home button
            homeButton = this.GetTemplateChild("HomeButton") as ButtonBase;
            if (homeButton != null)
            {
                homeButton.Click += (s, args) =>
                {
                    RaiseHomeButtonClick(args);
                };
            }

            // Search button
            searchButton = this.GetTemplateChild("SearchButton") as ButtonBase;
            if (searchButton != null)
            {
                searchButton.Click += (s, args) =>
                {
                    RaiseSearchButtonClick(args);
                };
            }

            // Title Text
            this.titleRow = this.GetTemplateChild("PageTitleRow") as Grid;
            if (titleRow != null)
            {
                // Every change in row width re-runs truncation, so the title is refitted to the
                // new width.
                titleRow.SizeChanged += new SizeChangedEventHandler(OnTitleRowSizeChanged);
            }
            this.titleText = this.GetTemplateChild("PageTitle") as TextBlock;
            if (titleText != null)
            {
                // Truncation cannot run before the title has loaded, so it is first triggered from
                // here.
                titleText.Loaded += OnTitleLoaded;
            }

            // The base call comes after all parts have been fetched and wired.
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Called when [title row size changed].
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event details</param>
        private void OnTitleRowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the available width from the row's new ActualWidth.
            SetTitleTruncation();
        }

        /// <summary>
        /// Sets the title truncation.
        /// </summary>
        private void OnTitleLoaded(object sender, RoutedEventArgs e)
        {
            // The flag must be set before the call, otherwise the guard in SetTitleTruncation
            // skips the work.
            titleLoaded = true;
            SetTitleTruncation();
        }

        /// <summary>
        /// Sets the title truncation.
        /// </summary>
        private void SetTitleTruncation()
        {
            // Guard against resizing events before the title text has been loaded, otherwise the titleText won't
            // have the correct text height.
            if (titleLoaded && titleRow.ActualWidth > 0 && titleText.ActualWidth > 0)
            {
                // The title gets the row width minus this padding. For a 1280-wide row,
                // AvailableWidth is 1280 - 185 = 1095, and AvailableHeight is fixed at 90.
                const double TitlePadding = 185;
                // Each call builds a fresh behavior from the current limits and attaches it to
                // titleText.
                EllipsisTextBlockBehavior behavior = new EllipsisTextBlockBehavior();
                behavior.AvailableHeight = 90d;
                behavior.AvailableWidth = titleRow.ActualWidth - TitlePadding;
                behavior.Attach(titleText);
            }
        }

        /// <summary>
        /// The getter reads through `as string`, so a non-string value yields null.
        /// </summary>
        public string Title
        {
            get
            {
                return GetValue(TitleProperty) as string;
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Subtitle
        {
            get
            {
                return GetValue(SubtitleProperty) as string;
            }

            set
            {
                SetValue(SubtitleProperty, value);
            }
        }

        /// <summary>
        /// The getter unboxes directly, since the property is registered with a Visibility default.
        /// </summary>
        public Visibility ButtonVisibility
        {
            get { return (Visibility)GetValue(ButtonVisibilityProperty);  }
            set { SetValue(ButtonVisibilityProperty, value);  }
        }
    }
}
