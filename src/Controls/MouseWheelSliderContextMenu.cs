/*
 * Gives derived context menus a slider that the mouse wheel can drive from anywhere over the open
 * menu. When the menu opens, keyboard focus moves to the slider. While the menu is visible, a
 * preview wheel handler adds a step scaled to the slider's range and clamps the result. A nested
 * automation peer exposes the menu to UI Automation as a window whose children come from the
 * logical tree.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Base class for context menus with mouse wheel controlled sliders.
    /// </summary>
    public abstract class MouseWheelSliderContextMenu : ContextMenu
    {
        /// <summary>
        /// Set by derived classes; while it is null, opening the menu focuses nothing and wheel
        /// input is ignored.
        /// </summary>
        public Slider WheelControlledSlider
        {
            get;
            protected set;
        }

        protected MouseWheelSliderContextMenu() {
            Opened += self_Opened;
            IsVisibleChanged += self_IsVisibleChanged;
        }

        protected override AutomationPeer OnCreateAutomationPeer() {
            return new CustomAutomationPeer(this);
        }

        private void self_Opened(object sender, System.EventArgs e) {
            if (WheelControlledSlider != null) {
                WheelControlledSlider.Focus();
            }
        }

        /// <summary>
        /// The wheel handler is attached when the menu is shown and detached when it is hidden, so
        /// wheel input is captured only while the menu is on screen.
        /// </summary>
        private void self_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                PreviewMouseWheel += new MouseWheelEventHandler(self_PreviewMouseWheel);
            } else {
                PreviewMouseWheel -= new MouseWheelEventHandler(self_PreviewMouseWheel);
            }
        }

        private void self_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if (WheelControlledSlider == null) {
                return;
            }
            if (WheelControlledSlider.IsVisible) {
                // Example: with a range of 0 to 100 and one notch of 120, the standard one-line
                // delta, the step is 6 * 100 * 120 / (120 * 120) = 5, a twentieth of the range,
                // downward for negative deltas.
                double sliderRange = (WheelControlledSlider.Maximum - WheelControlledSlider.Minimum);
                double mouseDelta = e.Delta;
                // A delta of 0 becomes 1, so it still nudges the value slightly upward.
                if (System.Math.Abs(mouseDelta) < 1.0) {
                    mouseDelta = 1.0;
                }
                double newOffset = 6.0d * sliderRange * mouseDelta / ((double)Mouse.MouseWheelDeltaForOneLine * Mouse.MouseWheelDeltaForOneLine);
                WheelControlledSlider.Value = System.Math.Min(System.Math.Max(WheelControlledSlider.Value + newOffset, WheelControlledSlider.Minimum), WheelControlledSlider.Maximum);
                // Marking the preview event handled keeps the bubbling wheel event from reaching
                // ordinary handlers below.
                e.Handled = true;
            } else {
                Trace.TraceInformation("No wheel");
            }
        }

        private class CustomAutomationPeer : ContextMenuAutomationPeer {
            public CustomAutomationPeer(MouseWheelSliderContextMenu owner) : base(owner) {
            }

            protected override AutomationControlType GetAutomationControlTypeCore() {
                return AutomationControlType.Window;
            }

            protected override string GetClassNameCore() {
                return "MouseWheelSliderContextMenu";
            }

            /// <summary>
            /// Builds the child list from the menu's logical tree.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore() {
                List<AutomationPeer> automationChildren = new List<AutomationPeer>();
                AddLogicalChildrenPeers(this.Owner, automationChildren);
                return automationChildren;
            }

            static private void AddLogicalChildrenPeers(UIElement parent, List<AutomationPeer> automationChildren)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(parent)) {
                    UIElement uiChild = child as UIElement;
                    if (uiChild != null) {
                        AutomationPeer childPeer = UIElementAutomationPeer.FromElement(uiChild);
                        if (childPeer == null)
                            childPeer = UIElementAutomationPeer.CreatePeerForElement(uiChild);
                        // An element with no peer is not added itself, but its logical children
                        // are searched, so their peers appear directly under the menu.
                        if (childPeer != null) {
                            automationChildren.Add(childPeer);
                        } else {
                            AddLogicalChildrenPeers(uiChild, automationChildren);
                        }
                    }
                }
            }
        }
    }
}
