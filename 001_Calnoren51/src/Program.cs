using System;
using System.Windows.Forms;

namespace Calnoren51
{
    static class Program
    {
        /// <summary>
        /// Calnoren51.exe [file.cnx]: opens the project window and, given a file, loads it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1.ReadConfig();
            Form1 f = new Form1();
            if (args.Length > 0) f.Load += (s, e) => f.OpenProject(args[0]);
            Application.Run(f);
        }
    }
}
