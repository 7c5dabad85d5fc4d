// Stand-in for the host program's API: small WinForms controls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ValleTia.StudioAppFramework
{
	/// <summary>A label drawn over a horizontal gradient.</summary>
	public class GradientLabel : Label
	{
		public Color GradientStartColor { get; set; } = SystemColors.ActiveCaption;
		public Color GradientEndColor { get; set; } = SystemColors.Control;

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0)
				return;
			using (var brush = new LinearGradientBrush(ClientRectangle, GradientStartColor, GradientEndColor, LinearGradientMode.Horizontal))
				e.Graphics.FillRectangle(brush, ClientRectangle);
		}
	}

	/// <summary>A button drawn by its parent control in Bounds; clicking that area raises Click.</summary>
	public class InertButton
	{
		private readonly Control _parent;

		public InertButton(Control parent, Rectangle bounds, Image image, Image hotImage, bool visible)
		{
			_parent = parent;
			Bounds = bounds;
			Image = image;
			HotImage = hotImage;
			Visible = visible;
			parent.MouseClick += (s, e) =>
			{
				if (Visible && e.Button == MouseButtons.Left && Bounds.Contains(e.Location))
					Click?.Invoke(this, EventArgs.Empty);
			};
		}

		public Rectangle Bounds { get; set; }
		public Image Image { get; set; }
		public Image HotImage { get; set; }
		public bool Visible { get; set; }

		public event EventHandler Click;

		public void OnPaint(Graphics graphics)
		{
			if (Visible && Image != null)
				graphics.DrawImage(Image, Bounds);
		}
	}
}
