using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Dravetec
{
	/// <summary>
	/// One simulated 8051 (12 MHz crystal: one machine cycle is 1 us) and its window: the listing,
	/// the registers and a Step button. ram holds 0-255 direct (SFRs at 128-255) and, at 256-383,
	/// the upper 128 bytes reached indirectly (Gram maps an indirect address there).
	/// </summary>
	public class Micro : Form
	{
		public Form1 system;
		public byte[] ram = new byte[384];
		public byte[] code = new byte[65536];
		public int xramSize = 65536;
		public byte[] xram;
		public double microTime;
		/// <summary>
		/// 0 after a normal instruction, 1 when an undefined code stopped the execution.
		/// </summary>
		public int execStatus;
		public int pc;
		public string srcFileName, hexFileName, lstFileName;
		/// <summary>
		/// Node of each port pin P0.0..P3.7, and the pin levels brought in from the nodes.
		/// </summary>
		public int[] pins = new int[32];
		public bool[] pinIn = new bool[32];

		public Graphics gcIntView, gcSerView;
		public bool intViewIsOpen, serViewIsOpen;
		IntView intView;
		SerView serView;

		// SFR addresses
		public const int P0 = 0x80, SP = 0x81, DPL = 0x82, DPH = 0x83, PCON = 0x87, TCON = 0x88, TMOD = 0x89,
			TL0 = 0x8A, TL1 = 0x8B, TH0 = 0x8C, TH1 = 0x8D, P1 = 0x90, SCON = 0x98, SBUF = 0x99,
			P2 = 0xA0, IE = 0xA8, P3 = 0xB0, IP = 0xB8, PSW = 0xD0, ACC = 0xE0, B = 0xF0;

		// Machine cycles of each opcode; 0 marks the undefined A5.
		static readonly string cyclesTable =
			"1221111111111111" + "2221111111111111" + "2221111111111111" + "2221111111111111" +
			"2212111111111111" + "2212111111111111" + "2212111111111111" + "2222121111111111" +
			"2222422222222222" + "2222111111111111" + "2212402222222222" + "2211222222222222" +
			"2211111111111111" + "2211121122222222" + "2222111111111111" + "2222111111111111";

		bool portWritten;
		// Machine cycles still to run of the instruction in progress.
		int cyclesLeft;
		// Interrupts: levels in progress, and the one instruction that must follow RETI or a write
		// to IE or IP.
		bool inHigh, inLow, holdInterrupt;
		bool lastInt0 = true, lastInt1 = true, lastT0 = true, lastT1 = true;

		// Serial port: 16 sub-ticks a bit; T1 overflows or oscillator periods counted towards them.
		int serialDivider;
		public bool txBusy, txLine = true;
		public int txShift, txBitsLeft, txSub, sbufTx;
		public int rxState, rxSub, rxShift, rxBitsLeft;
		bool lastRxd = true;

		ListBox listing;
		int[] lineOfAddress;
		Label labData;
		Button stepButton, intButton, serButton;

		public Micro(Form1 syst, string src, int[] pinNodes)
		{
			system = syst;
			xram = new byte[xramSize];
			srcFileName = src;
			hexFileName = Path.ChangeExtension(src, "hex");
			lstFileName = Path.ChangeExtension(src, "lst");
			for (int i = 0; i < 32; i++)
			{
				pins[i] = i < pinNodes.Length ? pinNodes[i] : 1;
				pinIn[i] = true;
			}
			InitializeComponent();
			for (int i = 0; i < code.Length; i++) code[i] = 0xFF;
			if (File.Exists(hexFileName)) LoadHex(hexFileName);
			else MessageBox.Show("Program file not found (" + hexFileName + ")");
			LoadListing();
			Reset();
		}

		void InitializeComponent()
		{
			listing = new ListBox();
			listing.Location = new Point(4, 4);
			listing.Size = new Size(420, 330);
			listing.Font = system.fontMiniCourier;
			labData = new Label();
			labData.Location = new Point(430, 4);
			labData.Size = new Size(190, 300);
			labData.Font = system.fontMiniCourier;
			stepButton = new Button();
			stepButton.Text = "Step";
			stepButton.Location = new Point(430, 308);
			stepButton.Size = new Size(56, 26);
			stepButton.Click += stepButton_Click;
			intButton = new Button();
			intButton.Text = "IntView";
			intButton.Location = new Point(490, 308);
			intButton.Size = new Size(64, 26);
			intButton.Click += intButton_Click;
			serButton = new Button();
			serButton.Text = "SerView";
			serButton.Location = new Point(558, 308);
			serButton.Size = new Size(64, 26);
			serButton.Click += serButton_Click;
			Controls.Add(listing);
			Controls.Add(labData);
			Controls.Add(stepButton);
			Controls.Add(intButton);
			Controls.Add(serButton);
			ClientSize = new Size(626, 338);
			StartPosition = FormStartPosition.Manual;
			ControlBox = false;
			Text = Path.GetFileName(srcFileName);
		}

		/// <summary>
		/// Intel HEX: data records (type 00) go to code memory, type 01 ends the file.
		/// </summary>
		void LoadHex(string file)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				string l = line.Trim();
				if (l.Length < 11 || l[0] != ':') continue;
				int n = Convert.ToInt32(l.Substring(1, 2), 16);
				int addr = Convert.ToInt32(l.Substring(3, 4), 16);
				int type = Convert.ToInt32(l.Substring(7, 2), 16);
				if (type == 1) break;
				if (type != 0) continue;
				for (int i = 0; i < n && 11 + 2 * i <= l.Length - 2; i++)
					code[(addr + i) & 0xFFFF] = Convert.ToByte(l.Substring(9 + 2 * i, 2), 16);
			}
		}

		/// <summary>
		/// The listing lines that start with an address and code bytes ("0000: 74 01 ...") tell
		/// which line shows each address.
		/// </summary>
		void LoadListing()
		{
			lineOfAddress = new int[65536];
			for (int i = 0; i < lineOfAddress.Length; i++) lineOfAddress[i] = -1;
			if (!File.Exists(lstFileName)) return;
			string[] lines = File.ReadAllLines(lstFileName);
			listing.Items.AddRange(lines);
			for (int i = 0; i < lines.Length; i++)
			{
				string l = lines[i];
				int addr;
				if (l.Length > 7 && l[4] == ':' && l[6] != ' ' &&
					int.TryParse(l.Substring(0, 4), System.Globalization.NumberStyles.HexNumber, null, out addr) &&
					lineOfAddress[addr] < 0)
					lineOfAddress[addr] = i;
			}
		}

		public int Gram(int d)
		{
			return d < 128 ? d : d + 128;
		}

		/// <summary>
		/// The 8051 reset state: PC 0, SP 7, ports FF, the other SFRs 0; RAM is kept.
		/// </summary>
		public void Reset()
		{
			for (int i = 128; i < 256; i++) ram[i] = 0;
			ram[SP] = 7;
			ram[P0] = ram[P1] = ram[P2] = ram[P3] = 0xFF;
			pc = 0;
			execStatus = cyclesLeft = 0;
			inHigh = inLow = holdInterrupt = false;
			txBusy = false;
			txLine = true;
			rxState = 0;
			serialDivider = 0;
			portWritten = true;
		}

		public void Clear()
		{
			Array.Clear(ram, 0, ram.Length);
			Array.Clear(xram, 0, xram.Length);
			Reset();
		}

		public void ActPort(bool supply)
		{
			for (int i = 0; i < 32; i++) pinIn[i] = system.nodeStatus[pins[i]];
		}

		/// <summary>
		/// What the micro drives on pin n: its latch bit, and on TxD (P3.1) also the serial line.
		/// </summary>
		public bool PinOut(int n)
		{
			bool latch = (ram[P0 + (n >> 3) * 16] & (1 << (n & 7))) != 0;
			return n == 25 ? latch && txLine : latch;
		}

		int A { get { return ram[ACC]; } set { ram[ACC] = (byte)value; } }
		bool CY
		{
			get { return (ram[PSW] & 0x80) != 0; }
			set { ram[PSW] = (byte)(value ? ram[PSW] | 0x80 : ram[PSW] & 0x7F); }
		}
		int Dptr
		{
			get { return ram[DPH] << 8 | ram[DPL]; }
			set { ram[DPH] = (byte)(value >> 8); ram[DPL] = (byte)value; }
		}
		int RAddr(int n) { return (ram[PSW] & 0x18) + n; }
		int Fetch() { int b = code[pc]; pc = (pc + 1) & 0xFFFF; return b; }
		int Rel(int r) { return (pc + (sbyte)(byte)r) & 0xFFFF; }

		bool IsPort(int d) { return d == P0 || d == P1 || d == P2 || d == P3; }

		/// <summary>
		/// Direct read; a port gives its pins, or its latch for read-modify-write instructions.
		/// </summary>
		int Rd(int d, bool latch = false)
		{
			if (IsPort(d) && !latch)
			{
				int v = 0, p = (d - P0) >> 4;
				for (int i = 0; i < 8; i++) if (pinIn[p * 8 + i]) v |= 1 << i;
				return v;
			}
			return ram[d];
		}

		void Wr(int d, int v)
		{
			// SBUF is two registers: a write goes to the transmitter, a read gives the receiver's.
			if (d == SBUF) { StartTransmit(v); return; }
			ram[d] = (byte)v;
			if (d < 128) return;
			if (IsPort(d)) portWritten = true;
			else if (d == IE || d == IP) holdInterrupt = true;
		}

		int RdI(int a) { return ram[Gram(a)]; }
		void WrI(int a, int v) { ram[Gram(a)] = (byte)v; }

		int BitByte(int b) { return b < 128 ? 0x20 + (b >> 3) : b & 0xF8; }
		bool RdBit(int b, bool latch = false) { return (Rd(BitByte(b), latch) & (1 << (b & 7))) != 0; }
		void WrBit(int b, bool v)
		{
			int d = BitByte(b), m = 1 << (b & 7);
			int x = Rd(d, true);
			Wr(d, v ? x | m : x & ~m);
		}

		void Push(int v) { ram[SP]++; WrI(ram[SP], v); }
		int Pop() { int v = RdI(ram[SP]); ram[SP]--; return v; }
		void Call(int addr) { Push(pc & 0xFF); Push(pc >> 8); pc = addr; }

		void Add(int v, int c)
		{
			int a = A, r = a + v + c;
			int psw = ram[PSW] & 0x3B;
			if (r > 0xFF) psw |= 0x80;
			if ((a & 0x0F) + (v & 0x0F) + c > 0x0F) psw |= 0x40;
			if (((a ^ r) & (v ^ r) & 0x80) != 0) psw |= 0x04;
			ram[PSW] = (byte)psw;
			A = r;
		}

		void Subb(int v)
		{
			int a = A, c = CY ? 1 : 0, r = a - v - c;
			int psw = ram[PSW] & 0x3B;
			if (r < 0) psw |= 0x80;
			if ((a & 0x0F) - (v & 0x0F) - c < 0) psw |= 0x40;
			if (((a ^ v) & (a ^ r) & 0x80) != 0) psw |= 0x04;
			ram[PSW] = (byte)psw;
			A = r;
		}

		void Cjne(int x, int y, int r)
		{
			CY = x < y;
			if (x != y) pc = Rel(r);
		}

		/// <summary>
		/// Operand value of the low-nibble forms 4-F: #data, direct, @R0, @R1, R0-R7.
		/// </summary>
		int Operand(int lo)
		{
			if (lo == 4) return Fetch();
			if (lo == 5) return Rd(Fetch());
			if (lo < 8) return RdI(ram[RAddr(lo - 6)]);
			return ram[RAddr(lo - 8)];
		}

		/// <summary>
		/// Runs one machine cycle, with the timers and serial port through it; the first cycle of an
		/// instruction (or of the call of a pending interrupt) carries it out, and its port changes
		/// are handed on to the nodes as its last cycle ends.
		/// </summary>
		public void Execute()
		{
			execStatus = 0;
			if (cyclesLeft == 0)
			{
				if (!holdInterrupt && Interrupt())
				{
					cyclesLeft = 2;
				}
				else
				{
					holdInterrupt = false;
					int op = code[pc];
					cyclesLeft = cyclesTable[op] - '0';
					if (cyclesLeft == 0)
					{
						execStatus = 1;
						system.StopExecution(this, pc);
						return;
					}
					pc = (pc + 1) & 0xFFFF;
					Run(op);
				}
				ram[PSW] = (byte)((ram[PSW] & 0xFE) | Parity(A));
			}
			microTime += 1;
			Cycle();
			if (--cyclesLeft == 0 && portWritten)
			{
				portWritten = false;
				HandOn();
			}
		}

		/// <summary>
		/// True when the last machine cycle run ended an instruction.
		/// </summary>
		public bool InstructionDone { get { return cyclesLeft == 0; } }

		static int Parity(int v)
		{
			v ^= v >> 4; v ^= v >> 2; v ^= v >> 1;
			return v & 1;
		}

		void HandOn()
		{
			if (microTime > system.systemTime) system.systemTime = microTime;
			system.ActAllPorts();
		}

		void Run(int op)
		{
			int lo = op & 0x0F, hi = op >> 4, d, v, r;
			if ((op & 0x1F) == 0x01)
			{ // AJMP
				d = Fetch();
				pc = (pc & 0xF800) | (hi >> 1) << 8 | d;
				return;
			}
			if ((op & 0x1F) == 0x11)
			{ // ACALL
				d = Fetch();
				Call((pc & 0xF800) | (hi >> 1) << 8 | d);
				return;
			}
			if (lo >= 4 && hi >= 2 && hi <= 9 && hi != 7 && hi != 8)
			{ // ADD, ADDC, ORL, ANL, XRL, SUBB A,operand
				v = Operand(lo);
				switch (hi)
				{
					case 2: Add(v, 0); break;
					case 3: Add(v, CY ? 1 : 0); break;
					case 4: A = A | v; break;
					case 5: A = A & v; break;
					case 6: A = A ^ v; break;
					case 9: Subb(v); break;
				}
				return;
			}
			if (lo >= 6)
			{
				// Register forms: @Ri (6, 7) and Rn (8-F) share one address.
				int a = lo < 8 ? Gram(ram[RAddr(lo - 6)]) : RAddr(lo - 8);
				switch (hi)
				{
					case 0x0: ram[a]++; return;
					case 0x1: ram[a]--; return;
					case 0x7: ram[a] = (byte)Fetch(); return;
					case 0x8: Wr(Fetch(), ram[a]); return;
					case 0xA: ram[a] = (byte)Rd(Fetch()); return;
					case 0xB: d = Fetch(); r = Fetch(); Cjne(ram[a], d, r); return;
					case 0xC: v = ram[a]; ram[a] = (byte)A; A = v; return;
					case 0xD:
						if (lo < 8)
						{ // XCHD
							v = ram[a];
							ram[a] = (byte)((v & 0xF0) | (A & 0x0F));
							A = (A & 0xF0) | (v & 0x0F);
						}
						else
						{ // DJNZ Rn
							r = Fetch();
							if (--ram[a] != 0) pc = Rel(r);
						}
						return;
					case 0xE: A = ram[a]; return;
					case 0xF: ram[a] = (byte)A; return;
				}
			}
			switch (op)
			{
				case 0x00: break;
				case 0x02: d = Fetch(); pc = d << 8 | Fetch(); break;
				case 0x03: A = (A >> 1) | ((A & 1) << 7); break;
				case 0x04: A = A + 1; break;
				case 0x05: d = Fetch(); Wr(d, Rd(d, true) + 1); break;
				case 0x10: d = Fetch(); r = Fetch(); if (RdBit(d, true)) { WrBit(d, false); pc = Rel(r); } break;
				case 0x12: d = Fetch(); v = Fetch(); Call(d << 8 | v); break;
				case 0x13: v = A & 1; A = (A >> 1) | (CY ? 0x80 : 0); CY = v != 0; break;
				case 0x14: A = A - 1; break;
				case 0x15: d = Fetch(); Wr(d, Rd(d, true) - 1); break;
				case 0x20: d = Fetch(); r = Fetch(); if (RdBit(d)) pc = Rel(r); break;
				case 0x22: pc = Pop() << 8; pc |= Pop(); break;
				case 0x23: A = (A << 1) | (A >> 7); break;
				case 0x30: d = Fetch(); r = Fetch(); if (!RdBit(d)) pc = Rel(r); break;
				case 0x32:
					pc = Pop() << 8; pc |= Pop();
					if (inHigh) inHigh = false; else inLow = false;
					holdInterrupt = true;
					break;
				case 0x33: v = A >> 7; A = (A << 1) | (CY ? 1 : 0); CY = v != 0; break;
				case 0x40: r = Fetch(); if (CY) pc = Rel(r); break;
				case 0x42: d = Fetch(); Wr(d, Rd(d, true) | A); break;
				case 0x43: d = Fetch(); Wr(d, Rd(d, true) | Fetch()); break;
				case 0x50: r = Fetch(); if (!CY) pc = Rel(r); break;
				case 0x52: d = Fetch(); Wr(d, Rd(d, true) & A); break;
				case 0x53: d = Fetch(); Wr(d, Rd(d, true) & Fetch()); break;
				case 0x60: r = Fetch(); if (A == 0) pc = Rel(r); break;
				case 0x62: d = Fetch(); Wr(d, Rd(d, true) ^ A); break;
				case 0x63: d = Fetch(); Wr(d, Rd(d, true) ^ Fetch()); break;
				case 0x70: r = Fetch(); if (A != 0) pc = Rel(r); break;
				case 0x72: CY = CY | RdBit(Fetch()); break;
				case 0x73: pc = (A + Dptr) & 0xFFFF; break;
				case 0x74: A = Fetch(); break;
				case 0x75: d = Fetch(); Wr(d, Fetch()); break;
				case 0x80: r = Fetch(); pc = Rel(r); break;
				case 0x82: CY = CY & RdBit(Fetch()); break;
				case 0x83: A = code[(A + pc) & 0xFFFF]; break;
				case 0x84:
					v = ram[B];
					ram[PSW] &= 0x7B;
					if (v == 0) ram[PSW] |= 0x04;
					else { d = A; A = d / v; ram[B] = (byte)(d % v); }
					break;
				case 0x85: d = Fetch(); v = Rd(d); Wr(Fetch(), v); break;
				case 0x90: d = Fetch(); Dptr = d << 8 | Fetch(); break;
				case 0x92: WrBit(Fetch(), CY); break;
				case 0x93: A = code[(A + Dptr) & 0xFFFF]; break;
				case 0xA0: CY = CY | !RdBit(Fetch()); break;
				case 0xA2: CY = RdBit(Fetch()); break;
				case 0xA3: Dptr = (Dptr + 1) & 0xFFFF; break;
				case 0xA4:
					v = A * ram[B];
					A = v & 0xFF;
					ram[B] = (byte)(v >> 8);
					ram[PSW] = (byte)((ram[PSW] & 0x7B) | (v > 0xFF ? 0x04 : 0));
					break;
				case 0xB0: CY = CY & !RdBit(Fetch()); break;
				case 0xB2: d = Fetch(); WrBit(d, !RdBit(d, true)); break;
				case 0xB3: CY = !CY; break;
				case 0xB4: d = Fetch(); r = Fetch(); Cjne(A, d, r); break;
				case 0xB5: d = Fetch(); r = Fetch(); Cjne(A, Rd(d), r); break;
				case 0xC0: Push(Rd(Fetch())); break;
				case 0xC2: WrBit(Fetch(), false); break;
				case 0xC3: CY = false; break;
				case 0xC4: A = (A << 4 | A >> 4) & 0xFF; break;
				case 0xC5: d = Fetch(); v = Rd(d); Wr(d, A); A = v; break;
				case 0xD0: d = Fetch(); Wr(d, Pop()); break;
				case 0xD2: WrBit(Fetch(), true); break;
				case 0xD3: CY = true; break;
				case 0xD4:
					v = A;
					if ((v & 0x0F) > 9 || (ram[PSW] & 0x40) != 0) v += 6;
					if (v > 0xFF) CY = true;
					if ((v & 0x1F0) > 0x90 || CY) v += 0x60;
					if (v > 0xFF) CY = true;
					A = v;
					break;
				case 0xD5: d = Fetch(); r = Fetch(); v = (Rd(d, true) - 1) & 0xFF; Wr(d, v); if (v != 0) pc = Rel(r); break;
				case 0xE0: A = xram[Dptr % xramSize]; break;
				case 0xE2: case 0xE3: A = xram[(ram[P2] << 8 | ram[RAddr(op & 1)]) % xramSize]; break;
				case 0xE4: A = 0; break;
				case 0xE5: A = Rd(Fetch()); break;
				case 0xF0: xram[Dptr % xramSize] = (byte)A; break;
				case 0xF2: case 0xF3: xram[(ram[P2] << 8 | ram[RAddr(op & 1)]) % xramSize] = (byte)A; break;
				case 0xF4: A = ~A; break;
				case 0xF5: Wr(Fetch(), A); break;
			}
		}

		/// <summary>
		/// Serves the highest pending interrupt that the levels in progress allow: INT0, T0, INT1,
		/// T1 and serial are polled in that order within each priority level.
		/// </summary>
		bool Interrupt()
		{
			int ie = ram[IE], tcon = ram[TCON];
			if ((ie & 0x80) == 0 || inHigh) return false;
			bool[] req = {
				(tcon & 0x02) != 0, (tcon & 0x20) != 0, (tcon & 0x08) != 0, (tcon & 0x80) != 0,
				(ram[SCON] & 0x03) != 0 };
			for (int level = 1; level >= 0; level--)
			{
				if (level == 0 && inLow) return false;
				for (int s = 0; s < 5; s++)
				{
					if (!req[s] || (ie & (1 << s)) == 0 || ((ram[IP] >> s) & 1) != level) continue;
					if (level == 1) inHigh = true; else inLow = true;
					// Edge-triggered external requests and timer overflows are cleared by the call.
					if (s == 0 && (tcon & 0x01) != 0) ram[TCON] &= 0xFD;
					if (s == 2 && (tcon & 0x04) != 0) ram[TCON] &= 0xF7;
					if (s == 1) ram[TCON] &= 0xDF;
					if (s == 3) ram[TCON] &= 0x7F;
					Call(s * 8 + 3);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// One machine cycle: the external interrupt pins, timers 0 and 1 and the serial port.
		/// </summary>
		void Cycle()
		{
			int tcon = ram[TCON], tmod = ram[TMOD];
			bool int0 = pinIn[26], int1 = pinIn[27], t0 = pinIn[28], t1 = pinIn[29];
			// IT0/IT1 set: a falling edge sets IE0/IE1; clear: the flag follows the low level.
			if ((tcon & 0x01) != 0) { if (lastInt0 && !int0) tcon |= 0x02; }
			else tcon = int0 ? tcon & ~0x02 : tcon | 0x02;
			if ((tcon & 0x04) != 0) { if (lastInt1 && !int1) tcon |= 0x08; }
			else tcon = int1 ? tcon & ~0x08 : tcon | 0x08;
			bool edge0 = lastT0 && !t0, edge1 = lastT1 && !t1;
			lastInt0 = int0; lastInt1 = int1; lastT0 = t0; lastT1 = t1;

			int mode0 = tmod & 3, mode1 = (tmod >> 4) & 3;
			bool run0 = (tcon & 0x10) != 0 && ((tmod & 0x08) == 0 || int0);
			bool run1 = (tcon & 0x40) != 0 && ((tmod & 0x80) == 0 || int1);
			bool tick0 = (tmod & 0x04) != 0 ? edge0 : true;
			bool tick1 = (tmod & 0x40) != 0 ? edge1 : true;
			if (run0 && tick0)
			{
				if (Count(TL0, TH0, mode0, mode0 == 3)) tcon |= 0x20;
			}
			if (mode0 == 3 && (tcon & 0x40) != 0)
			{ // TH0 as an 8-bit timer on TR1, overflowing into TF1
				if (++ram[TH0] == 0) tcon |= 0x80;
			}
			bool over1 = false;
			if (mode1 != 3 && tick1 && (mode0 == 3 || run1))
			{ // While timer 0 is in mode 3, timer 1 keeps running but does not set TF1.
				over1 = Count(TL1, TH1, mode1, false);
				if (over1 && mode0 != 3) tcon |= 0x80;
			}
			ram[TCON] = (byte)tcon;
			Serial(over1);
		}

		/// <summary>
		/// One count of a timer in mode 0 (13 bits), 1 (16 bits), 2 (8 bits, reload from TH) or 3
		/// (TL alone); true on overflow.
		/// </summary>
		bool Count(int tl, int th, int mode, bool lowOnly)
		{
			if (lowOnly) return ++ram[tl] == 0;
			switch (mode)
			{
				case 0:
					int c = ((ram[th] << 5) | (ram[tl] & 0x1F)) + 1;
					ram[tl] = (byte)((ram[tl] & 0xE0) | (c & 0x1F));
					ram[th] = (byte)(c >> 5);
					return c == 0x2000;
				case 1:
					if (++ram[tl] != 0) return false;
					return ++ram[th] == 0;
				default:
					if (++ram[tl] != 0) return false;
					ram[tl] = ram[th];
					return true;
			}
		}

		public int SerialMode { get { return ram[SCON] >> 6; } }

		/// <summary>
		/// Sub-ticks (16 a bit) of the serial clock: T1 overflows /2 (or /1 with SMOD) in modes 1
		/// and 3, oscillator periods /4 (or /2 with SMOD) in mode 2.
		/// </summary>
		void Serial(bool t1Overflow)
		{
			int mode = SerialMode;
			bool smod = (ram[PCON] & 0x80) != 0;
			int ticks = 0;
			if (mode == 2) ticks = smod ? 6 : 3;
			else if ((mode == 1 || mode == 3) && t1Overflow)
			{
				if (smod || ++serialDivider >= 2) { ticks = 1; serialDivider = 0; }
			}
			for (int i = 0; i < ticks; i++) SubTick(mode);
		}

		void StartTransmit(int v)
		{
			sbufTx = v;
			int mode = SerialMode;
			if (mode == 0) return;
			// Start bit 0, 8 data bits LSB first, TB8 in modes 2 and 3, stop bit 1.
			int bits = v << 1;
			int n = 10;
			if (mode != 1) { bits |= ((ram[SCON] >> 3) & 1) << 9; n = 11; }
			bits |= 1 << (n - 1);
			txShift = bits;
			txBitsLeft = n;
			// A stop bit in progress runs its full time before the new start bit.
			if (!txBusy) txSub = 0;
			txBusy = true;
		}

		void SubTick(int mode)
		{
			if (txBusy && txSub-- <= 0)
			{
				if (txBitsLeft == 0)
				{
					txBusy = false;
				}
				else
				{
					SetTxd((txShift & 1) != 0);
					txShift >>= 1;
					txBitsLeft--;
					// TI rises as the stop bit starts.
					if (txBitsLeft == 0) ram[SCON] |= 0x02;
					txSub = 15;
				}
			}
			bool rxd = pinIn[24];
			if (rxState == 0)
			{
				if ((ram[SCON] & 0x10) != 0 && lastRxd && !rxd)
				{
					rxState = 1;
					rxSub = 7;
					rxShift = 0;
					rxBitsLeft = mode == 1 ? 9 : 10;
				}
			}
			else if (rxSub-- <= 0)
			{
				rxSub = 15;
				if (rxState == 1)
				{ // the middle of the start bit: still low, or it was a glitch
					rxState = rxd ? 0 : 2;
				}
				else
				{
					rxShift |= (rxd ? 1 : 0) << (mode == 1 ? 9 : 10) - rxBitsLeft;
					if (--rxBitsLeft == 0)
					{
						rxState = 0;
						Receive(mode);
					}
				}
			}
			lastRxd = rxd;
		}

		/// <summary>
		/// Loads SBUF, RB8 and RI by the 8051's rules: only while RI is clear, and with SM2 set only
		/// when the stop bit (mode 1) or the 9th bit (modes 2, 3) is 1.
		/// </summary>
		void Receive(int mode)
		{
			int data = rxShift & 0xFF;
			bool bit9 = ((rxShift >> 8) & 1) != 0;
			int scon = ram[SCON];
			if ((scon & 0x01) != 0) return;
			if ((scon & 0x20) != 0 && !bit9) return;
			ram[SBUF] = (byte)data;
			ram[SCON] = (byte)((scon & 0xFB) | (bit9 ? 0x04 : 0) | 0x01);
		}

		void SetTxd(bool level)
		{
			if (level == txLine) return;
			txLine = level;
			if ((ram[P3] & 0x02) != 0) HandOn();
		}

		public void ShowData()
		{
			int bank = ram[PSW] & 0x18;
			string s = string.Format("PC   {0:X4}\nA    {1:X2}\nB    {2:X2}\nPSW  {3:X2}\nSP   {4:X2}\nDPTR {5:X4}\n",
				pc, A, ram[B], ram[PSW], ram[SP], Dptr);
			for (int i = 0; i < 8; i++) s += string.Format("R{0}   {1:X2}\n", i, ram[bank + i]);
			for (int i = 0; i < 4; i++) s += string.Format("P{0}   {1:X2} ({2:X2})\n", i, ram[P0 + 16 * i], Rd(P0 + 16 * i));
			s += string.Format("Time {0:n0} us", microTime);
			labData.Text = s;
			if (intViewIsOpen) ShowIntView();
			if (serViewIsOpen) ShowSerView();
		}

		public void ShowProgram()
		{
			int line = lineOfAddress[pc];
			if (line >= 0 && line < listing.Items.Count) listing.SelectedIndex = line;
			else listing.ClearSelected();
			listing.Show();
		}

		public void HideProgram()
		{
			listing.Hide();
		}

		public void ShowAll()
		{
			ShowData();
			if (system.step) ShowProgram();
		}

		void stepButton_Click(object sender, EventArgs e)
		{
			system.Step(this);
			system.ShowAll();
		}

		void intButton_Click(object sender, EventArgs e)
		{
			if (intViewIsOpen) return;
			intView = new IntView(this);
			intViewIsOpen = true;
			intView.Show();
		}

		void serButton_Click(object sender, EventArgs e)
		{
			if (serViewIsOpen) return;
			serView = new SerView(this);
			serViewIsOpen = true;
			serView.Show();
		}

		bool showingView;

		/// <summary>
		/// Sets IntView's boxes from the SFRs and pins, its prh / prl labels from whether each
		/// source's request reaches the high or the low level, and draws the joining lines.
		/// </summary>
		public void ShowIntView()
		{
			if (intView == null || showingView) return;
			showingView = true;
			int tcon = ram[TCON], ie = ram[IE], ip = ram[IP], scon = ram[SCON];
			IntView v = intView;
			v.INT0.Checked = pinIn[26];
			v.INT1.Checked = pinIn[27];
			v.IT0.Checked = (tcon & 0x01) != 0;
			v.IE0.Checked = (tcon & 0x02) != 0;
			v.IT1.Checked = (tcon & 0x04) != 0;
			v.IE1.Checked = (tcon & 0x08) != 0;
			v.TF0.Checked = (tcon & 0x20) != 0;
			v.TF1.Checked = (tcon & 0x80) != 0;
			v.RI.Checked = (scon & 0x01) != 0;
			v.TI.Checked = (scon & 0x02) != 0;
			v.RITI.Checked = (scon & 0x03) != 0;
			CheckBox[] en = { v.EX0, v.ET0, v.EX1, v.ET1, v.ES };
			CheckBox[] pr = { v.PX0, v.PT0, v.PX1, v.PT1, v.PS };
			CheckBox[] src = { v.IE0, v.TF0, v.IE1, v.TF1, v.RITI };
			Label[] high = { v.prhInt0, v.prhT0, v.prhInt1, v.prhT1, v.prhS };
			Label[] low = { v.prlInt0, v.prlT0, v.prlInt1, v.prlT1, v.prlS };
			v.EA.Checked = (ie & 0x80) != 0;
			Graphics g = gcIntView;
			for (int s = 0; s < 5; s++)
			{
				en[s].Checked = (ie & (1 << s)) != 0;
				pr[s].Checked = (ip & (1 << s)) != 0;
				bool reaches = src[s].Checked && en[s].Checked && v.EA.Checked;
				high[s].Text = reaches && pr[s].Checked ? "1" : "0";
				low[s].Text = reaches && !pr[s].Checked ? "1" : "0";
				if (g == null) continue;
				Pen p = new Pen(src[s].Checked ? Color.Red : Color.Black, 2);
				Pen q = new Pen(src[s].Checked && en[s].Checked ? Color.Red : Color.Black, 2);
				Pen w = new Pen(reaches ? Color.Red : Color.Black, 2);
				int ys = src[s].Top + 10, ye = en[s].Top + 10, yh = high[s].Top + 7, yl = low[s].Top + 7;
				g.DrawLine(p, src[s].Right, ys, en[s].Left, ye);
				g.DrawLine(q, en[s].Right, ye, pr[s].Left, ye);
				g.DrawLine(pr[s].Checked ? w : Pens.Black, pr[s].Right, ye, high[s].Left, yh);
				g.DrawLine(pr[s].Checked ? Pens.Black : w, pr[s].Right, ye, low[s].Left, yl);
				p.Dispose(); q.Dispose(); w.Dispose();
			}
			if (g != null)
			{
				Pen pin0 = new Pen(pinIn[26] ? Color.Black : Color.Red, 2);
				Pen pin1 = new Pen(pinIn[27] ? Color.Black : Color.Red, 2);
				g.DrawLine(pin0, v.INT0.Right, v.INT0.Top + 10, v.IE0.Left, v.IE0.Top + 10);
				g.DrawLine(pin1, v.INT1.Right, v.INT1.Top + 10, v.IE1.Left, v.IE1.Top + 10);
				g.DrawLine(Pens.Black, v.RI.Right, v.RI.Top + 10, v.RITI.Left, v.RITI.Top + 10);
				g.DrawLine(Pens.Black, v.TI.Right, v.TI.Top + 10, v.RITI.Left, v.RITI.Top + 10);
				pin0.Dispose(); pin1.Dispose();
			}
			showingView = false;
		}

		/// <summary>
		/// Sets SerView from the serial port's state: mode, speed, transmitter and receiver, the
		/// shift register, both buffers, the flags and the pins.
		/// </summary>
		public void ShowSerView()
		{
			if (serView == null || showingView) return;
			showingView = true;
			SerView v = serView;
			int scon = ram[SCON], mode = SerialMode;
			bool smod = (ram[PCON] & 0x80) != 0;
			RadioButton[] modes = { v.radioButton1, v.radioButton2, v.radioButton3, v.radioButton4 };
			modes[mode].Checked = true;
			v.label1.Text = mode == 0 ? "Serial Port in mode 0  (not available)" : string.Format("Serial Port in mode {0}", mode);
			if (mode == 2) v.label2.Text = string.Format("Speed {0} bps", smod ? 375000 : 187500);
			else if ((ram[TCON] & 0x40) == 0) v.label2.Text = "Speed 0 bps (T1 is not running)";
			else
			{
				int tmod1 = (ram[TMOD] >> 4) & 3;
				double overflow = tmod1 == 2 ? 256 - ram[TH1] : tmod1 == 1 ? 65536 : 8192;
				v.label2.Text = string.Format("Speed {0:n0} bps", 1000000.0 / overflow / (smod ? 16 : 32));
			}
			v.SMOD.Checked = smod;
			v.RXEN.Checked = (scon & 0x10) != 0;
			v.SM2.Checked = (scon & 0x20) != 0;
			v.TB8MODO3.Checked = (scon & 0x08) != 0;
			v.TI.Checked = (scon & 0x02) != 0;
			v.RI.Checked = (scon & 0x01) != 0;
			v.RXD.Checked = pinIn[24];
			v.TXD.Checked = PinOut(25);
			v.label9.Text = txBusy ? string.Format("Tx bit {0}", (mode == 1 ? 10 : 11) - txBitsLeft) : "Tx idle";
			v.label10.Text = rxState == 0 ? "Rx idle" : rxState == 1 ? "Rx start" : string.Format("Rx bit {0}", (mode == 1 ? 9 : 10) - rxBitsLeft);
			CheckBox[] tb = { v.TB0, v.TB1, v.TB2, v.TB3, v.TB4, v.TB5, v.TB6, v.TB7, v.TB8 };
			CheckBox[] sh = { v.SH0, v.SH1, v.SH2, v.SH3, v.SH4, v.SH5, v.SH6, v.SH7, v.SH8 };
			CheckBox[] rb = { v.RB0, v.RB1, v.RB2, v.RB3, v.RB4, v.RB5, v.RB6, v.RB7 };
			int tx = sbufTx | ((scon >> 3) & 1) << 8;
			for (int i = 0; i < 9; i++)
			{
				tb[i].Checked = ((tx >> i) & 1) != 0;
				sh[i].Checked = ((rxShift >> i) & 1) != 0;
				if (i < 8) rb[i].Checked = ((ram[SBUF] >> i) & 1) != 0;
			}
			v.RB8.Checked = (scon & 0x04) != 0;
			v.STOP9.Checked = ((rxShift >> (mode == 1 ? 8 : 9)) & 1) != 0;
			showingView = false;
		}
	}
}
