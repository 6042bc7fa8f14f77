using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Xbox.Samples.Video.Common.Helpers;

namespace Microsoft.Xbox.Samples.Video.Controls.ParentalRating
{
    public class ParentalControlledImage : Control
    {
        /// <summary>
        /// VisualStateManager.GoToState looks these names up in the control's template. A name the
        /// template lacks leaves the current state unchanged.
        /// </summary>
        private const string ObfuscateState = "ObfuscateState";
        private const string VisibleState = "VisibleState";

        /// <summary>
        /// Defaults to null, which means no state is chosen until a true or false value arrives.
        /// </summary>
        public static readonly DependencyProperty IsBlockedProperty = DependencyProperty.Register("IsBlocked", typeof(bool?), typeof(ParentalControlledImage), new PropertyMetadata(null, OnIsBlockedPropertyChanged));
        
        public ParentalControlledImage()
        {
            this.DefaultStyleKey = typeof(ParentalControlledImage);
            Loaded += ParentalControlledImage_Loaded;
            Unloaded += ParentalControlledImage_Unloaded;
        }

        /// <summary>
        /// True from an unload that cleared a bitmap until the next LoadNewImage. Both Loaded and
        /// the retry timer check it.
        /// </summary>
        private bool NulledUriSource = false;

        void ParentalControlledImage_Loaded(object sender, RoutedEventArgs e)
        {
            // If it is set to null then go update the binding so that we can refresh
            BitmapImage bi = this.ThumbnailSource as BitmapImage;
            // Reloads only when an unload actually cleared a bitmap and a Uri is still set. The
            // handler uses only the sender, so empty event args are enough.
            if (bi != null && NulledUriSource == true && this.Thumbnail != null)
            {
                ParentalControlledImage.ThumbnailPropertyChanged(this, new DependencyPropertyChangedEventArgs());
            }
        }

        void ParentalControlledImage_Unloaded(object sender, RoutedEventArgs e)
        {
            //If its attached to an image, set the uri to null because we want to unhook the work done to rehook strems
            BitmapImage bi = this.ThumbnailSource as BitmapImage;
            if (bi != null)
            {
                // Clearing UriSource detaches the bitmap from its address while the control is out
                // of the tree.
                bi.UriSource = null;
                NulledUriSource = true;
            }
        }

        public override void OnApplyTemplate()
        {
            // IsBlocked may have been set before the template existed, so the state is applied
            // again once the template is in place.
            SetState();
            base.OnApplyTemplate();
        }

        private static void OnIsBlockedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change to null is ignored, so clearing IsBlocked leaves the last visual state
            // showing.
            if (e.NewValue != e.OldValue && e.NewValue != null)
            {
                ParentalControlledImage p = d as ParentalControlledImage;
                p.SetState();
            }
        }

        private void SetState()
        {
            // With IsBlocked null, no transition is made.
            if (IsBlocked.HasValue)
            {
                string newState = VisibleState;

                if (IsBlocked.Value == true)
                {
                    newState = ParentalControlledImage.ObfuscateState;
                }

                // The transition runs later on the dispatcher, not within the property change or
                // image callback that requested it.
                DispatcherHelper.BeginInvoke(() =>
                {
                    VisualStateManager.GoToState(this, newState, true);
                });

            }
        }

        public bool? IsBlocked
        {
            get
            {
                return (bool?)GetValue(IsBlockedProperty);
            }

            set { SetValue(IsBlockedProperty, value); }
        } 
        

        #region Thumbnail
        /// <summary>
        /// Besides firing on property changes, this public static handler is also called directly
        /// from Loaded, with empty args.
        /// </summary>
        public static DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(Uri), typeof(ParentalControlledImage), new PropertyMetadata(ThumbnailPropertyChanged));

        public static void ThumbnailPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ParentalControlledImage me = sender as ParentalControlledImage;
            if (me != null)
            {
                me.LoadNewImage();
            }
        }

        private void LoadNewImage()
        {
            RequestImage(this.Thumbnail);
            // Clearing the flag after a fresh request lets failure retries run again.
            NulledUriSource = false;
        }


        private static void ReRequestImage(ParentalControlledImage image, Uri imageUri)
        {
            image.RequestImage(imageUri);
        }

        private void RequestImage(Uri imageToLoad)
        {
            // No address clears the image.
            if (imageToLoad == null)
            {
                this.ThumbnailSource = null;
                return;
            }

            // The two creation options defer decoding and move it to a background thread.
            BitmapImage imageSource = new BitmapImage(imageToLoad);

            imageSource.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation;

            // Download and decode failures both lead to the same delayed retry; their event args
            // are discarded.
            imageSource.DownloadFailed += (sender, e) => offthreadImage_ImageFailed(sender, null);
            imageSource.DecodeFailed += (sender, e) => offthreadImage_ImageFailed(sender, null);
            // When the download completes, the parental state is applied again.
            imageSource.DownloadCompleted += (sender, e) => offthreadImage_ImageOpened(sender, null);

            // Fix up the old bitmap so that it won't redownload
            BitmapImage oldBitmap = ThumbnailSource as BitmapImage;
            // The previous bitmap's UriSource is cleared before it is replaced.
            if (oldBitmap != null && oldBitmap.UriSource != null)
            {
                oldBitmap.UriSource = null;
            }

            // Setting ThumbnailSource to the new bitmap replaces the previous source.
            this.ThumbnailSource = imageSource;
        }


        void offthreadImage_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Now update the parental control
            this.SetState();
        }

        void offthreadImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Retries after six seconds with the current Thumbnail, so a Uri changed in the
            // meantime is used; this repeats on every failure while the control is loaded, and
            // Loaded requests the image again after an unload.
            DispatcherTimerHelper.On(TimeSpan.FromMilliseconds(6*1000), () =>
                {
                    // The flag is read when the timer fires, not when the retry was scheduled, so
                    // an unload in between cancels the retry.
                    if (!this.NulledUriSource)
                    {
                        ParentalControlledImage.ReRequestImage(this, this.Thumbnail);
                    }
                });
        }

        public Uri Thumbnail
        {
            get { return (Uri)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }


        #endregion

        #region Thumbnail Source
        public static DependencyProperty ThumbnailSourceProperty = DependencyProperty.Register("ThumbnailSource", typeof(ImageSource), typeof(ParentalControlledImage), new PropertyMetadata(null));

        /// <summary>
        /// Holds null when Thumbnail is null. Otherwise it holds the BitmapImage built by
        /// RequestImage.
        /// </summary>
        public ImageSource ThumbnailSource
        {
            get
            {
                return (ImageSource)GetValue(ThumbnailSourceProperty);
            }
            set
            {
                SetValue(ThumbnailSourceProperty, value);
            }
        }
        #endregion
    }
}
