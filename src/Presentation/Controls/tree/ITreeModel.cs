using System.Collections;

namespace LorraVo.Presentation.Controls.tree
{
	#region ITreeModel Interface in LorraVo.Presentation.Controls.tree

	/// <summary>
	/// Describes the model that provides the items of a tree
	/// </summary>
	public interface ITreeModel
	{
		/// <summary>
		/// Gets the children of the given parent
		/// </summary>
		/// <param name="parent">Parent item</param>
		/// <returns>Children of the parent</returns>
		IEnumerable GetChildren(object parent);

		/// <summary>
		/// Checks if the given parent has children
		/// </summary>
		/// <param name="parent">Parent item</param>
		/// <returns>True if the parent has children, otherwise false</returns>
		bool HasChildren(object parent);
	}

	#endregion
}
