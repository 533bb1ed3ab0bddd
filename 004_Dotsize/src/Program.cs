using System;
using System.Windows.Forms;

namespace Dotsize
{
	static class Program
	{
		/// <summary>
		/// Dieser Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			// Must run before any window is created, otherwise it throws.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
