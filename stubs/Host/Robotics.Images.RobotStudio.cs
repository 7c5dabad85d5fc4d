// Stand-in for the host program's API: the small (16x16) WinForms icons, as blank images made in code.
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Robotics.Images.RobotStudio
{
	public static class WinFormsImages
	{
		private static readonly Dictionary<string, Icon> _icons = new Dictionary<string, Icon>();
		private static readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

		public static Icon Folder_sm => GetIcon(nameof(Folder_sm));
		public static Icon Help_Question_sm => GetIcon(nameof(Help_Question_sm));
		public static Icon Hour_Glass_sm => GetIcon(nameof(Hour_Glass_sm));
		public static Image Information_Circle_sm => GetImage(nameof(Information_Circle_sm));
		public static Icon Mechanism_sm => GetIcon(nameof(Mechanism_sm));
		public static Icon Object_sm => GetIcon(nameof(Object_sm));
		public static Icon Plug_Power_Disconnect_sm => GetIcon(nameof(Plug_Power_Disconnect_sm));
		public static Icon Rapid_Frame_Coordinate_sm => GetIcon(nameof(Rapid_Frame_Coordinate_sm));
		public static Icon Rapid_Task_sm => GetIcon(nameof(Rapid_Task_sm));
		public static Icon Robot_Manipulator_sm => GetIcon(nameof(Robot_Manipulator_sm));
		public static Icon Robot_Virtual_Controller_Cabinet_sm => GetIcon(nameof(Robot_Virtual_Controller_Cabinet_sm));

		/// <summary>One blank 16x16 image per name.</summary>
		private static Image GetImage(string name)
		{
			if (!_images.TryGetValue(name, out Image image))
			{
				image = new Bitmap(16, 16);
				_images.Add(name, image);
			}
			return image;
		}

		/// <summary>One blank 16x16 icon per name, read from an .ico image built in memory.</summary>
		private static Icon GetIcon(string name)
		{
			if (!_icons.TryGetValue(name, out Icon icon))
			{
				icon = new Icon(new MemoryStream(BlankIco()));
				_icons.Add(name, icon);
			}
			return icon;
		}

		/// <summary>A 16x16 32-bit .ico file, all transparent: header, one directory entry, bitmap header, pixels, mask.</summary>
		private static byte[] BlankIco()
		{
			const int size = 16, pixels = size * size * 4, mask = size * 4, image = 40 + pixels + mask;
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
			w.Write((short)1); w.Write((short)32); w.Write(image); w.Write(6 + 16);
			w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
			w.Write(0); w.Write(pixels + mask); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			w.Write(new byte[pixels]);
			w.Write(new byte[mask]);
			return stream.ToArray();
		}
	}
}
