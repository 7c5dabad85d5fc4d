/*
 * Groups compile-time string constants: a component source name, two separators and a product
 * name.
 */
namespace Controller
{
	public class CCConstants
	{
		#region Variables
		public const string COMP_SOURCE = "CoreController";
		public const string COMMA_SPACE = ", ";
		public const string PIPE = "|";
		public const string STRPRODUCTNAME = "Trbo CPS";
		#endregion
	}
}
