// Stand-ins for the Silverlight and console members that WPF's classes lack, as C# 14 extension
// members, so the lines that use them stay as they were written.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

public static class SilverlightExtensions
{
    private static UIElement rootVisual;

    private static readonly DependencyProperty IsMagneticProperty =
        DependencyProperty.RegisterAttached("IsMagnetic", typeof(bool), typeof(SilverlightExtensions), new PropertyMetadata(false));

    extension(Application application)
    {
        /// <summary>
        /// The application's root visual, the XboxApplicationFrame once the app has set it. As in
        /// Silverlight, setting it shows it: it becomes the content of the main window.
        /// </summary>
        public UIElement RootVisual
        {
            get
            {
                return rootVisual;
            }
            set
            {
                rootVisual = value;
                if (application.MainWindow == null)
                {
                    application.MainWindow = new Window();
                }
                application.MainWindow.Content = value;
                application.MainWindow.Show();
            }
        }
    }

    extension(FocusManager)
    {
        /// <summary>
        /// The element that has keyboard focus.
        /// </summary>
        public static object GetFocusedElement()
        {
            return Keyboard.FocusedElement;
        }
    }

    extension(Page page)
    {
        /// <summary>
        /// The query arguments of the address the page was navigated to.
        /// </summary>
        public NavigationContext NavigationContext
        {
            get
            {
                System.Windows.Navigation.NavigationService service = System.Windows.Navigation.NavigationService.GetNavigationService(page);
                Uri source = (service == null) ? null : service.CurrentSource;
                string uri = (source == null) ? string.Empty : source.OriginalString;
                string query = (uri.IndexOf('?') < 0) ? string.Empty : uri.Substring(uri.IndexOf('?') + 1);
                return new NavigationContext(query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => (pair.Length > 1) ? Uri.UnescapeDataString(pair[1]) : string.Empty));
            }
        }
    }

    extension(Button button)
    {
        /// <summary>
        /// Whether a Kinect cursor is drawn to the button; kept, nothing here draws one.
        /// </summary>
        public bool IsMagnetic
        {
            get { return (bool)button.GetValue(IsMagneticProperty); }
            set { button.SetValue(IsMagneticProperty, value); }
        }
    }

    extension(BitmapCreateOptions)
    {
        /// <summary>
        /// Decoding on a background thread; WPF has no such option, so it adds nothing.
        /// </summary>
        public static BitmapCreateOptions BackgroundCreation
        {
            get { return BitmapCreateOptions.None; }
        }
    }
}

/// <summary>
/// Kept apart from the WPF-only members above so that code which runs without WPF can ask it.
/// </summary>
public static class DesignerPropertiesExtensions
{
    extension(DesignerProperties)
    {
        /// <summary>
        /// Never in a design tool: this is the running app.
        /// </summary>
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
