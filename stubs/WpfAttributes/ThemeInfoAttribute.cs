// Stand-in for WPF's ThemeInfoAttribute (see WpfAttributes.csproj): only what reading the
// attribute needs.
namespace System.Windows
{
	public enum ResourceDictionaryLocation
	{
		None = 0,
		SourceAssembly = 1,
		ExternalAssembly = 2
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ThemeInfoAttribute : Attribute
	{
		public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
		{
			ThemeDictionaryLocation = themeDictionaryLocation;
			GenericDictionaryLocation = genericDictionaryLocation;
		}

		public ResourceDictionaryLocation ThemeDictionaryLocation { get; }

		public ResourceDictionaryLocation GenericDictionaryLocation { get; }
	}
}
