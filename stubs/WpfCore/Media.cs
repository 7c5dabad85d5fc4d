// Stand-in for WPF's PresentationCore (see WpfCore.csproj): images as plain pixel buffers and the
// Visibility enum. Nothing is drawn.
using System;

namespace System.Windows
{
	public enum Visibility
	{
		Visible, Hidden, Collapsed
	}
}

namespace System.Windows.Media
{
	public abstract class ImageSource
	{
		public abstract double Width { get; }
		public abstract double Height { get; }
	}

	public struct PixelFormat
	{
		internal PixelFormat(int bitsPerPixel) { BitsPerPixel = bitsPerPixel; }

		public int BitsPerPixel { get; }
	}

	public static class PixelFormats
	{
		public static PixelFormat Bgra32 => new PixelFormat(32);
	}
}

namespace System.Windows.Media.Imaging
{
	public sealed class BitmapPalette
	{
	}

	/// <summary>An image of PixelWidth x PixelHeight pixels held as its pixel buffer.</summary>
	public class BitmapSource : ImageSource
	{
		readonly Array _pixels;

		BitmapSource(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat format, Array pixels)
		{
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			DpiX = dpiX;
			DpiY = dpiY;
			Format = format;
			_pixels = (Array)pixels.Clone();
		}

		public int PixelWidth { get; }
		public int PixelHeight { get; }
		public double DpiX { get; }
		public double DpiY { get; }
		public PixelFormat Format { get; }
		public override double Width => PixelWidth * 96.0 / DpiX;
		public override double Height => PixelHeight * 96.0 / DpiY;

		public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette, Array pixels, int stride)
		{
			// The palette argument is never used here, whereas WPF reads it for indexed pixel
			// formats.
			if (pixels == null || stride * pixelHeight > Buffer.ByteLength(pixels))
				throw new ArgumentException("The buffer is smaller than stride x height.", nameof(pixels));
			return new BitmapSource(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, pixels);
		}
	}
}
