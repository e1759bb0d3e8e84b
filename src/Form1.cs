/*
 * Window that reads the listen prefix, printer name and copy count from the current user's
 * registry and runs an HTTP listener that prints through a printClass bound to that printer. Load
 * closes the form when the settings key is absent, shows the prefix, and starts the service at
 * once when runArgs holds "/hide". One button starts or stops the service, using its own caption
 * as the state. The printer button stores the chosen printer and copies back to the registry.
 * Minimizing hides the window behind a tray icon, and double-clicking the icon restores it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Drawing.Html;
using TheArtOfDev.HtmlRenderer.WinForms;
using System.Web;

namespace httpPrintServer
{	
	public class Form1 : Form
	{
		#region Методы перетаскивания без заголовка
		[DllImport("user32", CharSet = CharSet.Auto)]
		internal static extern bool PostMessage(IntPtr hWnd, uint Msg, uint WParam, uint LParam);
		[DllImport("user32", CharSet = CharSet.Auto)]
		internal static extern bool ReleaseCapture();

	    private const uint WM_SYSCOMMAND = 0x112;
	    private const uint DOMOVE = 0xF012;            
	    private const uint DOSIZE = 0xF008;
		#endregion
		/// <summary>
		/// Stays null until startService runs, so closing the form checks it before stopping.
		/// </summary>
		private httpListener server;
		public string[] runArgs;
		
		private IContainer components;
		private Button button1;
		private Button button2;
		private NotifyIcon notifyIcon1;
		private Label label1;
		
		#region Загрузка настроект из реестра
		public bool loadSettings(){
			string RegistryPath = "Software\\TelsaVio";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
			// A missing key means no saved settings, and Form1_Load then closes the form.
			if (key == null) { return false; }
			// short.Parse throws when Copies is absent or not numeric; SetValue stores a short as
			// a string value, so the cast to string holds for what saveSettings writes.
			defConfig.Copies 	  = short.Parse((string)key.GetValue("Copies"));
			defConfig.prefString  =  		   (string)key.GetValue("prefString");
			defConfig.PrinterName =  		   (string)key.GetValue("PrinterName");
			key.Close();
			return true;
		}
		public void saveSettings(){
			string RegistryPath = "Software\\TelsaVio";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
			// The first save creates the key when it does not exist yet.
			if (key == null) { key = Registry.CurrentUser.CreateSubKey(RegistryPath); }
			key.SetValue("Copies",   defConfig.Copies);
			key.SetValue("prefString",   defConfig.prefString);
			key.SetValue("PrinterName", defConfig.PrinterName);
			key.Close();
		}
		public settingStruct defConfig = new settingStruct();
		#endregion
		public Form1(){
			InitializeComponent();
		}
		
		void Form1_Load(object sender, EventArgs e)
		{
			notifyIcon1.BalloonTipText = "Приложение работает";
			notifyIcon1.BalloonTipTitle = "TelsaVio";
			notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
			if (!loadSettings()) {
				MessageBox.Show("Произведите установку приложения!");
				Close();
			}
			label1.Text=defConfig.prefString;		
			// runArgs must be assigned before Load fires, because a null array throws here.
			foreach (var item in runArgs) {
				if (item.Equals("/hide")) { startService(button1); }
			}
		}
		#region Сеть
		public void updateGUI(){
        	Application.DoEvents();
		}
		void startService(object sender){
			// "null" is the default name from settingStruct and means no printer has been chosen,
			// so nothing starts and the caption stays unchanged.
			if (defConfig.PrinterName.Equals("null")) { return; }
			((Button)sender).Text="Остановить";
			printClass printClassObj = new printClass(defConfig.PrinterName, defConfig.Copies);
			server =new httpListener(this, printClassObj);
			server.start(new[]{defConfig.prefString});
			// Minimizing raises Form1_Resize, which hides the window into the tray.
			this.WindowState = FormWindowState.Minimized;
		}
		void button1_Click(object sender, EventArgs e)
		{
			if (((Button)sender).Text.Equals("Запустить")) { 
				startService(sender);
			} else {
				((Button)sender).Text="Запустить";
				server.stop();
			}
		}		
		#endregion
		
		void button2_Click(object sender, EventArgs e)
		{
			PrintDialog dialog = new PrintDialog();
			if (dialog.ShowDialog() == DialogResult.OK) {
				defConfig.PrinterName = dialog.PrinterSettings.PrinterName;
				defConfig.Copies 	  = dialog.PrinterSettings.Copies;
			}
			// Runs on Cancel too, rewriting the current values unchanged.
			saveSettings();
		}
		#region Корректное закрытие
		void Form1_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (server != null) { server.stop(); }
		}
		#endregion
		void Form1_MouseDown(object sender, MouseEventArgs e)
		{
			ReleaseCapture();
			// Releasing capture and then posting the move system command lets a press anywhere in
			// the client area drag the window.
			PostMessage(this.Handle, WM_SYSCOMMAND, DOMOVE, 0);
		}
		void Form1_Resize(object sender, EventArgs e)
		{
			if (FormWindowState.Minimized == WindowState)
			{
				notifyIcon1.Visible = true;
				// The balloon shows for 500 ms before Hide takes the window off screen.
				notifyIcon1.ShowBalloonTip(500);
				Hide();
			}
			else if (WindowState == FormWindowState.Normal)
			{
				notifyIcon1.Visible = false;
			}
		}
		
		void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Show();
			this.WindowState = FormWindowState.Normal;
			notifyIcon1.Visible = false;
		}

		void label1_Click(object sender, EventArgs e)
		{
			
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
			button1 = new Button();
			button2 = new Button();
			notifyIcon1 = new NotifyIcon(components);
			label1 = new Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			button1.Location = new Point(225, 204);
			button1.Name = "button1";
			button1.Size = new Size(156, 47);
			button1.TabIndex = 0;
			button1.Text = "Запустить";
			button1.UseVisualStyleBackColor = true;
			button1.Click += new EventHandler(button1_Click);
			// 
			// button2
			// 
			button2.Location = new Point(225, 151);
			button2.Name = "button2";
			button2.Size = new Size(156, 47);
			button2.TabIndex = 2;
			button2.Text = "Принтер";
			button2.UseVisualStyleBackColor = true;
			button2.Click += new EventHandler(button2_Click);
			// 
			// notifyIcon1
			// 
			notifyIcon1.Icon = (Icon)resources.GetObject("notifyIcon1.Icon");
			notifyIcon1.Text = "PrinterREST";
			notifyIcon1.MouseDoubleClick += new MouseEventHandler(notifyIcon1_MouseDoubleClick);
			// 
			// label1
			// 
			label1.Location = new Point(31, 226);
			label1.Name = "label1";
			label1.Size = new Size(169, 23);
			label1.TabIndex = 1;
			label1.TextAlign = ContentAlignment.MiddleCenter;
			label1.Click += new EventHandler(label1_Click);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackgroundImage = TelsaVio.Properties.Resources.ce23;
			this.ClientSize = new Size(406, 263);
			this.Controls.Add(label1);
			this.Controls.Add(button1);
			this.Controls.Add(button2);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "Form1";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "TelsaVio";
			this.FormClosed += new FormClosedEventHandler(Form1_FormClosed);
			this.Load += new EventHandler(Form1_Load);
			this.MouseDown += new MouseEventHandler(Form1_MouseDown);
			this.Resize += new EventHandler(Form1_Resize);
			this.ResumeLayout(false);
		}
		
	}
}
