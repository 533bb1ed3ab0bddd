/*
 * Assembles each program through Sim.Open, runs it with Sim.Run or steps it with Step, and checks
 * the RAM, SFR and external memory of the resulting Micro. Register bank 0 is active, so r0–r7 are
 * ram[0..7], and SFRs sit at their 8051 addresses (ACC 0xE0, PSW 0xD0, SP 0x81, P1 0x90).
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The 8051 instruction set, through Micro as Dravetec's Form1 creates it.
	/// </summary>
	public class DravetecCpuTests
	{
		/// <summary>
		/// Appended so that each program ends in a self-loop for Sim.Run to stop at.
		/// </summary>
		const string Done = "\ndone:\tsjmp done\n";

		[Fact]
		public void ArithmeticSetsCarryAuxiliaryOverflowAndParity()
		{
			using (var f = Sim.Open(@"
	mov a,#0x7F
	add a,#0x01
	mov 0x31,psw
	mov r0,a
	mov a,#0xFF
	add a,#0x01
	addc a,#0x10
	mov r1,a
	clr c
	mov a,#0x10
	subb a,#0x20
	mov r2,a
	mov a,#0x80
	subb a,#0x01
	mov r3,a
	mov 0x30,psw
	inc r3
	dec 0x30" + Done))
			{
				var m = Sim.Run(f);
				// 0x7F + 1 = 0x80 sets AC (0x40), OV (0x04) and P (0x01, one set bit), which gives
				// 0x45.
				Assert.Equal(0x45, m.ram[0x31]);
				// 0x80 − 0x01 with the borrow from 0x10 − 0x20 gives 0x7E, and inc r3 makes 0x7F.
				// That subtraction leaves PSW 0x44 (AC and OV set), which dec turns into 0x43.
				Assert.Equal(new byte[] { 0x80, 0x11, 0xF0, 0x7F }, m.ram.Skip(0).Take(4).ToArray());
				Assert.Equal(0x43, m.ram[0x30]);
			}
		}

		[Fact]
		public void LogicAndRotates()
		{
			using (var f = Sim.Open(@"
	mov a,#0xF0
	anl a,#0x3C
	orl a,#0x05
	xrl a,#0xFF
	mov 0x30,a
	mov 0x31,#0x0F
	anl 0x31,#0x3C
	orl 0x31,a
	cpl a
	rl a
	setb c
	rrc a
	swap a
	mov 0x32,a
	mov a,#0x81
	rr a
	rlc a
	mov 0x33,a
	xrl 0x33,#0x0F" + Done))
			{
				var m = Sim.Run(f);
				// 0x35 rotated left is 0x6A, rrc with C=1 gives 0xB5, and swap gives 0x5B. For
				// 0x81, rr gives 0xC0 and rlc gives 0x80 with C=1, which is checked at 0xD0.
				Assert.Equal(new byte[] { 0xCA, 0xCE, 0x5B, 0x8F }, m.ram.Skip(0x30).Take(4).ToArray());
				Assert.Equal(0x80, m.ram[0xD0] & 0x80);
			}
		}

		[Fact]
		public void BitOperationsOnRamAndSfrBits()
		{
			using (var f = Sim.Open(@"
	setb 0x00
	setb 0x0F
	cpl 0x01
	clr 0x00
	mov c,0x01
	anl c,/0x01
	orl c,0x0F
	mov 0x02,c
	jbc 0x02,l1
	mov 0x30,#0xEE
l1:	jnb 0x01,bad
	jb 0x00,bad
	mov 0x30,#0x11
	clr a
	setb acc.7
	sjmp done
bad:	mov 0x30,#0xBB" + Done))
			{
				var m = Sim.Run(f);
				// Bit 1 of 0x20 stays set; jbc takes the jump and clears bit 2.
				Assert.Equal(0x02, m.ram[0x20]);
				Assert.Equal(0x80, m.ram[0x21]);
				Assert.Equal(0x11, m.ram[0x30]);
				Assert.Equal(0x80, m.ram[0xE0]);
			}
		}

		[Fact]
		public void JumpsBranchesAndLoops()
		{
			// With A=2, jmp lands on the second two-byte sjmp in the table.
			using (var f = Sim.Open(@"
	ljmp start
	.org 0x100
start:	mov r2,#3
loop:	inc 0x30
	djnz r2,loop
	mov a,#2
	mov dptr,#jt
	jmp @a+dptr
jt:	sjmp bad
	sjmp j2
j2:	mov a,#5
	cjne a,#7,ne1
	sjmp bad
ne1:	jnc bad
	cjne a,#5,bad
	jc bad
	clr a
	jz z1
	sjmp bad
z1:	ajmp a1
a1:	mov 0x32,#0x55
	sjmp done
bad:	mov 0x32,#0xBB" + Done))
			{
				var m = Sim.Run(f);
				Assert.Equal(3, m.ram[0x30]);
				Assert.Equal(0x55, m.ram[0x32]);
			}
		}

		[Fact]
		public void CallsPushTheReturnAddressAndReturnsPopIt()
		{
			using (var f = Sim.Open(@"
	mov sp,#0x40
	acall sub1
	mov 0x30,a
	lcall sub2
	sjmp done
sub1:	mov a,#0x11
	ret
sub2:	mov 0x31,sp
	push 0x31
	pop 0x32
	ret" + Done))
			{
				var m = Sim.Run(f);
				Assert.Equal(new byte[] { 0x11, 0x42, 0x42 }, m.ram.Skip(0x30).Take(3).ToArray());
				// lcall ends at 0x09, so return address 0x000A is pushed low byte first to 0x41
				// and 0x42. The two returns bring SP back to 0x40.
				Assert.Equal(0x0A, m.ram[0x41]);
				Assert.Equal(0x00, m.ram[0x42]);
				Assert.Equal(0x40, m.ram[0x81]);
			}
		}

		[Fact]
		public void MovesIndirectExternalAndCodeMemory()
		{
			using (var f = Sim.Open(@"
	mov r0,#0x90
	mov @r0,#0x5A
	mov a,@r0
	mov 0x30,a
	mov dptr,#0x1234
	mov a,#0x77
	movx @dptr,a
	mov p2,#0x12
	mov r1,#0x34
	movx a,@r1
	mov 0x31,a
	mov dptr,#tab
	mov a,#1
	movc a,@a+dptr
	mov 0x32,a
	mov a,#2
	movc a,@a+pc
	sjmp m2
	.db 0x99
m2:	mov 0x33,a
	mov a,#0x12
	mov 0x34,#0x34
	xch a,0x34
	mov r0,#0x34
	mov a,#0xAB
	xchd a,@r0
	mov 0x35,a
	mov 0x36,0x34
	sjmp done
tab:	.db 0x11,0x22" + Done))
			{
				var m = Sim.Run(f);
				// An indirect write to 0x90 reaches upper internal RAM, read through Gram, while
				// ram[0x90] keeps P1 at 0xFF.
				Assert.Equal(0x5A, m.ram[m.Gram(0x90)]);
				Assert.Equal(0xFF, m.ram[0x90]);
				Assert.Equal(0x77, m.xram[0x1234]);
				// xch swaps 0x12 and 0x34. xchd then swaps the low nibbles of 0xAB and 0x12,
				// giving A=0xA2 and ram[0x34]=0x1B.
				Assert.Equal(new byte[] { 0x5A, 0x77, 0x22, 0x99, 0x1B, 0xA2, 0x1B }, m.ram.Skip(0x30).Take(7).ToArray());
			}
		}

		[Fact]
		public void DecimalAdjustMultiplyAndDivide()
		{
			using (var f = Sim.Open(@"
	mov a,#0x38
	add a,#0x49
	da a
	mov 0x30,a
	mov a,#0x99
	add a,#0x01
	da a
	mov 0x31,a
	mov 0x37,psw
	mov a,#0x50
	mov b,#0xA0
	mul ab
	mov 0x32,a
	mov 0x33,b
	mov 0x38,psw
	mov a,#251
	mov b,#18
	div ab
	mov 0x34,a
	mov 0x35,b
	mov b,#0
	div ab
	mov 0x39,psw" + Done))
			{
				var m = Sim.Run(f);
				// 0x99 + 1 adjusts to 0x00 with carry. 0x50 × 0xA0 = 0x3200 sets OV and clears C.
				// 251 / 18 gives 13 remainder 17. Dividing by zero sets OV.
				Assert.Equal(new byte[] { 0x87, 0x00, 0x00, 0x32, 0x0D, 0x11 }, m.ram.Skip(0x30).Take(6).ToArray());
				Assert.Equal(0x80, m.ram[0x37] & 0x80);
				Assert.Equal(0x04, m.ram[0x38] & 0x84);
				Assert.Equal(0x04, m.ram[0x39] & 0x04);
			}
		}

		[Fact]
		public void EachInstructionTakesItsMachineCycles()
		{
			using (var f = Sim.Open(@"
	nop
	mov dptr,#0
	mul ab
	lcall sub
	sjmp done
sub:	ret" + Done))
			{
				var m = Sim.Micro(f);
				var times = new double[5];
				for (int i = 0; i < 5; i++) { f.Step(m); times[i] = m.microTime; }
				// Cumulative machine cycles: nop 1, mov dptr 2, mul 4, lcall 2 and ret 2.
				Assert.Equal(new double[] { 1, 3, 7, 9, 11 }, times);
			}
		}

		[Fact]
		public void UndefinedOpcodeStopsWithTheCodesMessage()
		{
			using (var f = Sim.Open("\tnop\n\t.db 0xA5\n"))
			{
				var m = Sim.Micro(f);
				f.Step(m);
				f.Step(m);
				Ui.Pump();
				// 0xA5 is undefined on the 8051, so the step halts with the PC left on it.
				Assert.Equal(1, m.execStatus);
				Assert.Equal(1, m.pc);
				Assert.Contains("Undefined code at PC=0001 in micro 0", Ui.Messages);
			}
		}

		[Fact]
		public void ResetKeepsMemoryAndClearEmptiesIt()
		{
			using (var f = Sim.Open(@"
	mov sp,#0x50
	mov 0x30,#5
	mov p1,#0
	mov dptr,#0
	mov a,#7
	movx @dptr,a" + Done))
			{
				var m = Sim.Run(f);
				m.Reset();
				Assert.Equal(0, m.pc);
				// Reset restores SP=7, P1=0xFF and A=0 but keeps RAM and external RAM. Clear
				// zeroes both, yet SP stays 7.
				Assert.Equal(7, m.ram[0x81]);
				Assert.Equal(0xFF, m.ram[0x90]);
				Assert.Equal(0, m.ram[0xE0]);
				Assert.Equal(5, m.ram[0x30]);
				Assert.Equal(7, m.xram[0]);
				m.Clear();
				Assert.Equal(0, m.ram[0x30]);
				Assert.Equal(0, m.xram[0]);
				Assert.Equal(7, m.ram[0x81]);
			}
		}

		[Fact]
		public void SymbolUpdateValueReadsTheMicrosMemory()
		{
			using (var f = Sim.Open(@"
	mov 0x30,#0x3C
	setb 0x0B
	setb p1.3
	mov r0,#0xC0
	mov @r0,#0x66
	mov dptr,#5
	mov a,#0x44
	movx @dptr,a" + Done))
			{
				var m = Sim.Run(f);
				Assert.Equal(0x3C, new Dravetec.Symbol("v", 1, 0x30, 0).UpdateValue(m));
				Assert.Equal(1, new Dravetec.Symbol("b", 2, 0x0B, 0).UpdateValue(m));
				Assert.Equal(1, new Dravetec.Symbol("p", 2, 0x93, 0).UpdateValue(m));
				// External addresses are offset by xramSize, bit symbols read single bits of RAM
				// or SFR space, and kind 5 reads upper internal RAM. The value text is
				// right-aligned in four characters.
				Assert.Equal(0x44, new Dravetec.Symbol("x", 4, 5 + m.xramSize, 0).UpdateValue(m));
				var s = new Dravetec.Symbol("i", 5, 0xC0, 0);
				Assert.Equal(0x66, s.UpdateValue(m));
				Assert.Equal("  66", s.strvalor);
			}
		}
	}
}
