/*
 * Exercises the project window by writing .cnx project files, listings and batch scripts into
 * temporary folders and checking the buttons, flags and files the window produces. Window() must
 * run first in each test, because it sets up message capture and reads the configuration before
 * building the form. Micro's static fields (numberOfMicros, disableRun, calnorenPath) are shared
 * across tests and are reset by each OpenProject call. The button tests run shell scripts through
 * chmod, so they need a Unix-like host.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Calnoren51;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The project window, with Micro and Form1 joined as Program joins them.
	/// </summary>
	public class CalnorenTests
	{
		/// <summary>
		/// Captures message boxes, reads the configuration, then builds and shows the form and
		/// pumps its messages. Messages raised later can be checked through Ui.Messages.
		/// </summary>
		static Form1 Window()
		{
			Ui.AnswerMessages();
			Form1.ReadConfig();
			var f = new Form1();
			f.Show();
			Ui.Pump();
			return f;
		}

		static readonly int Red = Color.Red.ToArgb();

		[Fact]
		public void OpensAProjectWithItsProgramsAndNodFile()
		{
			string dir = Ui.Folder();
			string cnx = Ui.Write(dir, "p.cnx", "Uone.asm 10 11\nUtwo.c\nAtrace 0 100\nN10 CLK\nBBUS 2 10 11\nFRX 12 9600\nSSW 10 0 1 0\n");
			using (var f = Window())
			{
				f.OpenProject(cnx);
				Assert.Equal(2, Micro.numberOfMicros);
				Assert.Equal(new[] { "one.asm", "--E->", "one.lst", "two.c", "--C->", "two.lst" },
					new[] { Form1.srcButton[0].Text, Form1.ensButton[0].Text, Form1.lstButton[0].Text,
						Form1.srcButton[1].Text, Form1.ensButton[1].Text, Form1.lstButton[1].Text });
				Assert.True(Form1.srcButton[1].Visible);
				Assert.False(Form1.srcButton[2].Visible);
				// The hex file sits in the project folder and takes the source name with a .hex
				// extension.
				Assert.Equal(Path.Combine(dir, "one.hex"), Form1.micro[0].hexFileName);
				Assert.Equal(new[] { "N10 CLK", "BBUS 2 10 11", "FRX 12 9600" }, File.ReadAllLines(Path.Combine(dir, "trace.nod")));
				// No listing exists yet, so the listing button turns red and running is blocked.
				Assert.Equal(Red, Form1.lstButton[0].BackColor.ToArgb());
				Assert.True(Micro.disableRun);
			}
		}

		[Fact]
		public void FifthProgramAndMissingProjectAreRefused()
		{
			string dir = Ui.Folder();
			// Five programs against a limit of four: the fifth is dropped with a message.
			string cnx = Ui.Write(dir, "p.cnx", "Ua.asm\nUb.asm\nUc.asm\nUd.asm\nUe.asm\n");
			using (var f = Window())
			{
				f.OpenProject(cnx);
				Assert.Equal(4, Micro.numberOfMicros);
				Assert.True(Form1.srcButton[3].Visible);
				Assert.Contains("Error in CNX file: Too many micros, extra ignored", Ui.Messages);
				// An empty project leaves no micros and hides every program button. A missing
				// project only raises a message.
				f.OpenProject(Ui.Write(dir, "empty.cnx", ""));
				Assert.Equal(0, Micro.numberOfMicros);
				Assert.False(Form1.srcButton[0].Visible);
				f.OpenProject(Path.Combine(dir, "none.cnx"));
				Assert.Contains("CNX file not found", Ui.Messages);
			}
		}

		/// <summary>
		/// Writes source "x", a one-record hex file and, unless lst is null, a listing. The
		/// source's write time is set to now + srcAge - 60 s, so by default it is a minute older
		/// than the listing; srcAge 120 makes it a minute newer, which marks the listing as out of
		/// date.
		/// </summary>
		static void Listing(string dir, string name, string lst, int srcAge = 0)
		{
			string src = Ui.Write(dir, name, "x");
			File.WriteAllText(Path.ChangeExtension(src, "hex"), ":00000001FF\n");
			if (lst != null) File.WriteAllText(Path.ChangeExtension(src, "lst"), lst);
			File.SetLastWriteTime(src, DateTime.Now.AddSeconds(srcAge - 60));
		}

		[Fact]
		public void ListingsWithErrorsOldOrMissingTurnRedAndBlockRunning()
		{
			string dir = Ui.Folder();
			// An assembler listing counts as having errors when it holds a "* Warning" line. A C
			// listing counts as bad with "Errors: 3" and as good with "Errors: none".
			Listing(dir, "err.asm", "0000: 74 01  mov a,#1\n* Warning, line 3, syntax error\n0002: 80 FE  sjmp $\n");
			Listing(dir, "ok.asm", "0000: 74 01  mov a,#1\n");
			Listing(dir, "cbad.c", "code\nErrors: 3\n");
			Listing(dir, "cok.c", "code\nErrors: none\n");
			Listing(dir, "old.asm", "0000: 74 01  mov a,#1\n", 120);
			Listing(dir, "gone.asm", null);
			string cnx = Ui.Write(dir, "p.cnx", "Uerr.asm\nUok.asm\nUcbad.c\nUcok.c\n");
			using (var f = Window())
			{
				f.OpenProject(cnx);
				Assert.Equal(new[] { true, false, true, false }, Form1.micro.Select(m => m.badLst).ToArray());
				Assert.True(Form1.micro[0].lstHasErrors && Form1.micro[2].lstHasErrors);
				Assert.Equal(Red, Form1.lstButton[2].BackColor.ToArgb());
				Assert.NotEqual(Red, Form1.lstButton[3].BackColor.ToArgb());
				// one good listing checked after a bad one does not enable running
				Assert.True(Micro.disableRun);
				// old.asm has an out-of-date listing and gone.asm has none, so running stays
				// blocked.
				f.OpenProject(Ui.Write(dir, "q.cnx", "Uold.asm\nUgone.asm\nUok.asm\n"));
				Assert.True(Form1.micro[0].lstIsNotUpdated);
				Assert.True(Form1.micro[1].lstDoesNotExist);
				Assert.True(Micro.disableRun);
				f.OpenProject(Ui.Write(dir, "r.cnx", "Uok.asm\nUcok.c\n"));
				Assert.False(Micro.disableRun);
			}
		}

		static string Recorded(string file)
		{
			// Polls for up to 100 × 50 ms = 5 s, then waits 50 ms more so the script can finish
			// writing. The file is deleted so that the next call sees only the next run.
			for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
			Thread.Sleep(50);
			string s = File.ReadAllText(file).Trim();
			File.Delete(file);
			return s;
		}

		[Fact]
		public void ButtonsRunTheirBatchFiles()
		{
			string dir = Ui.Folder();
			string tools = Ui.Folder();
			string record = Path.Combine(dir, "ran.txt");
			foreach (string b in new[] { "editar", "simular", "depurar", "terminal" })
			{
				// Each script writes its own name and its first argument into ran.txt.
				string bat = Ui.Write(tools, b + ".bat", "#!/bin/sh\necho \"" + b + " $1\" > " + record + "\n");
				System.Diagnostics.Process.Start("chmod", "+x " + bat).WaitForExit();
			}
			Listing(dir, "p.asm", "0000: 00  nop\n");
			string cnx = Ui.Write(dir, "p.cnx", "Up.asm\n");
			using (var f = Window())
			{
				// Set after the window is built so that every button looks for its scripts in the
				// tools folder.
				Micro.calnorenPath = tools;
				f.OpenProject(cnx);
				Form1.srcButton[0].PerformClick();
				Assert.Equal("editar " + Path.Combine(dir, "p.asm"), Recorded(record));
				Form1.lstButton[0].PerformClick();
				Assert.Equal("editar " + Path.Combine(dir, "p.lst"), Recorded(record));
				f.simButton_Click(null, EventArgs.Empty);
				Assert.Equal("simular " + cnx, Recorded(record));
				Ui.Call(f, "dbgButton_Click", null, EventArgs.Empty);
				Assert.Equal("depurar " + cnx, Recorded(record));
				Ui.Call(f, "termButton_Click", null, EventArgs.Empty);
				// The terminal script gets no argument; Trim removes the trailing space.
				Assert.Equal("terminal", Recorded(record));
				Ui.Call(f, "helpButton_Click", null, EventArgs.Empty);
				Assert.Equal("editar " + Path.Combine(tools, "ayuda.txt"), Recorded(record));
				// the ensambla.bat that the folder lacks
				Form1.ensButton[0].PerformClick();
				Assert.Contains(Path.Combine(tools, "ensambla.bat") + " not found", Ui.Messages);
			}
		}

		[Fact]
		public void AssemblingMendsTheListingAndSimulateWaitsForIt()
		{
			string dir = Ui.Folder();
			// movx cannot address p1, so assembling this source produces a listing with errors.
			string src = Ui.Write(dir, "p.asm", "\t.org 0\n\tmovx p1,a\n");
			string cnx = Ui.Write(dir, "p.cnx", "Up.asm\n");
			using (var f = Window())
			{
				f.OpenProject(cnx);
				f.ensButton_Click(Form1.ensButton[0], EventArgs.Empty);
				Assert.True(Form1.micro[0].lstHasErrors);
				Assert.Equal(Red, Form1.lstButton[0].BackColor.ToArgb());
				f.simButton_Click(null, EventArgs.Empty);
				Ui.Pump();
				Assert.Contains("A listing has errors, is out of date or is missing: assemble first", Ui.Messages);
				File.WriteAllText(src, "\t.org 0\n\tmov p1,a\n");
				f.ensButton_Click(Form1.ensButton[0], EventArgs.Empty);
				Assert.False(Form1.micro[0].badLst);
				Assert.NotEqual(Red, Form1.lstButton[0].BackColor.ToArgb());
				Assert.False(Micro.disableRun);
			}
		}
	}
}
