using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennoren;

namespace Tests
{
	/// <summary>
	/// The analyzer viewer on logs and .nod files that the tests write.
	/// </summary>
	public class ZennorenTests
	{
		/// <summary>
		/// A log of count nodes (2..count+1): the 42-byte header, then one mark per entry.
		/// </summary>
		static string Log(string dir, int count, IEnumerable<Tuple<double, int>> marks, string nod = null)
		{
			string path = Path.Combine(dir, "a.log");
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write("ARCHIVO DEL ANALIZADOR LOGICO DE CALNO".ToCharArray().Select(c => (byte)c).ToArray());
				w.Write(new byte[] { 13, 10, 0x1A, (byte)count });
				foreach (var m in marks)
				{
					w.Write(m.Item1);
					// node 2 in bit 7 of the first byte; Item2 has node 2 in bit 0
					for (int b = 0; b < (count + 7) / 8; b++)
					{
						int v = 0;
						for (int k = 0; k < 8; k++) if (((m.Item2 >> (b * 8 + k)) & 1) != 0) v |= 0x80 >> k;
						w.Write((byte)v);
					}
				}
			}
			if (nod != null) File.WriteAllText(Path.ChangeExtension(path, "nod"), nod);
			return path;
		}

		static Tuple<double, int> M(double t, int v) { return Tuple.Create(t, v); }

		static Form1 Open(string log)
		{
			Ui.AnswerMessages();
			var f = new Form1(log);
			f.Show();
			Ui.Pump();
			return f;
		}

		[Fact]
		public void ReadsTheHeaderAndEveryNodLine()
		{
			string dir = Ui.Folder();
			string log = Log(dir, 10, new[] { M(5, 0x3FF), M(20, 0), M(1005, 1) }, @"N2 CLK
N3
BDATA 2 4 5
BSHORT 3 4 5
B
BFAR 1 999
FRX 6 9600
F
N7 LAST");
			using (var f = Open(log))
			{
				Assert.Equal(10, f.nodeCount);
				Assert.Equal(3, f.markCount);
				Assert.Equal(5, f.firstTime);
				Assert.Equal(1005, f.lastTime);
				Assert.Equal(new[] { 0, 200, 240, 5, 1 }, f.orden.Take(5).ToArray());
				Assert.Equal("CLK", f.nodeNames[0]);
				Assert.Equal("DATA", f.nodeNames[200]);
				Assert.Equal(new[] { 2, 3 }, new[] { f.busNodeNumber[0, 0], f.busNodeNumber[0, 1] });
				Assert.Equal(1000000.0 / 9600, f.frameBitTime[0]);
				Assert.Equal(4, f.frameNode[0]);
				Assert.Equal(12, f.shownSignalCount);
				Assert.Equal(new[] {
					"Bad format in Node file: Node",
					"Bad format in Node file: Bus: Invalid param count (2)",
					"Bad format in Node file: Bus: Invalid param count (1)",
					"Bad format in Node file: Bus: Node number out of range",
					"Bad format in Node file: Frame" }, Ui.Messages);
			}
			string shortLog = Path.Combine(dir, "short.log");
			File.WriteAllBytes(shortLog, new byte[47]);
			using (var f = Open(shortLog)) Assert.Equal(new[] { "Log file does not exist or is empty" }, Ui.Messages);
			// an empty .nod is taken as missing; frames past the tenth are left out
			File.WriteAllText(Path.ChangeExtension(log, "nod"), "");
			using (var f = Open(log)) Assert.Equal(new[] { "Node file does not exist or is empty" }, Ui.Messages);
			File.WriteAllText(Path.ChangeExtension(log, "nod"), string.Concat(Enumerable.Range(0, 11).Select(i => "FR" + i + " 2 9600\n")));
			using (var f = Open(log)) Assert.Equal(10, f.frameCount);
		}

		/// <summary>
		/// Marks of a serial line on node 2 at 1000 baud (1000 us a bit) from t0: start, 8 bits
		/// LSB first, and the stop bit.
		/// </summary>
		static IEnumerable<Tuple<double, int>> Serial(double t0, int b, int stop)
		{
			yield return M(t0, 0);
			for (int i = 0; i < 8; i++) yield return M(t0 + 1000 * (i + 1), (b >> i) & 1);
			yield return M(t0 + 9000, stop);
			yield return M(t0 + 10000, 1);
		}

		static List<int> Decode(string log)
		{
			var got = new List<int>();
			using (var f = Open(log))
			{
				f.MarkLoad(0.5);
				while (f.MarkGoAhead() != -1.0)
					if (f.frameAvailable[0]) { f.frameAvailable[0] = false; got.Add(f.frameValCopy[0]); }
			}
			return got;
		}

		[Fact]
		public void MarkLoadDecodesBytesFramingErrorsAndGlitches()
		{
			string dir = Ui.Folder();
			var marks = new List<Tuple<double, int>> { M(0, 1) };
			marks.AddRange(Serial(1000, 0x41, 1));
			marks.AddRange(Serial(20000, 0x5A, 0));
			// a 100 us glitch: high again at mid start bit, seen at the next mark (node 3)
			marks.Add(M(40000, 0));
			marks.Add(M(40100, 1));
			marks.Add(M(45000, 3));
			marks.AddRange(Serial(50000, 0x33, 1));
			marks.Add(M(70000, 1));
			Assert.Equal(new[] { 0x41, 0x5A + 256, 0x33 }, Decode(Log(dir, 2, marks, "FRX 2 1000\n")));
		}

		[Fact]
		public void ScrolledWindowsDecodeEachByteFromItsStartBitToItsEnd()
		{
			string dir = Ui.Folder();
			var marks = new List<Tuple<double, int>> { M(0, 1) };
			int[] bytes = { 0x55, 0xA3, 0x4B, 0x3C, 0x7E };
			for (int i = 0; i < bytes.Length; i++) marks.AddRange(Serial(1000 + 11000 * i, bytes[i], i == 3 ? 0 : 1));
			using (var f = Open(Log(dir, 2, marks, "FRX 2 1000\n")))
			{
				// 1000 us a division; each window ends inside a byte that starts in it.
				f.zoom = 9;
				foreach (var w in new[] { Tuple.Create(14, 0x4B), Tuple.Create(25, 0x13C), Tuple.Create(36, 0x7E) })
				{
					f.cursor = w.Item1;
					f.DrawGraph();
					Assert.Equal(w.Item2, f.frameValCopy[0]);
				}
			}
		}

		[Fact]
		public void NoEdgeAtTheBorderAndTheCursorLeavesTheWaveformWhole()
		{
			string dir = Ui.Folder();
			using (var f = Open(Log(dir, 2, new[] { M(0, 0), M(500, 1), M(1040, 0) }, "N2 A\n")))
			using (var bmp = new System.Drawing.Bitmap(1000, 650))
			{
				f.gc = System.Drawing.Graphics.FromImage(bmp);
				f.zoom = 6;
				f.DrawGraph();
				Func<int, int, bool> blue = (x, y) => bmp.GetPixel(x, y).ToArgb() == System.Drawing.Color.Blue.ToArgb();
				// node A is high from 500 us (x 590) on; its fall at 1040 us lies past the window.
				Assert.True(blue(700, 115));
				Assert.False(blue(950, 122));
				f.MoveCursor(662, 200);
				f.MoveCursor(806, 200);
				Assert.True(blue(662, 115));
			}
		}

		[Fact]
		public void FindPatternStopsAtTheFirstMatchAndMissesPastTheWindow()
		{
			string dir = Ui.Folder();
			string log = Log(dir, 3, new[] { M(0, 0), M(100, 1), M(200, 3), M(300, 1), M(400, 3), M(5000, 7), M(9000, 0) }, "N2 A\nN3 B\nN4 C\n");
			using (var f = Open(log))
			{
				// 100 us a division: the window is 0..1000
				for (int i = 0; i < 3; i++) f.ServeKey(Keys.Add);
				Assert.Equal(6, f.zoom);
				f.pattern[0] = 1;
				f.pattern[1] = 1;
				Assert.Equal(0, f.FindPattern(false));
				Assert.Equal(200, f.cursorTime);
				Assert.Equal(0, f.FindPattern(false));
				Assert.Equal(400, f.cursorTime);
				// C high only at 5000, past the 0..1000 window: a plain search misses it, Shift goes there.
				f.pattern[2] = 1;
				f.FindPattern(false);
				Assert.Equal(400, f.cursorTime);
				Assert.Equal(0, f.FindPattern(true));
				Assert.Equal(5000, f.cursorTime);
				Assert.Equal(49, f.cursor);
				f.pattern[2] = 0;
				f.pattern[0] = 0;
				Assert.Equal(1, f.FindPattern(true));
			}
		}

		[Fact]
		public void PatternsCycleAndABusShowsItsDontCareDigits()
		{
			string dir = Ui.Folder();
			string nod = "N2 A\nBWIDE 10 3 4 5 6 7 8 9 10 11 12\n";
			using (var f = Open(Log(dir, 12, new[] { M(0, 0), M(10, 1) }, nod)))
			{
				// row 0 is node A: 2 (X) -> 0 -> 1 -> X
				var lab = f.labNodePatterns[0];
				foreach (string want in new[] { "0", "1", "X" })
				{
					f.ModifyPattern(lab);
					Assert.Equal(want, lab.Text);
				}
				// bus bits 0-3 = 1010, bits 4-5 don't care, bits 6-7 = 0, bits 8-9 don't care
				int[] p = { 0, 1, 0, 1, 2, 2, 0, 0, 2, 2 };
				for (int i = 0; i < 10; i++) f.pattern[i + 1] = p[i];
				Assert.Equal(0xA | (0x330 << 16), f.GetBusPattern(0));
				f.DrawPattern();
				Assert.Equal(" X?A", f.labNodePatterns[1].Text);
				f.ModifyPattern(f.labNodePatterns[1]);
				Assert.Equal(0, f.busBeingEdited);
				Assert.Equal(10, f.cb.Count(c => c != null));
				Assert.Equal(CheckState.Indeterminate, f.cb[4].CheckState);
				f.cb[4].CheckState = CheckState.Checked;
				Assert.Equal(1, f.pattern[5]);
				f.formAux1.Close();
				Assert.Equal(-1, f.busBeingEdited);
				Assert.Equal(" X?A", f.labNodePatterns[1].Text);
			}
		}

		[Fact]
		public void KeysZoomAndScrollWithinTheLog()
		{
			string dir = Ui.Folder();
			var marks = Enumerable.Range(0, 40).Select(i => M(i * 100, i & 1)).ToList();
			string nod = string.Concat(Enumerable.Range(2, 20).Select(n => "N" + n + " S" + n + "\n"));
			using (var f = Open(Log(dir, 20, marks, nod)))
			{
				// 3900 us need 500 us a division; 1000 us a division shows it all.
				Assert.Equal(8, f.zoom);
				Assert.Equal(0, f.detcurmax(f.first, f.last));
				f.ServeKey(Keys.Subtract);
				Assert.Equal(8, f.zoom);
				f.ServeKey(Keys.Add);
				Assert.Equal(7, f.zoom);
				Assert.Equal(10, f.detcurmax(f.first, f.last));
				f.ServeKey(Keys.End);
				Assert.Equal(10, f.cursor);
				f.ServeKey(Keys.F12);
				Assert.Equal(10, f.cursor);
				f.ServeKey(Keys.Home);
				f.ServeKey(Keys.F11);
				Assert.Equal(0, f.cursor);
				f.ServeKey(Keys.Next);
				Assert.Equal(4, f.cy);
				f.ServeKey(Keys.Prior);
				Assert.Equal(0, f.cy);
			}
			// logs of 3e9 and 2e10 us open at the widest levels, 500 s and 1000 s a division
			using (var f = Open(Log(dir, 2, new[] { M(0, 1), M(3e9, 0) })))
				Assert.Equal(26, f.zoom);
			using (var f = Open(Log(dir, 2, new[] { M(0, 1), M(2e10, 0) })))
			{
				Assert.Equal(27, f.zoom);
				Assert.Equal(10, f.detcurmax(f.first, f.last));
			}
		}

		[Fact]
		public void ClicksMoveTheCursorAndShowItsTimes()
		{
			string dir = Ui.Folder();
			using (var f = Open(Log(dir, 2, new[] { M(0, 0), M(500, 1), M(1000, 0) }, "N2 A\n")))
			{
				f.DrawGraph();
				Assert.Equal("0", f.labTAbs[0].Text);
				Assert.Equal("1000", f.labTAbs[5].Text);
				f.MoveCursor(230 + 360, 200);
				Assert.Equal(500, f.cursorTime);
				f.refTime = 200;
				f.DrawCursor();
				Assert.Contains("t=500 us", f.Controls.OfType<Label>().Select(l => l.Text).First(t => t.StartsWith("t=")));
				Assert.Contains("t-tref=300 us", f.Controls.OfType<Label>().Select(l => l.Text).First(t => t.StartsWith("t=")));
				f.DrawGraph();
				Assert.Equal("-200", f.labTRel[0].Text);
			}
		}
	}
}
