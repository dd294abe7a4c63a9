/*
 * Code-behind of a WPF dialog window that shows a body text, an emoji and a close button. Body
 * reads and writes the BodyText element through TextBlockFormatter, and Emoji and IsCloseEnabled
 * map straight onto the EmojiText element and CloseButton.
 */
using ObleBex.Helper;
using ObleBex.Models;
using System.Windows;

namespace ObleBex.Dialogs
{
    /// <summary>
    ///     A message with an emoji, whose body may hold links
    /// </summary>
    public partial class GenericInfoDialog : Window
    {
        private EmojiType _emoji;

        public GenericInfoDialog()
        {
            InitializeComponent();
        }

        public string Body
        {
            get => TextBlockFormatter.GetFormattedText(BodyText);
            set => TextBlockFormatter.SetFormattedText(BodyText, value);
        }

        public EmojiType Emoji
        {
            get => _emoji;
            set
            {
                _emoji = value;
                // Only Oops shows a glyph, and any other value clears the text.
                EmojiText.Text = value == EmojiType.Oops ? "\U0001F61F" : string.Empty;
            }
        }

        public bool IsCloseEnabled
        {
            get => CloseButton.IsEnabled;
            set => CloseButton.IsEnabled = value;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
