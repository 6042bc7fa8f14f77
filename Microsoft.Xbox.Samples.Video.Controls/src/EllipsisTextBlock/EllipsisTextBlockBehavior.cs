/*
 * Fits a TextBlock's text into a width and height by adding words one at a time. At the first word
 * that overflows, it cuts that word letter by letter and appends a localized ellipsis. The word
 * list comes from one of two places: the TextBlock's fixed text, captured when the behavior is
 * attached, or a BindingListener that follows the Text binding. Each new list runs UpdateText. The
 * text is also refitted on Loaded, on changes to AvailableWidth or AvailableHeight, and on the
 * parent's SizeChanged when ConstrainToParentBounds is true; in that last mode the parent's actual
 * size overwrites both limits.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Expression.Samples.Interactivity.DataHelpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;
using System.Windows.Interactivity;

namespace Microsoft.Xbox.Samples.Video.Controls.EllipsisTextBlock
{
	/// <summary>
	/// Calculates the size of text and adds ellipsis when text exceeds the available width in the parent container
	/// </summary>
	[Description("Displays ellipsis in the TextBlock control if necessary.")]
	public class EllipsisTextBlockBehavior : Behavior<TextBlock>
	{
		/// <summary>
		/// Both limits default to 0.0. Unless they are set, or ConstrainToParentBounds copies the
		/// parent's size, even the first word overflows and the text ends up empty.
		/// </summary>
		[Description("Available width for the text.")]
		public double AvailableWidth
		{
			get { return (double)GetValue(AvailableWidthProperty); }
			set { SetValue(AvailableWidthProperty, value); }
		}

		/// <summary>
		/// Identifies the AvailableWidth dependency property.
		/// </summary>
		public static readonly DependencyProperty AvailableWidthProperty =
		DependencyProperty.Register(
			"AvailableWidth",
			typeof(double),
			typeof(EllipsisTextBlockBehavior),
			new PropertyMetadata(0.0, OnAvailableWidthPropertyChanged));

		/// <summary>
		/// Any change to the limit reruns UpdateText, including the change UpdateText makes itself
		/// from the parent's size. Assigning the same value raises no callback.
		/// </summary>
		private static void OnAvailableWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EllipsisTextBlockBehavior behavior = d as EllipsisTextBlockBehavior;
			if (behavior != null)
			{
				behavior.UpdateText();
			}
		}

		[Description("Available height for the text.")]
		public double AvailableHeight
		{
			get { return (double)GetValue(AvailableHeightProperty); }
			set { SetValue(AvailableHeightProperty, value); }
		}

		/// <summary>
		/// Identifies the AvailableHeight dependency property.
		/// </summary>
		public static readonly DependencyProperty AvailableHeightProperty =
		DependencyProperty.Register(
			"AvailableHeight",
			typeof(double),
			typeof(EllipsisTextBlockBehavior),
			new PropertyMetadata(0.0, OnAvailableHeightPropertyChanged));

		private static void OnAvailableHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EllipsisTextBlockBehavior behavior = d as EllipsisTextBlockBehavior;
			if (behavior != null)
			{
				behavior.UpdateText();
			}
		}

		/// <summary>
		/// Registered with no metadata, so it defaults to false and changing it does not refit the
		/// text by itself. It takes effect on the next UpdateText or parent SizeChanged.
		/// </summary>
		public bool ConstrainToParentBounds
		{
			get { return (bool)GetValue(ConstrainToParentBoundsProperty); }
			set { SetValue(ConstrainToParentBoundsProperty, value); }
		}

		/// <summary>
		/// Identifies the ConstrainToParentBounds dependency property.
		/// </summary>
		public static readonly DependencyProperty ConstrainToParentBoundsProperty =
		DependencyProperty.Register(
			"ConstrainToParentBounds",
			typeof(bool),
			typeof(EllipsisTextBlockBehavior),
			null);


		/// <summary>
		/// The listener calls OnTextChanged with each new bound value; InitializeTextProperties
		/// points it at a binding. words holds the space-separated pieces that UpdateText rebuilds.
		/// initialText is set only when Text has no binding.
		/// </summary>
		private readonly BindingListener textListener;
		private string initialText;
		private string[] words;

		public EllipsisTextBlockBehavior()
		{
			// Initialize helper objects
			this.textListener = new BindingListener(
				this,
				new BindingListener.ChangedHandler(OnTextChanged));
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			// Words are captured now, but the parent's SizeChanged handler is attached only on
			// Loaded, once the element sits in its container.
			this.AssociatedObject.Loaded += new RoutedEventHandler(TextBlock_Loaded);
			InitializeTextProperties();
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			if (this.AssociatedObject != null)
			{
				// A new delegate for the same method and target compares equal, so this removes
				// the handler added earlier.
				this.AssociatedObject.Loaded -= new RoutedEventHandler(TextBlock_Loaded);
				FrameworkElement containerObject = this.AssociatedObject.Parent as FrameworkElement;
				if (containerObject != null)
				{
					containerObject.SizeChanged -= new SizeChangedEventHandler(ContainerObject_SizeChanged);
				}
			}
		}

		void TextBlock_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateText();
			if (this.AssociatedObject != null)
			{
				FrameworkElement containerObject = this.AssociatedObject.Parent as FrameworkElement;
				if (containerObject != null)
				{
					containerObject.SizeChanged += new SizeChangedEventHandler(ContainerObject_SizeChanged);
				}
			}
		}

		void ContainerObject_SizeChanged(object sender, EventArgs e)
		{
			if (this.ConstrainToParentBounds)
			{
				this.UpdateText();
			}
		}

		/// <summary>
		/// Initializes the various properties which rely on AssociatedObject
		/// </summary>
		private void InitializeTextProperties()
		{
			// A bound Text is followed through the listener because its value can change later. An
			// unbound Text is read once, so later direct writes to Text are not picked up.
			var bindingExpression = this.AssociatedObject.GetBindingExpression(TextBlock.TextProperty);
			if (bindingExpression != null)
			{
				this.textListener.Binding = bindingExpression.ParentBinding;
				this.textListener.Element = this.AssociatedObject;
			}
			else
			{
				this.initialText = this.AssociatedObject.Text;
				this.UpdateWords(this.initialText);
			}
		}

		/// <summary>
		/// When the text changes, update the text being monitored.
		/// </summary>
		private void OnTextChanged(object sender, BindingChangedEventArgs e)
		{
			BindingListener listener = sender as BindingListener;
			if (listener != null)
			{
				// A value that is not a string arrives as null, which UpdateWords ignores.
				this.UpdateWords(e.EventArgs.NewValue as string);
			}
		}

		private void UpdateWords(string text)
		{
			if (text != null)
			{
				text = text.Trim();
			}
			// Null, empty or whitespace-only text keeps the previous word list and leaves the
			// display unchanged. Splitting on single spaces keeps empty entries for runs of
			// spaces, e.g. "a  b" gives "a", "", "b".
			if (!string.IsNullOrEmpty(text))
			{
				words = text.Split(' ');
				UpdateText();
			}
		}


		/// <summary>
		/// Updates the text of the TextBlock associated object, adds ellipsis if necessary
		/// </summary>
		private void UpdateText()
		{
			if (this.AssociatedObject == null || this.words == null || this.words.Length == 0)
			{
				return;
			}

			// Clear the existing text.
			this.AssociatedObject.Text = string.Empty;

			// Assigning these runs their change callbacks, which call UpdateText again inside this
			// call whenever the parent's size differs from the stored limit.
			if (this.ConstrainToParentBounds)
			{
				FrameworkElement containerObject = this.AssociatedObject.Parent as FrameworkElement;
				if (containerObject != null)
				{
					this.AvailableWidth = containerObject.ActualWidth;
					this.AvailableHeight = containerObject.ActualHeight;
				}
			}

			// text grows by one word per pass. previousText holds what was displayed after the
			// last word that fit, so the method can fall back to it.
			StringBuilder text = new StringBuilder();
			string previousText;
			foreach (var word in this.words)
			{
				previousText = this.AssociatedObject.Text;

				if (text.Length > 0)
				{
					text.Append(' ');
				}

				string prefix = text.ToString();
				text.Append(word);

				// Each candidate is shown through the EllipsisFormat resource. A synchronous
				// layout pass follows, so ActualWidth and ActualHeight reflect the candidate
				// before the check.
				this.AssociatedObject.Text = Localization.Format("EllipsisFormat", text);
				this.AssociatedObject.UpdateLayout();

				if (this.AssociatedObject.ActualWidth > this.AvailableWidth ||
					this.AssociatedObject.ActualHeight > this.AvailableHeight)
				{
					string ellipsis = Localization.GetByLocalizationKey("Ellipsis");
					// Tries the overflowing word cut ever shorter, starting ellipsis-length
					// characters short. E.g. "wonderful" (9) with a 3-character ellipsis runs j
					// from 6 to 1: prefix+"wonder"+ellipsis, then "wonde", down to "w". A word no
					// longer than the ellipsis skips the loop.
					for (int j = word.Length - ellipsis.Length; j > 0; j--)
					{
						this.AssociatedObject.Text = prefix + word.Substring(0, j) + ellipsis;
						this.AssociatedObject.UpdateLayout();
						if (this.AssociatedObject.ActualWidth <= this.AvailableWidth &&
							this.AssociatedObject.ActualHeight <= this.AvailableHeight)
						{
							return;
						}
					}

					// No cut fit, so the display returns to the last fitting text, which is empty
					// if the first word overflowed.
					this.AssociatedObject.Text = previousText;

					return;
				}
			}

			// Reached only when every word fits. The plain joined text replaces the formatted
			// version shown while measuring.
			this.AssociatedObject.Text = text.ToString();
		}
	}
}
