/*
 * Builds small 8051 systems from cnx text through the Sim and Ui helpers and checks what the
 * simulator makes of them: how many parts of each kind it keeps, the node levels that programs,
 * switches and keys set, the contents of both LCD kinds, and the analyzer log that Zennoren reads
 * back. Each test owns its Form1 in a using block. Tests that read the log close the form before
 * opening the file. Private fields and handlers are reached by name through Ui.Get and Ui.Call, so
 * renaming them breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dravetec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Systems loaded from cnx files: parts, nodes, LCDs and the analyzer log.
	/// </summary>
	public class DravetecSystemTests
	{
		/// <summary>
		/// Node for each micro pin, in order: eight pins on node 1, which later checks find high,
		/// then nodes 10-17 and 20-27, so P1.n sits on node 10+n and P2.n on node 20+n; pins past
		/// the list read as node 1, as the pins[31] check shows.
		/// </summary>
		const string Pins = "1 1 1 1 1 1 1 1 10 11 12 13 14 15 16 17 20 21 22 23 24 25 26 27";

		[Fact]
		public void CnxLoadsEveryLineType()
		{
			string dir = Ui.Folder();
			// The cnx text holds one line of each kind, including a blank line. The A line names
			// the log file (trace.log) and the window; its second number becomes
			// analyzerFinalTime.
			using (var f = Sim.Open("done:\tsjmp done", Pins, @"Atrace 10 500
N10 SW
BDATA 2 10 11
FRX 12 9600

SFAST 10 0 1 0
KPUSH 11 1 0 1
LLED 1 17 2 2
H20 21 22 23 24 3
D30 31 32 40 41 42 43 44 45 46 47 1 1 1 1 4
C14 15 16 20", dir))
			{
				Assert.Equal(1, Ui.Get<int>(f, "microsCount"));
				// The S line and the K line both count as switches, so two switches come from
				// them.
				Assert.Equal(2, Ui.Get<int>(f, "switchesCount"));
				Assert.Equal(1, Ui.Get<int>(f, "ledsCount"));
				Assert.Equal(1, Ui.Get<int>(f, "hexesCount"));
				Assert.Equal(1, Ui.Get<int>(f, "stdlcdsCount"));
				Assert.Equal(1, Ui.Get<int>(f, "lcdsCount"));
				// 47 is the highest node on any line, here the D line's last data node.
				Assert.Equal(47, f.highestNode);
				Assert.Equal("SW", f.GetNodeId(10));
				var sw = Ui.Get<Switch[]>(f, "switches");
				Assert.Equal(2000, sw[0].but.TabIndex);
				Assert.Equal(1001, sw[1].but.TabIndex);
				Assert.Equal(3, Ui.Get<Led[]>(f, "leds")[0].nc);
				// Index 16 is the 17th entry of Pins, node 20.
				Assert.Equal(20, Sim.Micro(f).pins[16]);
				Assert.Equal(1, Sim.Micro(f).pins[31]);
				Assert.Equal(500.0, Ui.Get<double>(f, "analyzerFinalTime"));
				f.Close();
			}
			// The log is read only after the using block has ended; the checks pin fixed offsets,
			// so any change to the log's header length moves them.
			byte[] log = File.ReadAllBytes(Path.Combine(dir, "trace.log"));
			Assert.Equal(46, log[41]);
			Assert.Equal(new byte[] { 13, 10, 0x1A }, log.Skip(38).Take(3).ToArray());
		}

		[Fact]
		public void CnxErrorsAreReported()
		{
			string dir = Ui.Folder();
			Sim.Assemble(dir, "prog", "done:\tsjmp done");
			// With only a node line and no U line, one message comes while loading and a second
			// when the form gives up and closes.
			using (var f = Sim.OpenCnx(dir, "N10 X\n"))
			{
				Ui.Pump();
				Assert.Contains("No micro was defined in CNX file", Ui.Messages);
				Assert.Contains("No micro has been defined in Cnx file\nDravetec is going to close", Ui.Messages);
			}
			// Five U lines keep four micros and report the extra one.
			using (var f = Sim.OpenCnx(dir, string.Concat(Enumerable.Repeat("Uprog.asm\n", 5))))
			{
				Assert.Equal(4, Ui.Get<int>(f, "microsCount"));
				Assert.Contains("Error in CNX file: Too many micros, extra ignored", Ui.Messages);
			}
			Ui.AnswerMessages();
			string missing = Path.Combine(dir, "none.cnx");
			using (var f = new Form1(missing)) { f.Show(); Ui.Pump(); }
			Assert.Contains("CNX file not found (" + missing + ")", Ui.Messages);
			// U lines name an .asm file, but the loader looks for the .hex of the same base name
			// in the cnx folder, and that is the path the message shows.
			using (var f = Sim.OpenCnx(dir, "Unothere.asm\n"))
				Assert.Contains("Program file not found (" + Path.Combine(dir, "nothere.hex") + ")", Ui.Messages);
		}

		[Fact]
		public void NodesAreWiredAndOfPinsSwitchesAndKeys()
		{
			string dir = Ui.Folder();
			Sim.Assemble(dir, "a", "\tclr p1.0\nloop:\tmov 0x30,p1\n\torl p1,#0\n\tsjmp loop");
			Sim.Assemble(dir, "b", "loop:\tmov 0x30,p1\n\tsjmp loop");
			// Both micros put P1.0-P1.2 on nodes 10-12; P1.3 goes to node 0 for a and to node 1
			// for b. The S switch sits on node 11 and the K key on node 12.
			using (var f = Sim.OpenCnx(dir, "Ua.asm 1 1 1 1 1 1 1 1 10 11 12 0\nUb.asm 1 1 1 1 1 1 1 1 10 11 12 1\nSS 11 0 1 0\nKK 12 1 0 1\n"))
			{
				var a = Sim.Micro(f, 0);
				var b = Sim.Micro(f, 1);
				for (int i = 0; i < 20; i++) f.Step(b);
				// a pulls node 10 low for both; the switch is off, joining node 11 to ground.
				Assert.False(f.nodeStatus[10]);
				Assert.False(f.nodeStatus[11]);
				Assert.True(f.nodeStatus[12]);
				// b reads 0xFC: bits 0 and 1 low from nodes 10 and 11, bit 2 high from node 12,
				// bit 3 and up high from node 1; a's P1.3 is on node 0, so a reads 0xF4.
				Assert.Equal(0xFC, b.ram[0x30]);
				Assert.Equal(0xF4, a.ram[0x30]);
				// orl p1 reads the latch: the pins that others hold low stay 1 in it.
				Assert.Equal(0xFE, a.ram[0x90]);
				var sw = Ui.Get<Switch[]>(f, "switches");
				sw[0].but.PerformClick();
				Assert.True(f.nodeStatus[11]);
				// Holding the key pulls node 12 low; with node 11 now high, b's next reads give
				// 0xFA (bit 0 low, bit 1 high, bit 2 low).
				Ui.Call(f, "sw_MouseDown", sw[1].but, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.False(f.nodeStatus[12]);
				for (int i = 0; i < 20; i++) f.Step(b);
				Assert.Equal(0xFA, b.ram[0x30]);
				Ui.Call(f, "sw_MouseUp", sw[1].but, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.True(f.nodeStatus[12]);
				// Nodes 0 and 1 stay low and high through all of the switching.
				Assert.False(f.nodeStatus[0]);
				Assert.True(f.nodeStatus[1]);
			}
		}

		[Fact]
		public void ProgramLightsTheLedAndShowsAHexDigit()
		{
			using (var f = Sim.Open("\tmov p2,#0x0B\n\tclr p1.7\ndone:\tsjmp done", Pins, "LL 1 17 0 2\nH20 21 22 23 24 3"))
			{
				Sim.Run(f);
				var led = Ui.Get<Led[]>(f, "leds")[0];
				Assert.True(f.nodeStatus[led.nAnode] && !f.nodeStatus[led.nCathode]);
				var h = Ui.Get<Hex[]>(f, "hexes")[0];
				// The LED is checked from node levels, but h.val and the colour of the common
				// label are read after ShowAllPeripherals has run.
				f.ShowAllPeripherals();
				// P2.0-P2.3 on nodes 20-23 carry 0x0B, the digit's value; P2.4 on node 24 is 0 in
				// that same write, which estcomun and the red label reflect.
				Assert.Equal(0xB, h.val);
				Assert.False(h.estcomun);
				Assert.Equal(Color(System.Drawing.Color.Red), Color(h.labNcomun.ForeColor));
			}
		}

		/// <summary>
		/// Colours are compared as ARGB values, because Color equality also compares how the colour
		/// was named, so Color.Red and an equal FromArgb colour would differ.
		/// </summary>
		static int Color(System.Drawing.Color c) { return c.ToArgb(); }

		[Fact]
		public void ProgramTextReachesTheSerialLcd()
		{
			// Each character goes out on P1.5, clocked by pulses on P1.4: seven 0 bits, then the
			// eight data bits from bit 0 up (rrc moves bit 0 into C first), then a final 0, then a
			// pulse on P1.6. jz stops at the table's 0 byte.
			using (var f = Sim.Open(@"
	mov dptr,#msg
text:	clr a
	movc a,@a+dptr
	jz done
	acall send
	inc dptr
	sjmp text
send:	mov r7,#7
s1:	clr p1.5
	clr p1.4
	setb p1.4
	djnz r7,s1
	mov r7,#8
s2:	rrc a
	mov p1.5,c
	clr p1.4
	setb p1.4
	djnz r7,s2
	clr p1.5
	clr p1.4
	setb p1.4
	clr p1.6
	setb p1.6
	ret
msg:	.db ""HI 51"", 0
done:	sjmp done", Pins, "C14 15 16 4"))
			{
				Sim.Run(f);
				var lcd = Ui.Get<Lcd[]>(f, "lcds")[0];
				Assert.Equal("HI 51", System.Text.Encoding.ASCII.GetString(lcd.texto, 0, 5));
				Assert.Equal(5, lcd.cursor);
			}
		}

		[Fact]
		public void ProgramWritesAndReadsTheParallelLcd()
		{
			// The program drives P2.0-P2.2 onto the D line's first three nodes and P1 onto its
			// eight data nodes. Each setb/clr of P2.2 is one pulse. P2.0 is high for the HELLO
			// bytes and low for commands, and P2.1 is high only for the read into 30h.
			using (var f = Sim.Open(@"
	clr p2.2
	clr p2.1
	setb p2.0
	mov dptr,#msg
nxt:	clr a
	movc a,@a+dptr
	jz shift
	mov p1,a
	setb p2.2
	clr p2.2
	inc dptr
	sjmp nxt
shift:	clr p2.0
	mov p1,#0x18
	setb p2.2
	clr p2.2
	setb p2.2
	clr p2.2
	mov p1,#0x1C
	setb p2.2
	clr p2.2
rdlcd:	mov p1,#0xFF
	clr p2.0
	setb p2.1
	setb p2.2
	mov 0x30,p1
	clr p2.2
	clr p2.1
	mov p1,#0x07
	setb p2.2
	clr p2.2
	mov 0x31,#1
	mov p1,#0x02
	setb p2.2
	clr p2.2
	mov 0x31,#2
	mov p1,#0x18
	setb p2.2
	clr p2.2
	mov p1,#0x01
	setb p2.2
	clr p2.2
	sjmp done
msg:	.db ""HELLO"", 0
done:	sjmp done", Pins, "D20 21 22 10 11 12 13 14 15 16 17 1 1 1 1 4"))
			{
				// 31h is a progress mark: it becomes 1 after the entry-mode command 07h and before
				// Home.
				Sim.Until(f, m => m.ram[0x31] == 1);
				var lcd = Ui.Get<StdLcd[]>(f, "stdlcds")[0];
				Assert.Equal("HELLO", System.Text.Encoding.ASCII.GetString(lcd.ddram, 0, 5));
				// Two display shifts left (18h) and one right (1Ch): the text starts one place left.
				Assert.Equal(1, lcd.desp);
				// The read with P2.0 low and P2.1 high returns 5 after the five characters were
				// written.
				Assert.Equal(5, Sim.Micro(f).ram[0x30]);
				// Home (02h) and, after another shift, Clear (01h) undo the shift and keep the
				// entry mode's shift on write (07h).
				Sim.Until(f, m => m.ram[0x31] == 2);
				Assert.Equal(new[] { 0, 1, 0 }, new int[] { lcd.desp, lcd.s, lcd.ac });
				// Runs on through the last shift and Clear.
				Sim.Run(f);
				Assert.Equal(new[] { 0, 1, 32 }, new int[] { lcd.desp, lcd.s, lcd.ddram[0] });
			}
		}

		[Fact]
		public void LogOverTheWindowIsReadBackByZennoren()
		{
			string dir = Ui.Folder();
			// Each half period of P1.0 is cpl (1 cycle) + mov (1) + 48 djnz at 2 cycles (96) +
			// sjmp (2) = 100 cycles.
			using (var f = Sim.Open(@"
loop:	cpl p1.0
	mov r7,#48
d:	djnz r7,d
	sjmp loop", Pins, "Arun 200 1000\nN10 CLK", dir))
			{
				// Runs past 1200 so that the whole 200-1000 window of the A line is recorded
				// before Close.
				Sim.Until(f, m => m.microTime > 1200);
				f.Close();
			}
			// The .nod file gives Zennoren the name that the checks below find at index 8.
			File.WriteAllText(Path.Combine(dir, "run.nod"), "N10 CLK\n");
			Ui.AnswerMessages();
			using (var z = new Zennoren.Form1(Path.Combine(dir, "run.log")))
			{
				z.Show();
				Ui.Pump();
				Assert.Empty(Ui.Messages);
				Assert.Equal(26, z.nodeCount);
				Assert.InRange(z.firstTime, 200, 201);
				Assert.InRange(z.lastTime, 1000, 1010);
				// P1.0 toggles every 100 us: the marks between the first and the last are its edges.
				z.MarkLoad(300.5);
				double t = z.time;
				bool level = z.nodeCurrentStatus[8];
				z.MarkGoAhead();
				Assert.Equal(100, z.time - t, 3);
				Assert.NotEqual(level, z.nodeCurrentStatus[8]);
				Assert.Equal("CLK", z.nodeNames[8]);
			}
		}
	}
}
