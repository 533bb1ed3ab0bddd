using System;
using System.Windows.Forms;

namespace Dravetec
{
	static class Program
	{
		/// <summary>
		/// Dravetec.exe file.cnx: the simulator on that system.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1(args.Length > 0 ? args[0] : null));
		}
	}
}
