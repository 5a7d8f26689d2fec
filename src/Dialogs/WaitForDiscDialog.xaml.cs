/*
 * Code-behind for a tool window that waits for a disc to be inserted. It exposes the Recorder,
 * RequiredDisc and CompilationSize dependency properties and makes itself the DataContext so the
 * XAML can bind to them. Assigning Recorder rewrites the window title from a localized format
 * string.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.Platform.UXLibrary.Converters;
using Ellemex.Platform.UXLibrary.Helpers;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Interaction logic for WaitForDiscDialog.xaml
    /// </summary>
    public partial class WaitForDiscDialog : ToolWindow
    {
        #region Properties

        /// <summary>
        /// The callback puts the new recorder name into the idsWaitForDiscDialogTitle format. It
        /// runs only when the value changes, so the title is left as is until Recorder is set to
        /// something other than its null default.
        /// </summary>
        public static readonly DependencyProperty RecorderProperty = DependencyProperty.Register("Recorder", typeof(string), typeof(WaitForDiscDialog), new UIPropertyMetadata(new PropertyChangedCallback((d, e) => 
        { ((WaitForDiscDialog)d).Title = String.Format(StringLoader.Load("idsWaitForDiscDialogTitle"), e.NewValue); })));

        public string Recorder
        {
            get { return (string)GetValue(RecorderProperty); }
            set { SetValue(RecorderProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no callback runs on change.
        /// </summary>
        public static readonly DependencyProperty RequiredDiscProperty = DependencyProperty.Register("RequiredDisc", typeof(string), typeof(WaitForDiscDialog));

        public string RequiredDisc
        {
            get { return (string)GetValue(RequiredDiscProperty); }
            set { SetValue(RequiredDiscProperty, value); }
        }

        /// <summary>
        /// The default must be the long literal 0L, because WPF rejects a default whose type does
        /// not match the registered long type.
        /// </summary>
        public static readonly DependencyProperty CompilationSizeProperty = DependencyProperty.Register("CompilationSize", typeof(long), typeof(WaitForDiscDialog), new UIPropertyMetadata(0L));

        public long CompilationSize
        {
            get { return (long)GetValue(CompilationSizeProperty); }
            set { SetValue(CompilationSizeProperty, value); }
        }

        #endregion

        public WaitForDiscDialog()
        {
            InitializeComponent();
            // Set after InitializeComponent so that bindings without an explicit source resolve
            // against this window's own properties.
            this.DataContext = this;
        }
    }

}
