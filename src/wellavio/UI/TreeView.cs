/*
 * Empty abstract base class whose protected constructor allows only subclasses to be created.
 */
namespace wellavio.UI
{
	public abstract class TreeView
	{
		protected TreeView()
		{
		}
	}
}
