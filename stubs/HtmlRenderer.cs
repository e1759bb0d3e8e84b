// Stand-in for the HTML renderer library (HtmlRenderer), which can't be had here:
// it draws the page's text without its tags, in a default font, within the bounds.
using System;
using System.Drawing;
using System.Drawing.Html;
using System.Text.RegularExpressions;
using System.Web;

namespace System.Drawing.Html
{
	public class InitialContainer
	{
		internal readonly string text;
		private RectangleF bounds;

		public InitialContainer(string html)
		{
			text = HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
		}
		public void SetBounds(Rectangle rect) { bounds = rect; }
		public void MeasureBounds(Graphics g) { bounds.Size = g.MeasureString(text, SystemFonts.DefaultFont, (int)bounds.Width); }
		public void Paint(Graphics g) { g.DrawString(text, SystemFonts.DefaultFont, Brushes.Black, bounds, new StringFormat(StringFormatFlags.NoClip)); }
	}
}

namespace TheArtOfDev.HtmlRenderer.WinForms
{
	public static class HtmlRender
	{
		public static Image RenderToImage(string html)
		{
			var container = new InitialContainer(html);
			SizeF size;
			using (var g = Graphics.FromImage(new Bitmap(1, 1))) { size = g.MeasureString(container.text, SystemFonts.DefaultFont); }
			var image = new Bitmap((int)Math.Ceiling(size.Width) + 1, (int)Math.Ceiling(size.Height) + 1);
			using (var g = Graphics.FromImage(image)) {
				container.SetBounds(new Rectangle(Point.Empty, image.Size));
				container.Paint(g);
			}
			return image;
		}
	}
}
