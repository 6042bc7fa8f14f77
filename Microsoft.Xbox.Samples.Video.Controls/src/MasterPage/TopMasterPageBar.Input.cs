/*
 * Keeps the bar's buttons in step with the current input modality and steers focus within the bar.
 * While the bar is loaded, it follows Kinect.InputModalityChanged and sets ButtonVisibility to
 * Visible under Gamepad and to Collapsed under any other modality. The subscription is removed on
 * unload. When the bar itself takes focus, it passes focus to the back button. When the back
 * button gets focus outside gamepad modality, focus goes to the start-focus element of the
 * enclosing Page. Both focus paths depend on the backButton field that OnApplyTemplate fills in.
 */
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Controls.EllipsisTextBlock;
using Microsoft.Xbox.Samples.Video.Controls.GamePad;
using System.Windows;
using Microsoft.Xbox.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Microsoft.Xbox.Samples.Video.Controls.MasterPage
{
    [TemplatePart(Name = "BackButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "HomeButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "SearchButton", Type = typeof(ButtonBase))]
    public partial class TopMasterPageBar : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopMasterPageBar" /> class.
        /// </summary>
        public TopMasterPageBar()
        {
            // The default style keyed by this type supplies the template parts that
            // OnApplyTemplate looks up by name.
            this.DefaultStyleKey = typeof(TopMasterPageBar);       
            this.GotFocus += this.TopMasterPageBar_GotFocus;
            this.Loaded += this.TopMasterPageBar_Loaded;
            this.Unloaded += this.TopMasterPageBar_Unloaded;
        }

        private void TopMasterPageBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and unsubscribing on Unloaded means the static Kinect event
            // holds no handler while the bar is out of the tree. UpdateVisibility then catches up
            // with any modality change that happened while the bar was unloaded.
            Kinect.InputModalityChanged += Kinect_InputModalityChanged;
            UpdateVisibility();
        }

        private void TopMasterPageBar_Unloaded(object sender, RoutedEventArgs e)
        {
            Kinect.InputModalityChanged -= Kinect_InputModalityChanged;
        }

        private void Kinect_InputModalityChanged(object sender, InputModalityChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Only Gamepad shows the buttons; every other modality value falls to the else branch.
            if (Kinect.CurrentInputModality == InputModality.Gamepad)
            {
                ButtonVisibility = Visibility.Visible;
            }
            else
            {
                ButtonVisibility = Visibility.Collapsed;
            }
        }

        private void BackButtonGotFocus(object sender, RoutedEventArgs e)
        {
            // Under gamepad, the back button is a normal focus target. Under any other modality,
            // where ButtonVisibility is Collapsed, focus that lands here is handed to the page's
            // start element instead.
            if (Kinect.CurrentInputModality != InputModality.Gamepad)
            {
                // If the back button has no ancestor Page, nothing happens and focus stays on the
                // button.
                var parentPage = VisualTreeQueryHelper.FindParentOfType<Page>(backButton);
                if (parentPage != null)
                {
                    GamePadFocusManager.SetFocusOnStartFocus(parentPage);
                }
            }
        }

        /// <summary>
        /// Moves focus to the back button when the bar itself receives focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void TopMasterPageBar_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is a routed event, so it also arrives when a child such as the home button
            // takes focus. Checking that the focused element is the bar itself keeps focus from
            // being pulled back to the back button in that case.
            if (backButton != null && FocusManager.GetFocusedElement() == this)
            {
                backButton.Focus();
            }
        }

    }
}
