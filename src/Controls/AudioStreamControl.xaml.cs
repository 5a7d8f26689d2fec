/*
 * Code-behind for the audio stream settings panel; the constructor only loads the XAML-defined
 * content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for AudioStreamControl.xaml
    /// </summary>
    public partial class AudioStreamControl
    {
        public AudioStreamControl()
        {
            InitializeComponent();
        }
    }
}
