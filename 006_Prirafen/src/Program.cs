using System;
using System.Windows.Forms;

namespace Prirafen
{
    static class Program
    {
        /// <summary>
        /// Prirafen.exe PORT BAUD: the terminal on that serial port at that speed.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length < 2)
            {
                MessageBox.Show("Usage: Prirafen.exe PORT BAUD");
                return;
            }
            Application.Run(new Form1(args[0], args[1]));
        }
    }
}
