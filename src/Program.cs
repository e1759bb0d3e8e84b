/*
 * Starts the Windows Forms app and passes the command-line arguments to the main form.
 */
using System;
using System.Windows.Forms;

namespace httpPrintServer
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// Runs the message loop on this thread until the form closes.
			Application.Run(new Form1 { runArgs = args });
		}
	}
}
