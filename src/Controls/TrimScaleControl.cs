/*
 * Partial code-behind for a control defined in XAML; its constructor only loads that markup
 * through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Controls
{
    public partial class TrimScaleControl
    {
        public TrimScaleControl()
        {
            this.InitializeComponent();
        }
    }
}
