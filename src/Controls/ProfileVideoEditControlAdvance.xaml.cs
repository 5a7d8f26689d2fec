using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for ProfileVideoEditControlAdvance.xaml
    /// </summary>
    public partial class ProfileVideoEditControlAdvance : UserControl
    {
        #region Locale variables

        private const int CUSTOM_RES_IDENTIFIER = 10000;

        string lastHeight = string.Empty;
        string lastWidth = string.Empty;

        #endregion

        /// <summary>
        /// Standard constructor
        /// </summary>
        public ProfileVideoEditControlAdvance()
        {
            InitializeComponent();
        }

        #region Handling Preview Input

        /// <summary>
        /// Event fired when a text in the edit controls for the resolution is entered.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtRes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PreviewTextInput4All(sender, e);
        }

        /// <summary>
        /// Event fired when a text in the edit control for the widh is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtResWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetCorrectValue(sender);

            TextBox txtbox = sender as TextBox;

            EditProfileVM data = this.DataContext as EditProfileVM;
            if (txtbox != null
                && data != null)
            {
                int iValue = 0;
                int.TryParse(txtbox.Text, out iValue);

                if (iValue > 1920)
                {
                    txtbox.Text = lastHeight;
                }
                else
                {
                    lastHeight = txtbox.Text;
                }

                int iRes = (int)data.VideoResolutions.Value;
                int width = (txtbox == txtWidthRes) ? iRes / CUSTOM_RES_IDENTIFIER : iRes % CUSTOM_RES_IDENTIFIER;
                if (iValue != width)
                {
                    data.VideoResolutions.Value = Resolution.Custom;
                }
            }
        }

        /// <summary>
        /// Event fired when a text in the edit control for the height is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtResHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetCorrectValue(sender);

            TextBox txtbox = sender as TextBox;

            EditProfileVM data = this.DataContext as EditProfileVM;
            if (txtbox != null
                && data != null)
            {
                int iValue = 0;
                int.TryParse(txtbox.Text, out iValue);


                if (iValue > 1080)
                {
                    txtbox.Text = lastWidth;
                }

                else
                {
                    lastWidth = txtbox.Text;
                }

                int iRes = (int)data.VideoResolutions.Value;
                int height = (txtbox == txtWidthRes) ? iRes / CUSTOM_RES_IDENTIFIER : iRes % CUSTOM_RES_IDENTIFIER;
                if (iValue != height)
                {
                    data.VideoResolutions.Value = Resolution.Custom;
                }
            }
        }

        /// <summary>
        /// Corrects the value of the sender textbox, erases non-numeric chars
        /// </summary>
        /// <param name="sender"></param>
        private void SetCorrectValue(object sender)
        {
            TextBox txtBox = sender as TextBox;

            if (txtBox != null)
            {
                string newValueStr = "";
                if (!AreAllValidNumericChars(txtBox.Text, 
                    out newValueStr))
                {
                    txtBox.Text = newValueStr;
                }

                if (txtBox.Text == "0")
                {
                    txtBox.Text = "";
                }
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// The PreviewTextInput event handler is used to decide wheter or not a key input is 
        /// passed to the control or the event is handled.
        /// It validates the key and the resulting full text string.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewTextInput4All(object sender, TextCompositionEventArgs e)
        {
            string newValueStr = "";
            e.Handled = !AreAllValidNumericChars(e.Text, out newValueStr);

            TextBox txtBox = (TextBox)sender;
            if (txtBox != null)
            {
                e.Handled |= (txtBox.Text.Length - txtBox.SelectionLength + e.Text.Length) >= 5;
            }

            base.OnPreviewTextInput(e);
        }


        /// <summary>
        /// Checks if the in string consists of valid numeric chars, only.
        /// Erases non-numeric chars.
        /// </summary>
        /// <param name="str">The string to check.</param>
        /// <param name="corrVal">Out: The string without non-numeric chars</param>
        /// <returns><b>true</b> if all chars are valid, otherwise <b>false</b>.</returns>
        private bool AreAllValidNumericChars(string str, out string corrVal)
        {
            corrVal = "";

            bool ret = true;
            foreach (char c in str)
            {
                if (Char.IsNumber(c))
                {
                    corrVal += c.ToString();
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Window _encoderSettingsDlg = new EncoderSettingsDlg(this.DataContext as EditProfileVM);
            _encoderSettingsDlg.Owner = Window.GetWindow(this);

            _encoderSettingsDlg.ShowDialog();            
        }
    }
}
