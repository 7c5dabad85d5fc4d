// Stand-in for the host program's API: drawing of window parts.
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.EnvironmentAPI
{
	public static class Draw
	{
		/// <summary>Draws a caption bar over bounds with text limited to textWidth pixels.</summary>
		public static void DrawWindowCaption(Control control, Graphics graphics, Rectangle bounds, int textWidth, string text, bool active)
		{
			using (var back = new SolidBrush(active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption))
				graphics.FillRectangle(back, bounds);
			var textBounds = new Rectangle(bounds.Left + 2, bounds.Top, System.Math.Max(0, textWidth), bounds.Height);
			TextRenderer.DrawText(graphics, text, control.Font, textBounds,
				active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
		}
	}
}
