using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravetec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The serial port bit by bit on TxD / RxD, between micros, in Zennoren, and SerView.
	/// </summary>
	public class DravetecSerialTests
	{
		static string Setup(int scon, bool smod)
		{
			return "\tmov tmod,#0x20\n\tmov th1,#0xFF\n\tmov tl1,#0xFF\n\tmov pcon,#" + (smod ? 0x80 : 0) +
				"\n\tmov scon,#" + scon + "\n\tsetb tr1\n";
		}

		static readonly string Ones = string.Join(" ", Enumerable.Repeat("1", 24));

		/// <summary>
		/// Micro 0 sends data with scon0; micro 1 listens with scon1 on its RxD, wired to TxD.
		/// </summary>
		static Form1 Pair(int scon0, int scon1, int data, string more = "", string folder = null)
		{
			folder = folder ?? Ui.Folder();
			Sim.Assemble(folder, "tx", Setup(scon0, true) + "\tmov sbuf,#" + data + "\nw:\tjnb ti,w\ndone:\tsjmp done");
			Sim.Assemble(folder, "rx", Setup(scon1, true) + "w:\tjnb ri,w\n\tmov 0x30,sbuf\ndone:\tsjmp done");
			return Sim.OpenCnx(folder, "Utx.asm " + Ones + " 1 30\nUrx.asm " + Ones + " 30\n" + more);
		}

		[Fact]
		public void BitTimesFollowTimer1AndSmodAndTiRisesAtTheStopBit()
		{
			foreach (int scon in new[] { 0x40, 0xC8 })
				foreach (bool smod in new[] { false, true })
					using (var f = Sim.Open(Setup(scon, smod) + "\tmov sbuf,#0x55\n" + string.Concat(Enumerable.Repeat("\tnop\n", 400))))
					{
						var m = Sim.Micro(f);
						var changes = new List<double>();
						double ti = -1;
						bool level = true;
						while ((changes.Count < 10 || ti < 0) && m.microTime < 2000)
						{
							f.Step(m);
							if (m.PinOut(25) != level && changes.Count < 10) { level = !level; changes.Add(m.microTime); }
							if (ti < 0 && (m.ram[0x98] & 2) != 0) ti = m.microTime;
						}
						double bit = smod ? 16 : 32;
						Assert.Equal(10, changes.Count);
						// The start edge falls within the 2-cycle write of SBUF, so it is seen up to a
						// cycle late.
						Assert.InRange(changes[1] - changes[0], bit - 1, bit);
						for (int i = 2; i < 10; i++) Assert.Equal(bit, changes[i] - changes[i - 1]);
						// Mode 1: the 10th change is the stop bit; mode 3: TB8, one bit before it.
						Assert.Equal(changes[9] + (scon == 0x40 ? 0 : bit), ti);
					}
		}

		[Fact]
		public void ByteSentByOneMicroIsReceivedByAnotherAndDecodedInZennoren()
		{
			string dir = Ui.Folder();
			using (var f = Pair(0x40, 0x50, 0x48, "Alink 0 400\nN30 TXD", dir))
			{
				double t = Sim.Until(f, m => (m.ram[0x98] & 1) != 0, 1);
				var rx = Sim.Micro(f, 1);
				Sim.Run(f, 20, 1);
				Assert.Equal(0x48, rx.ram[0x30]);
				Assert.Equal(0x04, rx.ram[0x98] & 0x04);
				Sim.Until(f, m => m.microTime > 450, 0);
				// The run timer's tick writes the mark that closes the window.
				Ui.Call(f, "timer1_Tick", null, EventArgs.Empty);
				f.Close();
			}
			File.WriteAllText(Path.Combine(dir, "link.nod"), "FTX 30 62500\n");
			Ui.AnswerMessages();
			using (var z = new Zennoren.Form1(Path.Combine(dir, "link.log")))
			{
				z.Show();
				Ui.Pump();
				z.MarkLoad(0.5);
				while (!z.frameAvailable[0] && z.MarkGoAhead() != -1.0) { }
				Assert.True(z.frameAvailable[0]);
				Assert.Equal(0x48, z.frameValCopy[0]);
			}
		}

		[Fact]
		public void BytesSentBackToBackBetweenTwoMicrosArriveInModes1To3()
		{
			foreach (int scon in new[] { 0x50, 0x90, 0xD0 })
				foreach (bool smod in new[] { false, true })
				{
					string dir = Ui.Folder();
					// a sends 31h-38h to b and then waits for a byte; b keeps them at 30h-37h, sends
					// 56h and reads SBUF back into 40h.
					Sim.Assemble(dir, "a", Setup(scon, smod) + "\tmov r7,#7\n\tmov a,#0x31\n\tmov sbuf,a\n" +
						"n:\tjnb ti,n\n\tclr ti\n\tinc a\n\tmov sbuf,a\n\tdjnz r7,n\nw:\tjnb ri,w\n\tmov 0x30,sbuf\ndone:\tsjmp done");
					Sim.Assemble(dir, "b", Setup(scon, smod) + "\tmov r0,#0x30\nw:\tjnb ri,w\n\tclr ri\n\tmov @r0,sbuf\n" +
						"\tinc r0\n\tcjne r0,#0x38,w\n\tmov sbuf,#0x56\n\tmov 0x40,sbuf\ndone:\tsjmp done");
					using (var f = Sim.OpenCnx(dir, "Ua.asm " + Ones + " 20 21\nUb.asm " + Ones + " 21 20\n"))
					{
						Micro a = Sim.Micro(f), b = Sim.Micro(f, 1);
						double bit = scon == 0x90 ? (smod ? 16.0 / 6 : 16.0 / 3) : smod ? 16 : 32, rise = 0;
						bool level = true;
						while (a.microTime < 12 * 9 * bit + 100)
						{
							f.Step(a);
							if (a.PinOut(25) == level) continue;
							level = !level;
							// 31h-38h end in a 0 bit, so each high before a start bit is a stop bit.
							if (level) rise = a.microTime;
							else if (rise > 0) Assert.True(a.microTime - rise >= bit - 2, scon + " stop bit of " + (a.microTime - rise) + " us");
						}
						for (int i = 0; i < 8; i++) Assert.Equal(0x31 + i, b.ram[0x30 + i]);
						Assert.Equal(0x38, b.ram[0x40]);
						Assert.Equal(0x56, a.ram[0x30]);
					}
				}
		}

		[Fact]
		public void NinthBitRulesWithSm2()
		{
			// Mode 3 with SM2: a 0 ninth bit is not taken, a 1 is, into RB8.
			foreach (int tb8 in new[] { 0, 8 })
				using (var f = Pair(0xC0 | tb8, 0xF0, 0x31))
				{
					Sim.Until(f, m => m.microTime > 300, 1);
					var rx = Sim.Micro(f, 1);
					Assert.Equal(tb8 == 0 ? 0 : 0x05, rx.ram[0x98] & 0x05);
				}
			// A 0 in the stop bit's place (mode 3 into mode 1): taken without SM2, into RB8, and
			// dropped with SM2.
			foreach (int sm2 in new[] { 0, 0x20 })
				using (var f = Pair(0xC0, 0x50 | sm2, 0x31))
				{
					Sim.Until(f, m => m.microTime > 300, 1);
					var rx = Sim.Micro(f, 1);
					Assert.Equal(sm2 == 0 ? 0x01 : 0, rx.ram[0x98] & 0x05);
					Assert.Equal(sm2 == 0 ? 0x31 : 0, rx.ram[0x99]);
				}
		}

		[Fact]
		public void SerViewFollowsTheTransmitter()
		{
			using (var f = Sim.Open(Setup(0x40, true) + "\tmov sbuf,#0x81\nloop:\tsjmp loop"))
			{
				var m = Sim.Micro(f);
				Ui.Call(m, "serButton_Click", null, EventArgs.Empty);
				Ui.Pump();
				for (int i = 0; i < 12; i++) f.Step(m);
				m.ShowData();
				var v = Ui.Get<SerView>(m, "serView");
				Assert.True(v.radioButton2.Checked);
				Assert.Equal("Speed 62,500 bps", v.label2.Text);
				Assert.StartsWith("Tx bit", v.label9.Text);
				Assert.True(v.TB7.Checked && v.TB0.Checked && !v.TB1.Checked);
				Assert.True(v.SMOD.Checked);
				v.Close();
				Assert.False(m.serViewIsOpen);
			}
		}
	}
}
