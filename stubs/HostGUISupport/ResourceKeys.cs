// Stand-in for the host program's API: the resource keys of the shell styles and skin (GUISupport assembly, named by the plug-in's XAML).
using System.Windows;

namespace RobotStudio.API.Internal
{
	public static class ShellKeys
	{
		public static ResourceKey NormalWindow { get; } = new ComponentResourceKey(typeof(ShellKeys), nameof(NormalWindow));
	}

	public static class SkinKeys
	{
		public static ResourceKey GalleryBackgroundBrushKey { get; } = new ComponentResourceKey(typeof(SkinKeys), nameof(GalleryBackgroundBrushKey));

		public static ResourceKey NormalForegroundBrushKey { get; } = new ComponentResourceKey(typeof(SkinKeys), nameof(NormalForegroundBrushKey));
	}
}
