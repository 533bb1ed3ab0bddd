using System;
using System.Windows.Forms;

namespace Zennoren
{
	static class Program
	{
		/// <summary>
		/// Zennoren.exe file.log: the analyzer view of that log and the .nod beside it.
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
