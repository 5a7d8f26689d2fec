/*
 * A TextBox that rejects any typed chunk that does not parse as an int, and also rejects the Space
 * key.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// A simple textbox that only allows number
    /// </summary>
    public class NumbersOnlyTextBox : TextBox
    {
        public NumbersOnlyTextBox()
        {
            this.PreviewTextInput += NumbersOnlyTextBox_PreviewTextInput;
            this.PreviewKeyDown += NumbersOnlyTextBox_PreviewKeyDown;
        }

        private void NumbersOnlyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Space is stopped at the key level; every other key goes on to normal handling
            // and text filtering.
            e.Handled = e.Key == System.Windows.Input.Key.Space;
        }

        private void NumbersOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int textInt = 0;
            // Each composed chunk is parsed on its own: "5" passes, while "a" or "." is marked
            // handled and never inserted.
            e.Handled = (int.TryParse(e.Text, out textInt) == false);    
        }
    }
}
