using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using httpPrintServer;
using Xunit;

public class Form1Tests
{
	const string prefix = "http://localhost:18082/";
	static readonly string pdfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

	static void install(string printer)
	{
		RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\TelsaVio");
		key.SetValue("Copies", "1");
		key.SetValue("prefString", prefix);
		key.SetValue("PrinterName", printer);
		key.Close();
	}

	static Form1 show(params string[] args)
	{
		var form = new Form1 { runArgs = args };
		form.Show();
		Application.DoEvents();
		return form;
	}

	// Lets the X events of the form settle, so that a closed form has stopped its server before the next one starts.
	static void pump()
	{
		for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(30); }
	}

	static void close(Form1 form)
	{
		form.Close();
		pump();
	}

	static Button button1(Form1 form) { return (Button)form.Controls["button1"]; }

	// The server thread starts listening a moment after the start: a refused call is tried again for two seconds.
	static string send(Func<WebClient, string> call)
	{
		for (int i = 0; ; i++) {
			try { return call(new WebClient()); } catch (WebException) when (i < 20) { Thread.Sleep(100); }
		}
	}

	static string get(string path) { return send(client => client.DownloadString(prefix + path)); }

	static string postHtml(string html)
	{
		return send(client => client.UploadString(prefix + "htmlPrint", "htmlText=" + Uri.EscapeDataString(html)));
	}

	// Runs the action and returns the PDF that cups-pdf writes for it, once CUPS has no job left.
	static string newPdf(Action action)
	{
		Directory.CreateDirectory(pdfDir);
		var before = Directory.GetFiles(pdfDir);
		action();
		for (int i = 0; i < 120; i++) {
			var added = Directory.GetFiles(pdfDir).Except(before).FirstOrDefault();
			if (added != null && run("lpstat", "-o") == "") { return added; }
			Thread.Sleep(250);
		}
		throw new TimeoutException("no PDF in " + pdfDir);
	}

	static string run(string file, string args)
	{
		var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
		string output = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return output;
	}

	[Fact]
	public void HiddenStartServesFormAndPrintsPostedHtml()
	{
		install("PDF");
		var form = show("/hide");
		try {
			Assert.Equal("Остановить", button1(form).Text);
			Assert.Contains("<form action=\"./htmlPrint\" method=\"POST\">", get("form"));
			string pdf = newPdf(() => Assert.Equal("ok", postHtml("<p>Hello <b>TelsaVio</b> &amp; printer</p>")));
			Assert.Contains("Hello TelsaVio & printer", run("pdftotext", "\"" + pdf + "\" -"));
		} finally { close(form); }
	}

	[Fact]
	public void SavedPrinterChoiceIsLoadedAndPrintedWith()
	{
		install("null");
		var chooser = new Form1();
		chooser.loadSettings();
		// What button2_Click takes from the print dialog before it saves (the dialog itself is modal).
		chooser.defConfig.PrinterName = "PDF";
		chooser.defConfig.Copies = 2;
		chooser.saveSettings();
		var form = show("/hide");
		try {
			string pdf = newPdf(() => postHtml("<p>two copies</p>"));
			Assert.Matches(@"Pages:\s+2\s", run("pdfinfo", "\"" + pdf + "\""));
		} finally { close(form); }
	}

	[Fact]
	public void GetPrintPrintsPictureThenHtmlStillPrintsText()
	{
		install("PDF");
		string png = Path.Combine(Path.GetTempPath(), "telsavio-test.png");
		var picture = new System.Drawing.Bitmap(40, 30);
		System.Drawing.Graphics.FromImage(picture).Clear(System.Drawing.Color.Red);
		picture.Save(png, System.Drawing.Imaging.ImageFormat.Png);
		var form = show("/hide");
		try {
			string pdf = newPdf(() => get("print?url=" + Uri.EscapeDataString(new Uri(png).AbsoluteUri)));
			Assert.Contains(" image ", run("pdfimages", "-list \"" + pdf + "\""));
			pdf = newPdf(() => postHtml("<p>after picture</p>"));
			Assert.Contains("after picture", run("pdftotext", "\"" + pdf + "\" -"));
			// A print call that fails is answered with an error, and the server goes on serving.
			var error = Assert.Throws<WebException>(() => new WebClient().DownloadString(prefix + "print"));
			Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)error.Response).StatusCode);
			Assert.Contains("<form", get("form"));
			// The error box stays open beside the server; it is closed as the user would.
			Form box = null;
			for (int i = 0; i < 20 && box == null; i++) { pump(); box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Modal); }
			box.Invoke(new MethodInvoker(box.Close));
		} finally { close(form); }
	}

	[Fact]
	public void SecondClickStopsServer()
	{
		install("PDF");
		var form = show();
		try {
			button1(form).PerformClick();
			Assert.Contains("<form", get("form"));
			form.Show(); // as the tray icon's double-click does
			form.WindowState = FormWindowState.Normal;
			pump();
			button1(form).PerformClick();
			Assert.Equal("Запустить", button1(form).Text);
			Assert.Throws<WebException>(() => get("form"));
		} finally { close(form); }
	}

	[Fact]
	public void NoPrinterChosenKeepsServerStopped()
	{
		install("null");
		var form = show();
		try {
			button1(form).PerformClick();
			Assert.Equal("Запустить", button1(form).Text);
			Assert.Throws<WebException>(() => get("form"));
		} finally { close(form); }
	}

	[Fact]
	public void LoadSettingsFailsWithoutInstallation()
	{
		Registry.CurrentUser.DeleteSubKeyTree("Software\\TelsaVio", false);
		Assert.False(new Form1().loadSettings());
	}
}
