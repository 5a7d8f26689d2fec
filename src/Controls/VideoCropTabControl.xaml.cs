/*
 * Writes a margin text box's typed value to its binding source when Return is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Crop tab view. Commits the margin edits when Return is pressed.
    /// </summary>
    public partial class VideoCropTabControl : UserControl
    {
        public VideoCropTabControl()
        {
            InitializeComponent();
        }

        private void MarginEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox editBox = sender as TextBox;
                if (editBox != null)
                {
                    BindingExpression bindingExpression = editBox.GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        // Pushes the text now instead of at the binding's own trigger, LostFocus
                        // by default for TextBox.Text. A sender that is not a TextBox, or has no
                        // binding on Text, is ignored, and the key is not marked handled.
                        bindingExpression.UpdateSource();
                    }
                }
            }
        }
    }
}
