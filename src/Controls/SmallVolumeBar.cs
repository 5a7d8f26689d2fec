/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent; it has no logic of its own.
 */
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class SmallVolumeBar : UserControl
    {
        public SmallVolumeBar()
        {
            this.InitializeComponent();
        }
    }
}
