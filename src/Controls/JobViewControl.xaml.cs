/*
 * Blocks typed characters that fail the DefaultPaths check or would push a box past its length
 * limit, and rewrites the file-name box through DefaultPaths.ReplaceInvalidChar after every
 * change.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for JobViewControl.xaml
    /// </summary>
    public partial class JobViewControl : UserControl
    {

        public JobViewControl()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text when the check fails or the box already holds
            // MaxPathLength characters or more.
            e.Handled = !DefaultPaths.PreCheckFileNameValid(e.Text) || ((sender as TextBox).Text.Length >= DefaultPaths.MaxPathLength);
        }

        private void txtFileNameValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int caretIndex = txtFileNameValue.CaretIndex;
            txtFileNameValue.Text = DefaultPaths.ReplaceInvalidChar(txtFileNameValue.Text);
            // Assigning Text resets the caret, so the old index is restored and clamped to the new
            // length in case the replacement shortened the text.
            txtFileNameValue.CaretIndex = System.Math.Min(caretIndex, txtFileNameValue.Text.Length);
        }
    }
}
