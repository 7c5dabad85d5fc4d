// Stand-in for WPF's ElementHost (see WpfIntegration.csproj): only the type, never instantiated
// under Mono.
namespace System.Windows.Forms.Integration
{
	public class ElementHost : Control
	{
	}
}
