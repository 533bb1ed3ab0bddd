using System;
using System.Diagnostics;
using System.IO;
using Dravetec;

namespace Tests
{
	/// <summary>
	/// Builds a simulated system as a user would: an .asm assembled with as31, a cnx naming it, and
	/// Dravetec's Form1 opened on the cnx.
	/// </summary>
	static class Sim
	{
		public static void Assemble(string folder, string name, string asm)
		{
			File.WriteAllText(Path.Combine(folder, name + ".asm"), "\t.org 0\n" + asm + "\n");
			var psi = new ProcessStartInfo("as31", "-l " + name + ".asm");
			psi.WorkingDirectory = folder;
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			using (var p = Process.Start(psi))
			{
				string err = p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0) throw new Exception("as31: " + err);
			}
		}

		/// <summary>
		/// One micro running asm; pins names the nodes of P0.0.. in order ("" for none).
		/// </summary>
		public static Form1 Open(string asm, string pins = "", string more = "", string folder = null)
		{
			folder = folder ?? Ui.Folder();
			Assemble(folder, "prog", asm);
			return OpenCnx(folder, "Uprog.asm " + pins + "\n" + more);
		}

		public static Form1 OpenCnx(string folder, string cnx)
		{
			Ui.AnswerMessages();
			var f = new Form1(Ui.Write(folder, "sys.cnx", cnx));
			f.Show();
			Ui.Pump();
			return f;
		}

		public static Micro Micro(Form1 f, int i = 0)
		{
			return Ui.Get<Micro[]>(f, "micros")[i];
		}

		/// <summary>
		/// Steps micro m until it loops on itself ("done: sjmp done") or n instructions ran.
		/// </summary>
		public static Micro Run(Form1 f, int n = 100000, int i = 0)
		{
			Micro m = Micro(f, i);
			for (int k = 0; k < n; k++)
			{
				int pc = m.pc;
				f.Step(m);
				if (m.pc == pc) break;
			}
			return m;
		}

		/// <summary>
		/// Steps micro m until cond holds; returns its time then.
		/// </summary>
		public static double Until(Form1 f, Func<Micro, bool> cond, int i = 0, int n = 100000)
		{
			Micro m = Micro(f, i);
			for (int k = 0; k < n && !cond(m); k++) f.Step(m);
			Xunit.Assert.True(cond(m), "condition never held");
			return m.microTime;
		}
	}
}
