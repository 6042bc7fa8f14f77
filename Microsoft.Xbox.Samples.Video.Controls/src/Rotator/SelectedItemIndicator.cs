/*
 * A control that shows one of two named visual states, "IndicatorOn" or "IndicatorOff", according
 * to its boolean IsSelected dependency property. Each change to IsSelected goes through the change
 * callback into GoToState. OnApplyTemplate applies the current value again once the template parts
 * exist. ItemsSource and ItemTemplate are stored as dependency properties alongside it.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Xbox.Samples.Video.Controls.Rotator
{
    /// <summary>
    /// Shows an on or off visual state from IsSelected.
    /// </summary>
    public class SelectedItemIndicator : Control
    {
        public SelectedItemIndicator()
        {
            // Keys the default style to this type, so the control picks up the template that
            // defines the two visual states GoToState switches between.
            this.DefaultStyleKey = typeof(SelectedItemIndicator);
        }

        public IList ItemsSource
        {
            // Unset values come back as the registered default, null.
            get { return GetValue(ItemsSourceProperty) as IList; }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList), typeof(SelectedItemIndicator), new PropertyMetadata(default(IList), OnItemsSourcePropertyChanged));

        /// <summary>
        /// Changing ItemsSource has no visible effect.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectedItemIndicator indicator = d as SelectedItemIndicator;
            if (indicator != null)
            {
                
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return GetValue(ItemTemplateProperty) as DataTemplate; }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(SelectedItemIndicator), new PropertyMetadata(default(DataTemplate), OnItemTemplatePropertyChanged));

        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectedItemIndicator indicator = d as SelectedItemIndicator;
            if (indicator != null)
            {
                
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // States set before the template existed had nothing to act on, so the current value
            // is applied again once the template is in place.
            GoToState(this, IsSelected);
        }

        #region visual state
        /// <summary>
        /// These strings must match VisualState names in the control's template; if a name is
        /// missing, VisualStateManager leaves the current state as it is.
        /// </summary>
        private const string IsOnState = "IndicatorOn";
	    private const string IsOffState = "IndicatorOff";

        /// <summary>
        /// Maps the flag to a state name, for example true gives "IndicatorOn" and false gives
        /// "IndicatorOff".
        /// </summary>
        private static void GoToState(SelectedItemIndicator indicator, bool isOn)
	    {
		    string stateName = string.Empty;
		    if (isOn)
		    {
			    stateName = IsOnState;
		    }
		    else
		    {
			    stateName = IsOffState;
		    }
		    // Switches without transitions, so the state changes immediately.
		    VisualStateManager.GoToState(indicator, stateName, false);
	    }
        #endregion visual state

        /// <summary>
        /// Defaults to false, and the change callback does not run for that default, so
        /// IndicatorOff is first applied from OnApplyTemplate.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SelectedItemIndicator), new PropertyMetadata(default(bool), OnIsSelectedPropertyChanged));

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectedItemIndicator indicator = d as SelectedItemIndicator;
            // NewValue can be cast without a check because the property is registered as bool.
            bool value = (bool)e.NewValue;
            if (indicator == null)
            {
                return;
            }
            // Before the template is applied this call has no visual parts to update;
            // OnApplyTemplate catches that case.
            GoToState(indicator, value);
        }
    }
}
