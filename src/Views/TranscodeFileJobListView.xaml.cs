/*
 * Code-behind for the general transcode job list, a JobListViewBase specialised for
 * TranscodeFileJobListVM; apart from loading its XAML, it only opens a button's menu on click.
 */
using System.Windows;
using System.Windows.Controls;

using Ellemex.Swift.Shared.UI;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Controls;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Settings;
using Ellemex.Burn.Model;
using System.Diagnostics.CodeAnalysis;
using Ellemex.Burn.Model.ApplicationInterface;
using System.Windows.Interactivity;
using Ellemex.Recode.Settings.Dialog;

namespace Ellemex.Recode.Views
{
    /// <summary>
    /// Interaction logic for TranscodeFileJobListView.xaml
    /// </summary>
    public partial class TranscodeFileJobListView : JobListViewBase<TranscodeFileJobListVM>
    {
        #region Construct/Destruct
        public TranscodeFileJobListView()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Opens the clicked button's context menu on a normal click, anchored to that button
        /// through PlacementTarget; senders that are not Buttons are ignored.
        /// </summary>
        private void nvButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = true;
            }
        }
    }
}
