/*
 * Prints either an image downloaded from a URL or posted HTML on a fixed printer and copy count,
 * through a single PrintDocument whose PrintPage handler chooses the mode from img. doPrint sets
 * img, prints, then clears it, so later HTML jobs take the HTML path. printHTML renders the HTML
 * to an image only to learn its size, which then bounds the layout container in the handler. Print
 * is synchronous, so the fields set before it are the ones the handler reads.
 */
using System.Web;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Html;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace httpPrintServer
{
	internal class printClass 
	{
		private PrintDocument printDocument;
		private System.Windows.Forms.WebBrowser webBrowserForPrinting;
		
		private string htmlPage;
		private Size imgSize;
		
		private string pngUrl = "";
		private Image img;
		
		public printClass(string _PrinterName, short _Copies)
		{
			printDocument = new PrintDocument();
			printDocument.PrinterSettings.PrinterName = _PrinterName;
			printDocument.PrinterSettings.Copies = _Copies;
			// Prints without the progress dialog the default controller shows.
			printDocument.PrintController = new StandardPrintController();
			printDocument.PrintPage += (sender, args) =>
		    {
		        var g = args.Graphics;
		        if (img != null) { g.DrawImage(img, new Rectangle(new Point(0, 0), img.Size)); return; }
		        var container = new InitialContainer(htmlPage);
				
		        container.SetBounds(new Rectangle(new Point(0, 0), imgSize));
		        container.MeasureBounds(g);
		        container.Paint(g);
		    };
		}		
		public void printHTML(string html)
		{
			try{
			htmlPage=html;
			// The rendered image serves only for its width and height and is disposed right after.
			var imgSrc = TheArtOfDev.HtmlRenderer.WinForms.HtmlRender.RenderToImage(html);
			imgSize = new Size(imgSrc.Width, imgSrc.Height);
			imgSrc.Dispose();
			
			printDocument.Print();
			}catch (IOException aex){MessageBox.Show(aex.Message);}
		}
		
		public void doPrint(string _imgUrl){
			pngUrl = HttpUtility.UrlDecode(_imgUrl);
			img = Image.FromStream(new MemoryStream(new WebClient().DownloadData(pngUrl)));
			// The finally clears img even when printing throws.
			try { printDocument.Print(); } finally { img = null; }
		}

	}
}
