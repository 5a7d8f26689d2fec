/*
 * Code-behind for a XAML-defined user control; its only logic is the constructor, which calls
 * InitializeComponent to build the markup-declared content.
 */
using Ellemex.Framework.MHF;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Helper;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Recode.ViewModels;
using System.Diagnostics.CodeAnalysis;


namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for ProfileVideoEditControl.xaml
    /// </summary>
    public partial class ProfileVideoEditControl
    {
        public ProfileVideoEditControl()
        {
            this.InitializeComponent();
        }
    }
}
