/*
 * Shows a back button only while the Kinect input modality is Focus, and hides and disables it
 * otherwise. Visibility is recomputed when the control loads, when its template is applied and on
 * each modality change. The modality event is subscribed only between Loaded and Unloaded. When
 * the button shows, the focused control is remembered. When it hides and focus has moved away from
 * that control, gamepad focus returns to the start focus of the enclosing Page. Clicking the
 * templated ExitButton runs OnClickCommand if one is set, otherwise a NavigateBackMessage is
 * broadcast.
 */
namespace Microsoft.Xbox.Samples.Video.Controls.NuiBack
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Microsoft.Xbox.Input;
    using Microsoft.Xbox.Samples.Video.Services.Messages;
    using Microsoft.Xbox.Samples.Video.Common.Helpers;
    using Microsoft.Xbox.Samples.Video.Controls.GamePad;

    /// <summary>
    /// A NUI Back Button control.
    /// </summary>
    [TemplatePart(Name = "ExitButton", Type = typeof(ButtonBase))]
    public class NuiBackButton : Control
    {
        /// <summary>
        /// Control that was focused when the button last became visible; it is compared against the
        /// current focus when the button hides.
        /// </summary>
        private Control _prevFocus;
        private Button exitButton;

        /// <summary>
        /// Initializes a new instance of the NuiBackButton class.
        /// </summary>
        public NuiBackButton()
        {
            this.Loaded += this.NuiBackButton_Loaded;
            this.Unloaded += this.NuiBackButton_Unloaded;
            this.GotFocus += NuiBackButton_GotFocus;
            this.DefaultStyleKey = typeof(NuiBackButton);
        }

        /// <summary>
        /// When focus lands on this control itself rather than on a child, it is passed to the exit
        /// button so the gamepad selects something clickable.
        /// </summary>
        private void NuiBackButton_GotFocus(object sender, RoutedEventArgs e)
        {
            if (exitButton != null && FocusManager.GetFocusedElement() == this)
            {
                this.exitButton.Focus();
            }
        }

        private void NuiBackButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // unregister on unload
            Kinect.InputModalityChanged -= this.Kinect_InputModalityChanged;
        }

        private void NuiBackButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Visibility is set before subscribing, so the control matches the current modality
            // even if no change event follows.
            this.UpdateVisibility();
            Kinect.InputModalityChanged += this.Kinect_InputModalityChanged;
        }

        private void Kinect_InputModalityChanged(object sender, InputModalityChangedEventArgs e)
        {
            this.UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // For example, any modality other than Focus gives false: this control and the exit
            // button are both disabled and ButtonVisibility becomes Collapsed.
            bool isVisible = Kinect.CurrentInputModality == InputModality.Focus;
            this.IsEnabled = isVisible;

            // Set extra IsEnabled property on child button so it won't be
            // selectable when hidden
            if (this.exitButton != null)
            {
                this.exitButton.IsEnabled = isVisible;
            }

            if (isVisible)
            {
                // remember the previously focused control
                _prevFocus = FocusManager.GetFocusedElement() as Control;
                this.ButtonVisibility = Visibility.Visible;
            }
            else
            {
                // restore focus
                if (_prevFocus != FocusManager.GetFocusedElement())
                {
                    // The enclosing Page is looked up from the exit button, and that page's
                    // gamepad start focus receives focus.
                    var parentPage = VisualTreeQueryHelper.FindParentOfType<Page>(exitButton);

                    if(parentPage != null)
                    {
                        GamePadFocusManager.SetFocusOnStartFocus(parentPage);
                    }
                }

                this.ButtonVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Dependency property for Button Visibility.
        /// </summary>
        public static readonly DependencyProperty ButtonVisibilityProperty =
            DependencyProperty.Register("ButtonVisibility", typeof(Visibility),
            typeof(NuiBackButton), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Gets or sets the back button visibility.
        /// </summary>
        public Visibility ButtonVisibility
        {
            get { return (Visibility)GetValue(ButtonVisibilityProperty); }

            // Only UpdateVisibility sets this, and the registered default is Collapsed until the
            // first update.
            private set { SetValue(ButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Dependency property for OnClickCommand.
        /// Override the default navigation.
        /// </summary>
        public static readonly DependencyProperty OnClickCommandProperty =
            DependencyProperty.Register("OnClickCommand",
            typeof(ICommand), typeof(NuiBackButton), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets command to override the default navigation.
        /// </summary>
        public ICommand OnClickCommand
        {
            get { return (ICommand)GetValue(OnClickCommandProperty); }
            set { SetValue(OnClickCommandProperty, value); }
        }

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A template part that is not a Button leaves exitButton null, so no click handler is
            // attached and focus is not forwarded.
            this.exitButton = GetTemplateChild("ExitButton") as Button;

            if (this.exitButton != null)
            {
                this.exitButton.Click += this.ExitButton_Click;

                this.exitButton.IsMagnetic = true;
            }

            // This runs again here because Loaded may have run before the template existed, which
            // leaves the new exit button's IsEnabled out of step with the modality.
            this.UpdateVisibility();

            base.OnApplyTemplate();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // A set command is executed with a null parameter and replaces the default back
            // navigation.
            if (this.OnClickCommand != null)
            {
                this.OnClickCommand.Execute(null);
            }
            else
            {
                // default implementation
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                    new NavigateBackMessage());
            }
        }
    }
}
