// Small entries of the options dialog: a device as the dialog lists it, a processor of the CPU affinity
// list, and a warning that can be turned off (checked = the warning is shown).
using System;
using System.Windows;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
    public class MiniRecodeDevice
    {
        public string Name { get; set; }

        public string LocalizedName { get; set; }

        public bool UserCreatedDevice { get; set; }
    }

    public class ProcessorInfo : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ProcessorInfo), new PropertyMetadata(false));

        public string Name { get; set; }

        public int Index { get; set; }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
    }

    public class WarningMessageItem : CheckboxTreeItemBase
    {
        private readonly Action<bool> _storeQuiet;

        /// <param name="quiet">The stored "do not warn" setting.</param>
        /// <param name="storeQuiet">Stores the setting back (on Save).</param>
        public WarningMessageItem(string captionID, bool quiet, Action<bool> storeQuiet, CheckboxTreeItemBase parent)
            : base(captionID, parent)
        {
            _storeQuiet = storeQuiet;
            IsChecked = !quiet;
        }

        public override void Save()
        {
            _storeQuiet(IsChecked != true);
        }
    }
}
