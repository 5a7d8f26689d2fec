/*
 * Code-behind for a user control whose constructor only builds its XAML-defined layout through
 * InitializeComponent and adds no behaviour of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Recode.Settings;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;
using Ellemex.Burn.Model;
using Ellemex.Recode.Resources;
using Ellemex.Burn.Model.ApplicationInterface;

namespace Ellemex.Recode.Views
{
    public partial class  DvdTargetControl : UserControl
    {
        public DvdTargetControl()
        {
            InitializeComponent();
        }
    }
}
