using System.Windows;
using System.Windows.Markup;

using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.DragDrop;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Views.ViewHelper
{
    /// <summary>
    /// Markup extension to set up a drop target for items linked to an items control.
    /// </summary>
    public class JobListDropHandler : MarkupExtension, IItemsControlDropHandler
    {
        public JobListDropHandler()
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the data template used to display files associated with the current drag and drop operation.
        /// </summary>
        /// <value>The data template.</value>
        public DataTemplate DataTemplate { get; set; }

        #endregion
                
        /// <summary>
        /// Called by a view model to determine what drag and drop effects it will accept for the given data.
        /// </summary>
        /// <param name="data">The data associated with the drag operation.</param>
        /// <returns>
        /// The effects that the view model will accept for the given data.
        /// </returns>
        public DragDropEffects OnQueryDragDropEffects(IDataObject data)
        {
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop))
            {
                return DragDropEffects.None;
            }
            return DragDropEffects.Copy;
        }

        /// <summary>
        /// Called by the view model when a drop operation has finished.
        /// </summary>
        /// <param name="data">The data associated with the drop.</param>
        public void OnDrop(IDataObject data, int insertionIndex)
        {
            object data1=data.GetData(DataFormats.FileDrop, true);
            if (data1 is string[])
            {
                var mediaList = data1 as string[];
                var activeViewModel = Locator.Instance.MasterVM.CurrentViewModel as JobListVMBase;
                if (null != activeViewModel)
                {
                    activeViewModel.StartImport(mediaList, insertionIndex);
                }
            }
        }

        /// <summary>
        /// Returns an object that is provided as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
