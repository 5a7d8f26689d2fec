using System.Collections.Generic;
using System.Windows.Media;

namespace Ellemex.Recode.Contracts
{
	/// <summary>
	/// Represents a group/category of home view tasks.
	/// </summary>
	public interface IHomeViewGroup
	{
		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		string Title { get; }
		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>The icon.</value>
		ImageSource Icon { get; }
		/// <summary>
		/// Gets the list of tasks.
		/// </summary>
		/// <value>The tasks.</value>
		IEnumerable<IHomeViewTask> Tasks { get; }
	}
}
