/*
 * Base for home-screen import tasks: holds the resource keys and the licensed flag, and turns the
 * keys into display text through the string loader on each read. Subclasses supply the command and
 * may override the title, tooltips and icon.
 */
using System.Windows.Media;
using System.Windows.Input;
using Ellemex.Recode.Contracts;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles
{
    public abstract class ImportTaskBase : IHomeViewTask
    {
        /// <summary>
        /// id serves both as the automation id and as the resource key of the title.
        /// </summary>
        public ImportTaskBase(string id, bool isLicensed = true, string tooltipId = null)
        {
            AutomationID = id;
            ToolTipID = tooltipId;
            IsLicensed = isLicensed;
        }

        public virtual string Title
        {
            get
            {
                return StringLoader.Load(AutomationID);
            }
        }

        public string AutomationID { get; protected set; }

        public string ToolTipID { get; protected set; }
        public virtual string TextToolTip
        {
            get
            {
                // A null or empty key yields null without calling the loader.
                if (!string.IsNullOrEmpty(ToolTipID))
                {
                    return StringLoader.Load(ToolTipID);
                }
                else
                {
                    return null;
                }
            }
        }

        public virtual string IconToolTip
        {
            get
            {
                return null;
            }
        }

        public virtual ImageSource Icon
        {
            get
            {
                return null;
            }
        }

        public bool IsLicensed { get; protected set; }
        public abstract ICommand Command { get; }
    }
}
