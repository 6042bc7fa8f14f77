using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Windows;
using System.Windows.Resources;

namespace Microsoft.Xbox.Samples.Video.Services.Sound
{
    /// <summary>
    /// Plays the back-navigation sound; the effect is loaded lazily on first play.
    /// </summary>
    public class SoundService : IAppService, ISoundService
    {
        private SoundEffect buttonBackSound;

        /// <summary>
        /// Sound handling should be transparent to Presentation Model, MVVM layers.
        /// The sound effect is loaded on first use.
        /// </summary>
        public SoundService()
        {
        }

        public void StartService()        
        {    
        }

        /// <summary>
        /// The field is cleared after disposal, so a later play loads the effect again.
        /// </summary>
        public void StopService()
        {
            if (null != this.buttonBackSound)
            {
                this.buttonBackSound.Dispose();
                this.buttonBackSound = null;
            }
        }


        private readonly Uri buttonBackUri = Media.Sounds.DefaultButtonBackUri;

        /// <summary>
        /// Sets the back button click sound on the given element.
        /// </summary>
        /// <param name="element"></param>
        public void SetBackSound(UIElement element)
        {
            if (null != element)
            {
                Xbox.Media.Sounds.SetButtonClickUri(element, this.buttonBackUri);
            }
        }

        public void SetExitButtonSound(UIElement element)
        {
            if(null != element)
            {
                // A null URI turns off the click sound for the element.
                Xbox.Media.Sounds.SetButtonClickUri(element, null);
            }
        }

        /// <summary>
        /// Plays the default Content control button back sound.
        /// </summary>
        public void PlayNavigateBackSound()
        {
            Initialize();

            if (this.buttonBackSound != null)
            {
                this.buttonBackSound.Play();
            }
        }

        /// <summary>
        /// Allows callers to play the button back sound asynchronously and be notified of the sound completing.
        /// This is to avoid app-specific dependencies from being dragged into the services layer to
        /// perform trvial niceties associated with Xbox integration.
        /// </summary>
        public void PlayNavigateBackSound(Action callback)
        {
            Initialize();

            if (null != this.buttonBackSound)
            {
                this.buttonBackSound.Play();

                // The callback fires after the sound's duration on a dispatcher timer. If no sound
                // loaded, it runs immediately and synchronously.
                if (null != callback)
                {
                    DispatcherTimerHelper.On(this.buttonBackSound.Duration, callback);
                }
            }
            else if (null != callback)
            {
                callback();
            }
        }

        private void Initialize()
        {
            if (null == this.buttonBackSound)
            {
                StreamResourceInfo info = null;

                // If loading throws, the exception propagates and the field stays null, so the
                // next call tries again. The stream is disposed in every case.
                try
                {
                    info = Application.GetResourceStream(this.buttonBackUri);
                    this.buttonBackSound = SoundEffect.FromStream(info.Stream);
                }
                finally
                {
                    if (null != info && null != info.Stream)
                    {
                        info.Stream.Dispose();
                    }
                }
            }
        }
    }
}
