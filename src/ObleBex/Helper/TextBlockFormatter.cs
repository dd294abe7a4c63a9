using System.Windows;

namespace ObleBex.Helper{
	/// <summary>
	/// Helper class that provides a FormattedText attached property that can be used together with a TextBlock
	/// </summary>
	public partial class TextBlockFormatter
	{
		public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
			"FormattedText",
			typeof(string),
			typeof(TextBlockFormatter),
			new PropertyMetadata(null, FormattedTextPropertyChanged));

		public static void SetFormattedText(DependencyObject textBlock, string value)
		{
			textBlock.SetValue(FormattedTextProperty, value);
		}

		public static string GetFormattedText(DependencyObject textBlock)
		{
			return (string)textBlock.GetValue(FormattedTextProperty);
		}
	}
}
