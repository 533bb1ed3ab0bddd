/*
 * Runs short programs on one micro and checks the timers and the interrupt logic, reading SFRs
 * straight from m.ram: 88h TCON, 8Ah TL0, 8Bh TL1, 8Ch TH0, 8Dh TH1, 81h SP. Each f.Step runs one
 * instruction, so every step count below is an instruction count. In EachTimerModeOverflowsOnTime,
 * four steps leave TL0 at F1h after the four setup instructions. External levels come from
 * switches and keys placed on the node that the pin list gives P3.2 or P3.4.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Dravetec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Timers 0 and 1, external interrupts, the interrupt system and IntView, through Micro.
	/// </summary>
	public class DravetecTimerTests
	{
		/// <summary>
		/// Padding, so the stepped program still has instructions to run after its setup.
		/// </summary>
		static string Nops(int n) { return string.Concat(Enumerable.Repeat("\tnop\n", n)); }

		/// <summary>
		/// One f.Step per instruction, not per machine cycle.
		/// </summary>
		static void Step(Form1 f, Micro m, int n) { for (int i = 0; i < n; i++) f.Step(m); }

		[Fact]
		public void EachTimerModeOverflowsOnTime()
		{
			// Mode 1: 16 bits from FFF0; setb tr0 counts in its own cycle.
			using (var f = Sim.Open("\tmov tmod,#0x01\n\tmov th0,#0xFF\n\tmov tl0,#0xF0\n\tsetb tr0\n" + Nops(20)))
			{
				var m = Sim.Micro(f);
				// The three movs and setb tr0; the setb's cycle already counts, so F0h becomes
				// F1h.
				Step(f, m, 4);
				Assert.Equal(0xF1, m.ram[0x8A]);
				// Fourteen nops take TL0 from F1h to FFh with no overflow yet; the next nop rolls
				// TH0:TL0 over to 0000h and sets TF0.
				Step(f, m, 14);
				Assert.Equal(0, m.ram[0x88] & 0x20);
				Step(f, m, 1);
				Assert.Equal(new byte[] { 0, 0 }, new[] { m.ram[0x8A], m.ram[0x8C] });
				Assert.Equal(0x20, m.ram[0x88] & 0x20);
			}
			// Mode 0: 13 bits, the top 3 bits of TL0 are kept.
			using (var f = Sim.Open("\tmov tmod,#0x00\n\tmov th0,#0xFF\n\tmov tl0,#0xFE\n\tsetb tr0\n" + Nops(4)))
			{
				var m = Sim.Micro(f);
				// In 13-bit mode only TL0's low 5 bits count: FEh has 11110b there, so setb tr0
				// makes FFh and one more nop wraps them to 0, leaving E0h.
				Step(f, m, 4);
				Assert.Equal(0, m.ram[0x88] & 0x20);
				Step(f, m, 1);
				Assert.Equal(new byte[] { 0xE0, 0 }, new[] { m.ram[0x8A], m.ram[0x8C] });
				Assert.Equal(0x20, m.ram[0x88] & 0x20);
			}
			// Mode 2: 8 bits reloaded from TH0, an overflow every 4 cycles.
			using (var f = Sim.Open("\tmov tmod,#0x02\n\tmov th0,#0xFC\n\tmov tl0,#0xFE\n\tsetb tr0\n\tnop\n\tclr tf0\n" + Nops(4)))
			{
				var m = Sim.Micro(f);
				// setb tr0 counts FEh to FFh and the nop overflows TL0, reloading FCh from TH0;
				// clr tf0 then starts a fresh count of four (FCh, FDh, FEh, FFh).
				Step(f, m, 5);
				Assert.Equal(0xFC, m.ram[0x8A]);
				Step(f, m, 3);
				Assert.Equal(0, m.ram[0x88] & 0x20);
				Step(f, m, 1);
				Assert.Equal(0x20, m.ram[0x88] & 0x20);
			}
			// Mode 3: TL0 on TR0 sets TF0, TH0 on TR1 sets TF1, timer 1 holds.
			using (var f = Sim.Open("\tmov tmod,#0x33\n\tmov tl0,#0xFE\n\tmov th0,#0xFD\n\tsetb tr0\n\tsetb tr1\n" + Nops(4)))
			{
				var m = Sim.Micro(f);
				// setb tr0 counts TL0 to FFh; setb tr1 overflows TL0, setting TF0, and in the same
				// cycle counts TH0 from FDh to FEh.
				Step(f, m, 5);
				Assert.Equal(0x20, m.ram[0x88] & 0xA0);
				Assert.Equal(0xFE, m.ram[0x8C]);
				// Two nops take TH0 through FFh to 00h, setting TF1, while TL1 and TH1 stay 0.
				Step(f, m, 2);
				Assert.Equal(0xA0, m.ram[0x88] & 0xA0);
				Assert.Equal(0, m.ram[0x8B] | m.ram[0x8D]);
			}
		}

		[Fact]
		public void GateHoldsTheTimerWhileInt0IsLow()
		{
			// TMOD 09h sets GATE with mode 1 for timer 0. The 27th pin entry, P3.2, is on node 30,
			// which the switch holds low at first, so TL0 stays 0 until the click; after it, each
			// of the five nops adds one.
			using (var f = Sim.Open("\tmov tmod,#0x09\n\tsetb tr0\n" + Nops(20), "1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 30", "SG 30 0 1 0"))
			{
				var m = Sim.Micro(f);
				Step(f, m, 10);
				Assert.Equal(0, m.ram[0x8A]);
				Ui.Get<Switch[]>(f, "switches")[0].but.PerformClick();
				Step(f, m, 5);
				Assert.Equal(5, m.ram[0x8A]);
			}
		}

		[Fact]
		public void CounterCountsFallingEdgesOfT0()
		{
			// TMOD 05h makes timer 0 a counter. P1.0 and P3.4 share node 10, so the four cpls give
			// two falling edges on T0, and TL0 ends at 2.
			using (var f = Sim.Open("\tmov tmod,#0x05\n\tsetb tr0\n\tcpl p1.0\n\tcpl p1.0\n\tcpl p1.0\n\tcpl p1.0\ndone:\tsjmp done",
				"1 1 1 1 1 1 1 1 10 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 10"))
			{
				var m = Sim.Run(f);
				Assert.Equal(2, m.ram[0x8A]);
			}
		}

		[Fact]
		public void Int0ByEdgeLatchesAndByLevelFollowsThePin()
		{
			foreach (bool edge in new[] { true, false })
			{
				string prog = (edge ? "\tsetb it0\n" : "") + "done:\tsjmp done";
				// The key on node 30 pulls P3.2 low while held. IE0 is TCON bit 1, 02h.
				using (var f = Sim.Open(prog, "1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 1 30", "KI 30 1 0 0"))
				{
					var m = Sim.Micro(f);
					var key = Ui.Get<Switch[]>(f, "switches")[0].but;
					Step(f, m, 3);
					Assert.Equal(0, m.ram[0x88] & 0x02);
					Ui.Call(f, "sw_MouseDown", key, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Step(f, m, 2);
					Assert.Equal(0x02, m.ram[0x88] & 0x02);
					Ui.Call(f, "sw_MouseUp", key, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Step(f, m, 2);
					// After release, an edge-set IE0 stays latched, while a level-set one follows
					// the pin back to 0.
					Assert.Equal(edge ? 0x02 : 0, m.ram[0x88] & 0x02);
				}
			}
		}

		const string Vectors = @"
	ljmp main
	.org 0x03
	mov a,#0
	ljmp isr
	.org 0x0B
	mov a,#1
	ljmp isr
	.org 0x13
	mov a,#2
	ljmp isr
	.org 0x1B
	mov a,#3
	ljmp isr
	.org 0x30
isr:	mov @r1,a
	inc r1
	mov a,r2
	mov @r1,a
	inc r1
	reti
main:	mov sp,#0x60
	mov r1,#0x40
	setb it0
	setb it1
";

		[Fact]
		public void PendingInterruptsAreServedByPriorityThenPollingOrder()
		{
			foreach (int ip in new[] { 0x00, 0x08 })
			{
				// IE 8Fh enables all four sources; TCON AFh sets TF1, TF0, IE1 and IE0 with the
				// timers stopped, so all four are pending at once. IP 08h raises timer 1.
				using (var f = Sim.Open(Vectors + "\tmov ip,#" + ip + "\n\tmov ie,#0x8F\n\tmov tcon,#0xAF\n\tinc r2\n\tinc r2\n\tinc r2\n\tinc r2\ndone:\tsjmp done"))
				{
					var m = Sim.Run(f, 200);
					// Source and main's count at each entry: after RETI one instruction of main runs.
					byte[] order = ip == 0 ? new byte[] { 0, 0, 1, 1, 2, 2, 3, 3 } : new byte[] { 3, 0, 0, 1, 1, 2, 2, 3 };
					Assert.Equal(order, m.ram.Skip(0x40).Take(8).ToArray());
				}
			}
		}

		[Fact]
		public void HighPriorityPreemptsLowAndLowWaitsForReti()
		{
			// IP 02h gives timer 0 high priority and IE 87h enables INT0, timer 0 and INT1. Inside
			// the low-priority isr0, setb tf0 preempts it at once (1 before 5), while the low INT1
			// set by setb ie1 waits until isr0's RETI (2 last).
			using (var f = Sim.Open(@"
	ljmp main
	.org 0x03
	ljmp isr0
	.org 0x0B
	mov @r1,#1
	inc r1
	reti
	.org 0x13
	mov @r1,#2
	inc r1
	reti
	.org 0x30
isr0:	mov @r1,#0
	inc r1
	setb ie1
	setb tf0
	nop
	mov @r1,#5
	inc r1
	reti
main:	mov sp,#0x60
	mov r1,#0x40
	setb it0
	setb it1
	mov ip,#0x02
	mov ie,#0x87
	setb ie0
	nop
	nop
	nop
done:	sjmp done"))
			{
				var m = Sim.Run(f, 200);
				Assert.Equal(new byte[] { 0, 1, 5, 2 }, m.ram.Skip(0x40).Take(4).ToArray());
				// SP back at 60h shows that each RETI popped what its entry pushed.
				Assert.Equal(0x60, m.ram[0x81]);
			}
		}

		[Fact]
		public void IntViewFollowsTheFlags()
		{
			// IE 82h enables timer 0 alone, IP 02h raises it, and TCON 21h sets TF0 and IT0.
			using (var f = Sim.Open("\tljmp main\n\t.org 0x0B\nt0v:\tsjmp t0v\nmain:\tmov ie,#0x82\n\tmov ip,#0x02\n\tsetb it0\n\tmov tcon,#0x21\ndone:\tsjmp done"))
			{
				var m = Sim.Micro(f);
				Ui.Call(m, "intButton_Click", null, EventArgs.Empty);
				Ui.Pump();
				// Five steps end right after mov tcon, and TF0 is still set when ShowData fills
				// the view.
				Step(f, m, 5);
				var v = Ui.Get<IntView>(m, "intView");
				m.ShowData();
				Assert.True(m.intViewIsOpen);
				Assert.True(v.TF0.Checked && v.ET0.Checked && v.EA.Checked && v.PT0.Checked && v.IT0.Checked);
				Assert.Equal("1", v.prhT0.Text);
				Assert.Equal("0", v.prlT0.Text);
				Assert.True(v.INT0.Checked);
				v.Close();
				Assert.False(m.intViewIsOpen);
			}
		}
	}
}
