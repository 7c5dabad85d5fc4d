/*
 * Empty abstract base class; its constructor is protected, so only subclasses can be created.
 */
namespace wellavio
{
	public abstract class Controller
	{
		protected Controller()
		{
		}
	}
}
