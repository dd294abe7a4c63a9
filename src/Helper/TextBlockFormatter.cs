using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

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

		/// <summary>
		/// The href must be double-quoted; link text is matched lazily, so two links on one line
		/// stay separate.
		/// </summary>
		private static readonly Regex LinkPattern = new Regex("<a href=\"([^\"]*)\">(.*?)</a>", RegexOptions.IgnoreCase);

		/// <summary>
		/// Fills the TextBlock with the text, each &lt;a href="..."&gt;...&lt;/a&gt; of it as a link that opens in the browser
		/// </summary>
		private static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBlock = (TextBlock)d;
			// A null value renders as empty; Inlines is cleared first so each set replaces the
			// content instead of appending.
			var text = (string)e.NewValue ?? string.Empty;
			textBlock.Inlines.Clear();

			int position = 0;
			foreach (Match match in LinkPattern.Matches(text))
			{
				textBlock.Inlines.Add(new Run(text.Substring(position, match.Index - position)));
				var link = new Hyperlink(new Run(match.Groups[2].Value));
				// Copied into a local so each click handler opens its own link.
				string uri = match.Groups[1].Value;
				link.Click += (sender, args) => Process.Start(uri);
				textBlock.Inlines.Add(link);
				position = match.Index + match.Length;
			}
			// Adds the tail after the last link. E.g. "Go <a href="u">here</a>!" gives Run "Go ",
			// link "here", Run "!".
			textBlock.Inlines.Add(new Run(text.Substring(position)));
		}
	}
}
