/*
 * Base item for a tri-state checkbox tree. Checking an item pushes the value down to all
 * descendants and recomputes every ancestor as checked, unchecked or mixed. Items link themselves
 * into the tree in the constructor, and each reports IsChecked changes for binding.
 */
using Ellemex.Recode.Resources;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Children form a singly linked list that starts at FirstChild and continues through Next.
    /// </summary>
    public class CheckboxTreeItemBase : NotifyPropertyBase
    {
        #region properties

        public CheckboxTreeItemBase Parent { get; private set; }
        public CheckboxTreeItemBase FirstChild { get; private set; }
        public CheckboxTreeItemBase Next { get; private set; }
        public string Caption { get; protected set; }
        protected bool? _isChecked;
        public virtual bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    ReportPropertyChanged("IsChecked");

                    // now check what this change does to others above and below us

                    // deal with the kids
                    UpdateAllChildren();

                    // start passing up the food chain
                    for (CheckboxTreeItemBase parent = this.Parent; parent != null; parent = parent.Parent)
                    {
                        // Ancestors are set through the field, not the property, so their new
                        // state does not push back down onto the children that produced it.
                        parent._isChecked = parent.GetGroupState();
                        parent.ReportPropertyChanged("IsChecked");
                    }
                }
            }
        }
        #endregion
        #region private functions
        /// <summary>
        /// A null (mixed) state is not pushed down. A child that already holds the value is skipped
        /// together with its subtree.
        /// </summary>
        private void UpdateAllChildren()
        {
            if (!_isChecked.HasValue)
            {
                return;
            }
            for (CheckboxTreeItemBase child = this.FirstChild; child != null; child = child.Next)
            {
                if (child._isChecked != _isChecked)
                {
                    child._isChecked = _isChecked;
                    child.ReportPropertyChanged("IsChecked");
                    child.UpdateAllChildren();
                }
            }
        }

        /// <summary>
        /// All children true gives true, all false gives false, and any null or a mix gives null,
        /// e.g. true and false gives null. An item with no children gives false.
        /// </summary>
        private bool? GetGroupState()
        {
            bool foundTrue = false, foundFalse = false;
            for (CheckboxTreeItemBase child = this.FirstChild; child != null; child = child.Next)
            {
                switch (child.IsChecked)
                {
                    case true:
                        foundTrue = true;
                        break;
                    case false:
                        foundFalse = true;
                        break;
                    default:
                        return null;
                }
                if (foundTrue && foundFalse)
                {
                    return null;
                }
            }
            return foundTrue;
        }
        #endregion

        #region constructor
        /// <summary>
        /// A new child is put at the front of its parent's list, so siblings are visited in reverse
        /// creation order.
        /// </summary>
        public CheckboxTreeItemBase(string captionID, CheckboxTreeItemBase parent)
        {
            this.Caption = StringLoader.Load(captionID);
            this.Parent = parent;
            if (null != Parent)
            {
                this.Next = Parent.FirstChild;
                Parent.FirstChild = this;
            }
        }
        #endregion

        #region Properties needed for visual tree part (Binding)
        /// <summary>
        /// Indents 15 units per ancestor, e.g. a grandchild of a root gets a left margin of 30.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                int depth = 0;
                for (var anc = this.Parent; null != anc; anc = anc.Parent)
                    depth++;
                // Default padding
                return new Thickness(depth * 15, 1, 1, 1);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        public virtual void Save()
        {
        }
    }
}
