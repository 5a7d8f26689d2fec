// Makes an element a drop target for files and folders from the shell and hands the dropped paths to a callback.
using System;
using System.Windows;

namespace Ellemex.Recode.CommonContracts
{
    public class FileDropManager
    {
        private readonly Action<string[]> _onDrop;

        public FileDropManager(UIElement target, Action<string[]> onDrop)
        {
            _onDrop = onDrop;
            target.AllowDrop = true;
            target.DragEnter += OnDragOver;
            target.DragOver += OnDragOver;
            target.Drop += OnDrop;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null && paths.Length > 0 && _onDrop != null)
            {
                e.Handled = true;
                _onDrop(paths);
            }
        }
    }
}
