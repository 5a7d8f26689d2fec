using System.Windows.Input;
using System.Windows.Media;

namespace Ellemex.Recode.Contracts
{
	/// <summary>
	/// Represents a home view task.
	/// </summary>
	public interface IHomeViewTask
	{
		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		string Title { get; }
		/// <summary>
		/// Gets the automation ID.
		/// </summary>
		/// <value>The automation ID.</value>
		string AutomationID { get; }
		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>The icon.</value>
		ImageSource Icon { get; }
        /// <summary>
        /// Gets the tooltip for the icon
        /// </summary>
	    string IconToolTip { get; }
        /// <summary>
		/// Gets the command.
		/// </summary>
		/// <value>The command.</value>
		ICommand Command { get; }
		/// <summary>
		/// Gets a value indicating whether this instance is licensed.
		/// </summary>
		/// <value><c>true</c> if this instance is licensed; otherwise, <c>false</c>.</value>
		bool IsLicensed { get; }
	}
}
