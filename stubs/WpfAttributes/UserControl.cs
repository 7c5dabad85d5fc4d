// Stand-in for the WPF types and members that ControllerCommandHandler.ExecuteCommand names (see
// WpfAttributes.csproj): Mono compiles a whole method at once, so the types of its locals
// (AddNewVcCtrl and its fields) and the members it calls must resolve even in the branches that
// never run under Mono. Never instantiated.
namespace System.Windows
{
	public struct Thickness
	{
		public Thickness(double uniformLength)
		{
			Left = Top = Right = Bottom = uniformLength;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
	}

	public class FrameworkElement
	{
		public Thickness Margin { get; set; }
		public double MinWidth { get; set; }
	}
}

namespace System.Windows.Controls
{
	public class UserControl : FrameworkElement
	{
	}

	public class RadioButton : FrameworkElement
	{
	}

	public class ListView : FrameworkElement
	{
	}
}

namespace System.Windows.Markup
{
	public interface IStyleConnector
	{
		void Connect(int connectionId, object target);
	}
}
