/*
 * Drives the Prirafen terminal against a pseudo-terminal set up by board.sh: the form opens
 * /tmp/calnoren-term, and each test writes the board's bytes into /tmp/calnoren-board, then fires
 * the form's timer tick once so it reads and shows them. xUnit builds a new instance per test, so
 * every test gets a fresh script run and form, closed in Dispose. Oscilloscope and curve-tracer
 * frames are built by Frame. Drawings are checked by pointing the form's Graphics fields at a
 * bitmap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prirafen;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The terminal on the board stand-in's pseudo-terminal; the test writes the board's bytes.
	/// </summary>
	public class PrirafenTests : IDisposable
	{
		static readonly string Out = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
		readonly Form1 f;

		public PrirafenTests()
		{
			// Runs board.sh start and waits for it to end, so the form opens its port only after
			// the script has finished.
			Process.Start("sh", Path.Combine(Out, "board.sh") + " start").WaitForExit();
			Ui.AnswerMessages();
			f = new Form1("/tmp/calnoren-term", "9600");
			f.Show();
			Ui.Pump();
		}

		public void Dispose()
		{
			f.Close();
		}

		/// <summary>
		/// The board sends data; one tick of the terminal's timer reads it.
		/// </summary>
		void Board(params byte[] data)
		{
			// FileMode.Open needs the board side to exist already; it comes from the script run in
			// the constructor.
			using (var s = new FileStream("/tmp/calnoren-board", FileMode.Open, FileAccess.Write))
				s.Write(data, 0, data.Length);
			var port = Ui.Get<System.IO.Ports.SerialPort>(f, "serialPort1");
			// Waits up to 100 × 10 ms for all the bytes to reach the form's port, and stops early
			// once the port is closed, as it is after an overflow.
			for (int i = 0; i < 100 && port.IsOpen && port.BytesToRead < data.Length; i++) Thread.Sleep(10);
			Ui.Call(f, "timer1_Tick", null, EventArgs.Empty);
		}

		static byte[] Frame(string tag, params int[] body)
		{
			// A frame is the tag's bytes, the body and one checksum byte; the sum leaves out the
			// tag and keeps its low 8 bits. For example, the body 128, 4, 10, 20, F6h, ECh sums to
			// 644 and gives 84h.
			return tag.Select(c => (byte)c).Concat(body.Select(b => (byte)b)).Concat(new[] { (byte)body.Sum() }).ToArray();
		}

		string Text(string label) { return Ui.Get<Label>(f, label).Text; }

		[Fact]
		public void TextAndHexShowEveryByteAndTrimAt300()
		{
			// Non-printing bytes show as spaces in the text label; the hex label gives two digits
			// and a space per byte.
			Board(0x41, 0x42, 0x01, 0x7F);
			Assert.Equal("AB  ", Text("labelRxChar"));
			Assert.Equal("41 42 01 7F ", Text("labelRxHex"));
			// 101 bytes would make 303 hex characters, over 300, so the labels drop 10 bytes'
			// worth: 30 hex and 10 text characters.
			Board(Enumerable.Repeat((byte)0x30, 97).ToArray());
			Assert.Equal(303 - 30, Text("labelRxHex").Length);
			Assert.Equal(101 - 10, Text("labelRxChar").Length);
		}

		[Fact]
		public void OscilloscopeDrawsGoodFramesAndDropsBadChecksums()
		{
			Ui.Call(f, "oscilloscopeToolStripMenuItem_Click", null, EventArgs.Empty);
			Assert.Equal("Mode: Ocilloscope", Text("labelReceived"));
			// The fourth body value is the sample count. F6h and ECh are read as signed -10 and
			// -20.
			var body = new[] { 128, 4, 10, 20, 0xF6, 0xEC };
			Board(Frame("SCP", body));
			Assert.Equal(4, Ui.Get<int>(f, "currentsample"));
			Assert.Equal(new sbyte[] { 10, 20, -10, -20 }, Ui.Get<sbyte[]>(f, "value").Take(4).ToArray());
			byte[] bad = Frame("SCP", 128, 4, 1, 2, 3, 4);
			// Flipping one bit of the checksum makes the frame fail, and the sample count stays at
			// 4.
			bad[bad.Length - 1] ^= 1;
			Board(bad);
			Assert.Equal(4, Ui.Get<int>(f, "currentsample"));
		}

		/// <summary>
		/// The panel's drawing goes to a bitmap that the test reads.
		/// </summary>
		System.Drawing.Bitmap Panel(string gc)
		{
			// Ui.Set replaces the named Graphics field, so the form's drawing lands on this
			// 520×260 bitmap.
			var bmp = new System.Drawing.Bitmap(520, 260);
			Ui.Set(f, gc, System.Drawing.Graphics.FromImage(bmp));
			return bmp;
		}

		/// <summary>
		/// Compares ARGB values because Color equality also looks at how the colour was named.
		/// </summary>
		static bool Green(System.Drawing.Bitmap b, int x, int y) { return b.GetPixel(x, y).ToArgb() == System.Drawing.Color.Green.ToArgb(); }

		[Fact]
		public void OscilloscopeScreenOfSeveralFramesIsOneTraceThatReplacesTheLast()
		{
			Ui.Call(f, "oscilloscopeToolStripMenuItem_Click", null, EventArgs.Empty);
			var bmp = Panel("gcPanelOscil");
			// 8 samples a screen (73 px apart) in frames of 4: the second half at 100 (y 28), then
			// a screen at 50 (y 78).
			Board(Frame("SCP", 8, 4, 0, 0, 0, 0).Concat(Frame("SCP", 8, 4, 100, 100, 100, 100)).ToArray());
			Assert.True(Green(bmp, 400, 28));
			Board(Frame("SCP", 8, 4, 50, 50, 50, 50).Concat(Frame("SCP", 8, 4, 50, 50, 50, 50)).ToArray());
			// The second screen at 50 erases the trace at 100.
			Assert.False(Green(bmp, 400, 28));
			Assert.True(Green(bmp, 400, 78));
		}

		[Fact]
		public void CurveTracerTakesTraFrames()
		{
			// a half-received oscilloscope frame is dropped with its mode
			Ui.Call(f, "oscilloscopeToolStripMenuItem_Click", null, EventArgs.Empty);
			// Take(8) keeps the tag and five body bytes but leaves out the checksum.
			Board(Frame("SCP", 128, 100, 1, 2, 3).Take(8).ToArray());
			Ui.Call(f, "curveTracerToolStripMenuItem_Click", null, EventArgs.Empty);
			var bmp = Panel("gcPanelTracer");
			// Body: delta Ib 10, then 2 and 2, then (Vce, Ic) pairs for each curve: (0,0),(100,50)
			// and (0,0),(100,90). x is 2·Vce and y is 256 − Ic, so (100, 90) lands at (200, 166),
			// and (100, 211) lies midway along it.
			Board(Frame("TRA", 10, 2, 2, 0, 0, 100, 50, 0, 0, 100, 90));
			// the second curve runs from (0, 256) to (200, 166)
			Assert.True(Green(bmp, 100, 211));
			Assert.Equal("Mode: Curve Tracer  (delta Ib= 10 uA)", Text("labelReceived"));
			var ic = Ui.Get<int[,]>(f, "Ic");
			var vce = Ui.Get<int[,]>(f, "Vce");
			Assert.Equal(new[] { 50, 90 }, new[] { ic[0, 1], ic[1, 1] });
			Assert.Equal(100, vce[1, 1]);
			Assert.Equal(200, Ui.Get<int[,]>(f, "oldxf")[1, 1]);
			// A frame of one curve replaces both.
			Board(Frame("TRA", 10, 1, 2, 0, 0, 100, 50));
			Assert.False(Green(bmp, 100, 211));
		}

		[Fact]
		public void StopDropsBytesAndOverflowStopsUntilStart()
		{
			var button = Ui.Get<Button>(f, "button1");
			button.PerformClick();
			Assert.Equal("Start", button.Text);
			// While stopped, incoming bytes are dropped and the label stays empty.
			Board(0x41);
			Assert.Equal("", Text("labelRxChar"));
			button.PerformClick();
			// 400 bytes at once trigger the overflow, which closes the port and puts the button
			// back to Start.
			Board(Enumerable.Repeat((byte)0x31, 400).ToArray());
			Assert.Equal("Comm OverFlow", Text("labelOverflow"));
			Assert.Equal("Start", button.Text);
			Assert.False(Ui.Get<System.IO.Ports.SerialPort>(f, "serialPort1").IsOpen);
			button.PerformClick();
			Assert.Equal("Stop", button.Text);
			Board(0x5A);
			// Only the new byte shows, so none of the 400 bytes that caused the overflow were
			// kept.
			Assert.Equal("Z", Text("labelRxChar"));
		}

		[Fact]
		public void PortThatCannotOpenGivesAMessage()
		{
			Ui.AnswerMessages();
			using (var g = new Form1("/dev/nonexistent-port", "9600"))
			{
				g.Show();
				Ui.Pump();
			}
			// Assert.Single checks that the failed open gave exactly one message.
			Assert.StartsWith("Cannot open serial port /dev/nonexistent-port at 9600", Assert.Single(Ui.Messages));
		}
	}
}
