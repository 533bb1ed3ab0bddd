/*
 * Keeps the memory state of a program under simulation, together with tables of symbols, functions
 * and types. Micro holds a 384-byte internal RAM, a 64 KiB external RAM and one CodeInfo per code
 * address. Guardar and GuardarCe write values into these arrays by a memory-space code and a width
 * code. Symbol.UpdateValue and UpdateValueCe read the values back through the same address mapping
 * and leave display text in strvalor. SymbolBlock refreshes all counted symbols at once, picking
 * the reader by Micro.isC. The blocks preallocate fixed arrays, count their used entries, and find
 * an entry by a linear scan that returns -1 on a miss.
 */
using System.Windows.Forms;

namespace Prirelia
{
	/// <summary>
	/// Shared state: the arrays that Guardar and GuardarCe write and Symbol reads, plus file-name
	/// strings and source-line counters.
	/// </summary>
	internal class Micro
	{
		/// <summary>
		/// Sizes every buffer up front. ram has 384 bytes so that Gram can move indices 128 to 255
		/// up to 256 to 383. codeInfo gets a fresh CodeInfo for each index below RomSize, so
		/// lookups never meet a null entry.
		/// </summary>
		public Micro()
		{
			this.path = "";
			this.hexFileName = "";
			this.srcFileName = "";
			this.lstFileName = "";
			this.running = false;
			this.PC = 0x8000;
			this.linSrc = 0;
			// 0xA000 (40960) is also the lower bound that the XRAM writes check, so by default
			// those writes reach only 0xA000 to 0xA007.
			this.puntxram = 0xA000;
			this.RomSize = 0x8000;
			this.tamXRam = 65536;
			this.xram = new byte[this.tamXRam];
			this.ram = new byte[384];
			this.codeInfo = new CodeInfo[this.RomSize];
			int address = 0;
			do
			{
				this.codeInfo[address] = new CodeInfo();
				address++;
			}
			while (address < this.RomSize);
		}

		public int BuscarPC(int numlin)
		{
			int address = 0;
			int line = numlin;
			if (numlin < this.linSrc)
			{
				do
				{
					address = 0;
					if (0 < this.RomSize)
					{
						do
						{
							if (this.codeInfo[address].SourceLine == line)
							{
								return address;
							}
							address++;
						}
						while (address < this.RomSize);
					}
					line++;
				}
				while (line < this.linSrc);
			}
			return 0;
		}

		/// <summary>
		/// Maps an address to a ram index. Below 128 it is unchanged; from 128 it moves up by 128,
		/// so 0x80 becomes 256 and 0xFF becomes 383, the last byte of ram. This leaves indices 128
		/// to 255 to the direct byte accesses of type 1.
		/// </summary>
		public int Gram(int dir)
		{
			int result;
			if (dir < 128)
			{
				result = dir;
			}
			else
			{
				result = dir + 128;
			}
			return result;
		}

		/// <summary>
		/// Stores v at addr in the space chosen by t: 1 is a ram byte, 2 a single bit, 4 an xram
		/// byte and 5 a byte through Gram. Any other t, and an address outside the range tested for
		/// its space, is ignored without error. Only the low byte of v is kept, and for bits only
		/// zero versus nonzero counts.
		/// </summary>
		public void Guardar(int t, int addr, int v)
		{
			// Bit mask within a byte from the low three bits of the address; e.g. addr 0x25 gives
			// 1 << 5 = 0x20, and clearMask is its complement 0xDF.
			int mask = 1 << (addr & 7);
			int clearMask = ~mask & 255;
			if (t == 1)
			{
				// RAM
				if (addr < 256)
				{
					this.ram[addr] = (byte)v;
					return;
				}
			}
			else if (t == 2)
			{
				// BIT
				if (addr < 128)
				{
					// Bit addresses below 128 are packed eight to a byte starting at ram[32]: addr
					// 0x25 is bit 5 of ram[36].
					if (v == 0)
					{
						this.ram[addr / 8 + 32] = (byte)(this.ram[addr / 8 + 32] & clearMask);
					}
					else
					{
						this.ram[addr / 8 + 32] = (byte)(this.ram[addr / 8 + 32] | mask);
					}
					return;
				}
				// From 128 the bit address names a byte directly; clearing its low three bits
				// gives that byte, so addr 0x93 is bit 3 of ram[0x90].
				if (addr < 256)
				{
					addr &= 248;
					if (v == 0)
					{
						this.ram[addr] = (byte)(this.ram[addr] & clearMask);
					}
					else
					{
						this.ram[addr] = (byte)(this.ram[addr] | mask);
					}
					return;
				}
			}
			else if (t == 4)
			{
				// XRAM
				if (addr >= this.puntxram)
				{
					// addr must lie within the eight bytes from puntxram and also within 40960 to
					// 57343.
					if (addr < this.puntxram + 8 && addr >= 40960 && addr <= 57343)
					{
						this.xram[addr] = (byte)v;
						return;
					}
				}
			}
			else if (t == 5)
			{
				// No range check here: an addr of 256 or more maps past index 383 and throws
				// IndexOutOfRangeException.
				this.ram[this.Gram(addr)] = (byte)v;
			}
		}

		/// <summary>
		/// Like Guardar, but tCe sets the width: 1 or 2 store one byte, 5 or 6 two bytes and 7 or 8
		/// four bytes, most significant first. E.g. tCe 7, d 0x40 and v 0x12345678 give
		/// ram[0x40..0x43] = 12 34 56 78. Other tCe values store nothing, except in bit stores,
		/// which ignore tCe.
		/// </summary>
		public void GuardarCe(int t, int tCe, int d, int v)
		{
			int mask = 1 << (d & 7);
			int clearMask = ~mask & 255;
			if (t == 1)
			{
				// RAM
				if (d < 256)
				{
					// Only the start address is checked against 256, so a wide value that starts
					// near 255 runs into ram[256] and up, the region that Gram uses for type 5.
					switch (tCe)
					{
						case 1:
						case 2:
							this.ram[d] = (byte)v;
							return;
						case 5:
						case 6:
							this.ram[d] = (byte)(v >> 8);
							this.ram[d + 1] = (byte)v;
							return;
						case 7:
						case 8:
							this.ram[d] = (byte)(v >> 24);
							this.ram[d + 1] = (byte)(v >> 16);
							this.ram[d + 2] = (byte)(v >> 8);
							this.ram[d + 3] = (byte)v;
							return;
						default:
							return;
					}
				}
			}
			else if (t == 2)
			{
				// BIT
				if (d < 128)
				{
					if (v == 0)
					{
						this.ram[d / 8 + 32] = (byte)(this.ram[d / 8 + 32] & clearMask);
					}
					else
					{
						this.ram[d / 8 + 32] = (byte)(this.ram[d / 8 + 32] | mask);
					}
					return;
				}
				if (d < 256)
				{
					d &= 248;
					if (v == 0)
					{
						this.ram[d] = (byte)(this.ram[d] & clearMask);
					}
					else
					{
						this.ram[d] = (byte)(this.ram[d] | mask);
					}
					return;
				}
			}
			else if (t == 4)
			{
				if (d >= this.puntxram)
				{
					// Only the start address is range-checked, so a four-byte value at the last
					// allowed byte spills three bytes past the eight-byte window.
					if (d < this.puntxram + 8 && d >= 40960 && d <= 57343)
					{
						switch (tCe)
						{
							case 1:
							case 2:
								this.xram[d] = (byte)v;
								return;
							case 5:
							case 6:
								this.xram[d] = (byte)(v >> 8);
								this.xram[d + 1] = (byte)v;
								return;
							case 7:
							case 8:
								this.xram[d] = (byte)(v >> 24);
								this.xram[d + 1] = (byte)(v >> 16);
								this.xram[d + 2] = (byte)(v >> 8);
								this.xram[d + 3] = (byte)v;
								return;
							default:
								return;
						}
					}
				}
			}
			else if (t == 5)
			{
				// ERAM
				switch (tCe)
				{
					case 1:
					case 2:
						if (d < 128)
						{
							this.ram[d] = (byte)v;
							return;
						}
						// Same split as Gram: d of 128 or more is stored 128 bytes higher, and the
						// following bytes of a wide value follow on from that shifted index; below
						// 128 each following byte is remapped, so one that passes 127 lands at 256.
						this.ram[d + 128] = (byte)v;
						break;
					case 5:
					case 6:
						if (d < 128)
						{
							this.ram[d] = (byte)(v >> 8);
							this.ram[this.Gram(d + 1)] = (byte)v;
							return;
						}
						this.ram[d + 128] = (byte)(v >> 8);
						this.ram[d + 128 + 1] = (byte)v;
						break;
					case 7:
					case 8:
						if (d < 128)
						{
							this.ram[d] = (byte)(v >> 24);
							this.ram[this.Gram(d + 1)] = (byte)(v >> 16);
							this.ram[this.Gram(d + 2)] = (byte)(v >> 8);
							this.ram[this.Gram(d + 3)] = (byte)v;
							return;
						}
						this.ram[d + 128] = (byte)(v >> 24);
						this.ram[d + 128 + 1] = (byte)(v >> 16);
						this.ram[d + 128 + 2] = (byte)(v >> 8);
						this.ram[d + 128 + 3] = (byte)v;
						break;
					default:
						return;
				}
			}
		}

		public string path;

		public string hexFileName;

		public string srcFileName;

		public string lstFileName;

		public string ceFileName;

		public string mapFileName;

		public string r03FileName;

		/// <summary>
		/// Chooses the reader in SymbolBlock.UpdateAllSymbolValues: UpdateValueCe when true,
		/// UpdateValue otherwise.
		/// </summary>
		public bool isC;

		public bool running;

		public int PC;

		public int CeLine;

		/// <summary>
		/// Exclusive upper bound on the source lines that BuscarPC searches.
		/// </summary>
		public int linSrc;

		public int ListingLine;

		public int linMap;

		public int[] PcTable;

		public int lineoffsetsrc;

		public int indiceasm;

		public int RomSize;

		public int tamXRam;

		/// <summary>
		/// Start of the eight-byte xram window that Guardar and GuardarCe accept writes to.
		/// </summary>
		public int puntxram;

		/// <summary>
		/// Indices 0 to 255 are addressed directly by type 1; 256 to 383 are reached from addresses
		/// 128 to 255 through Gram.
		/// </summary>
		public byte[] ram;

		public byte[] xram;

		/// <summary>
		/// Indexed by code address; BuscarPC matches on its SourceLine.
		/// </summary>
		public CodeInfo[] codeInfo;
	}

	internal class CodeInfo
	{
		public CodeInfo(byte vnb, int vnl, byte vrom)
		{
			this.OpcodeByte = vnb;
			this.SourceLine = vnl;
			this.RomFlag = vrom;
		}

		public CodeInfo()
		{
			this.OpcodeByte = 0;
			this.SourceLine = 0;
			this.RomFlag = 0;
		}

		public byte OpcodeByte;

		public int SourceLine;

		public int CodeLineCount;

		public int ErrorLine;

		public byte RomFlag;
	}

	/// <summary>
	/// Fixed table of up to 400 symbols. Only the first numSymbols are live, and every lookup and
	/// refresh stops there.
	/// </summary>
	internal class SymbolBlock
	{
		/// <summary>
		/// Fills all 400 slots with empty symbols, so indexing below 400 never meets null;
		/// numSymbols stays 0 until set.
		/// </summary>
		public SymbolBlock(bool IsThesymbolBlock1)
		{
			this.IsSymbolBlockOne = IsThesymbolBlock1;
			this.symb = new Symbol[400];
			int pos = 0;
			do
			{
				this.symb[pos] = new Symbol("", 0, 0, 0);
				pos++;
			}
			while (pos < 400);
		}

		/// <summary>
		/// Leaves symb null. While numSymbols is 0, the lookups and the refresh never touch it.
		/// </summary>
		public SymbolBlock()
		{
		}

		/// <summary>
		/// Re-reads each live symbol's value and display text from mic, so valor and strvalor
		/// follow the current ram and xram.
		/// </summary>
		public void UpdateAllSymbolValues(Micro mic)
		{
			if (mic.isC)
			{
				for (int pos = 0; pos < this.numSymbols; pos++)
				{
					this.symb[pos].UpdateValueCe(mic);
				}
			}
			else
			{
				for (int pos = 0; pos < this.numSymbols; pos++)
				{
					this.symb[pos].UpdateValue(mic);
				}
			}
		}

		/// <summary>
		/// Linear search of the live prefix. A duplicated name yields its lowest position, and -1
		/// comes back when numSymbols is 0 or nothing matches. != compares string contents, so a
		/// null name compares without error.
		/// </summary>
		public int GetSymbolPos(string name)
		{
			int pos = 0;
			if (0 < this.numSymbols)
			{
				while (this.symb[pos].nombre != name)
				{
					pos++;
					if (pos >= this.numSymbols)
					{
						break;
					}
				}
			}
			if (pos == this.numSymbols)
			{
				return -1;
			}
			return pos;
		}

		public int GetSymbolPos(Symbol s)
		{
			return 0;
		}

		/// <summary>
		/// Same scan as GetSymbolPos but on funcion; it returns the first symbol of that function.
		/// </summary>
		public int GetSymbolPosWithFunc(string funcname)
		{
			int pos = 0;
			if (0 < this.numSymbols)
			{
				while (this.symb[pos].funcion != funcname)
				{
					pos++;
					if (pos >= this.numSymbols)
					{
						break;
					}
				}
			}
			if (pos == this.numSymbols)
			{
				return -1;
			}
			return pos;
		}

		/// <summary>
		/// Both funcion and nombre must match, so equal names in different functions are told
		/// apart.
		/// </summary>
		public int GetSymbolPosWithFuncAndName(string funcname, string symbname)
		{
			int pos = 0;
			if (0 < this.numSymbols)
			{
				while (this.symb[pos].funcion != funcname || this.symb[pos].nombre != symbname)
				{
					pos++;
					if (pos >= this.numSymbols)
					{
						break;
					}
				}
			}
			if (pos == this.numSymbols)
			{
				return -1;
			}
			return pos;
		}

		public void MoveSymbol(Symbol s, int posic)
		{
		}

		public void SalvarSymb()
		{
		}

		public void CargarSymb()
		{
		}

		/// <summary>
		/// Count of live entries at the front of symb; it must stay at most 400.
		/// </summary>
		public int numSymbols;

		public Symbol[] symb;

		public bool IsSymbolBlockOne;
	}

	internal class Symbol
	{
		public Symbol(string n, int t, int d, int v)
		{
			this.nombre = n;
			this.tipo = t;
			this.direcc = d;
			this.valor = v;
			this.cadena = "";
		}

		/// <summary>
		/// Defaults to tipo 1, a plain ram byte.
		/// </summary>
		public Symbol()
		{
			this.nombre = "";
			this.tipo = 1;
			this.direcc = 0;
			this.valor = 0;
			this.cadena = "";
		}

		/// <summary>
		/// Reads one value with the mapping Guardar writes by: tipo 1 is a ram byte, 2 a bit
		/// (packed from ram[32] below 128, else in byte address &amp; 248), 3 nothing, 4 an xram
		/// byte and 5 a byte through the Gram split. An unknown tipo gives 0.
		/// </summary>
		public int UpdateValue(Micro mic)
		{
			int result = 0;
			int address = this.direcc;
			if (this.tipo == 1)
			{
				result = mic.ram[address];
			}
			else if (this.tipo == 2)
			{
				int bit = 1 << (address & 7);
				if (address < 128)
				{
					if ((mic.ram[address / 8 + 32] & bit) == 0)
					{
						result = 0;
					}
					else
					{
						result = 1;
					}
				}
				else
				{
					address &= 248;
					if ((mic.ram[address] & bit) == 0)
					{
						result = 0;
					}
					else
					{
						result = 1;
					}
				}
			}
			else if (this.tipo == 3)
			{
				result = 0;
			}
			else if (this.tipo == 4)
			{
				result = mic.xram[address];
			}
			else if (this.tipo == 5)
			{
				if (address < 128)
				{
					result = mic.ram[address];
				}
				else
				{
					result = mic.ram[address + 128];
				}
			}

			// A bit shows as three spaces and one hex digit, tipo 3 as "  --", and anything else
			// as two spaces and two hex digits, e.g. 0x5 becomes "  05".
			if (this.tipo == 2)
			{
				this.strvalor = "   " + string.Format("{0:X1}", result);
			}
			else if (this.tipo == 3)
			{
				this.strvalor = "  --";
			}
			else
			{
				this.strvalor = "  " + string.Format("{0:X2}", result);
			}

			this.valor = result;

			return result;
		}

		/// <summary>
		/// Collects up to four bytes from direcc; tipoCe then decides how many form the value: 1 or
		/// 2 take one byte, 5 or 6 two, and 7 or 8 four, most significant first. Bits and tipo 3
		/// fill only bytes[0], so the other bytes stay 0.
		/// </summary>
		public int UpdateValueCe(Micro mic)
		{
			int[] bytes = new int[4];
			int value = 0;
			int address = this.direcc;
			if (this.tipo == 1)
			{
				// Four bytes are read even for one-byte values, so direcc above 380 throws
				// IndexOutOfRangeException.
				for (int i = 0; i < 4; i++)
				{
					bytes[i] = mic.ram[i + address];
				}
			}
			else
			{
				if (this.tipo == 2)
				{
					int bitValue;
					int bit = 1 << (address & 7);
					if (address < 128)
					{
						if ((mic.ram[address / 8 + 32] & bit) == 0)
						{
							bitValue = 0;
						}
						else
						{
							bitValue = 1;
						}
					}
					else
					{
						address &= 248;
						if ((mic.ram[address] & bit) == 0)
						{
							bitValue = 0;
						}
						else
						{
							bitValue = 1;
						}
					}
					bytes[0] = bitValue;
				}
				else if (this.tipo == 3)
				{
					bytes[0] = 0;
				}
				else if (this.tipo == 4)
				{
					for (int i = 0; i < 4; i++)
					{
						bytes[i] = mic.xram[i + address];
					}
				}
				else if (this.tipo == 5)
				{
					int i = 0;
					int byteAddress = address;
					do
					{
						int index;
						// Each byte is remapped on its own, so a value that starts at 127 takes
						// its next byte from index 256, not 128; the read stops after address 255.
						if (byteAddress < 128)
						{
							index = byteAddress;
						}
						else
						{
							index = byteAddress + 128;
						}
						bytes[i] = mic.ram[index];
						i++;
						byteAddress++;
					}
					while (i < 4 && byteAddress < 256);
				}
			}

			// tipoCe is tested before tipo, so a bit with tipoCe 1 prints as "  01" rather than as
			// a single digit.
			if (this.tipoCe == 2 || this.tipoCe == 1)
			{
				value = bytes[0];
				this.strvalor = "  " + string.Format("{0:X2}", value);
			}
			else if (this.tipoCe == 6 || this.tipoCe == 5)
			{
				value = (bytes[0] << 8 | bytes[1]);
				this.strvalor = "" + string.Format("{0:X4}", value);
			}
			else if (this.tipoCe == 8 || this.tipoCe == 7)
			{
				// Bytes 00 00 01 02 give 0x102. X4 pads to at least four digits, so this shows
				// "0102", while 0x12345678 shows all eight digits.
				value = ((bytes[0] << 8 | bytes[1]) << 8 | bytes[2]) << 8 | bytes[3];
				this.strvalor = "" + string.Format("{0:X4}", value);
			}
			else if (this.tipo == 2 && this.tipoCe == 0)
			{
				value = bytes[0];
				this.strvalor = "   " + string.Format("{0:X1}", value);
			}
			else
			{
				// When no width matches, valor becomes 0 and strvalor keeps its previous text.
				value = 0;
			}
			this.valor = value;
			return value;
		}

		/// <summary>
		/// Blanks only the name and two description strings; tipo, direcc, valor and funcion keep
		/// their old values.
		/// </summary>
		public void Clear()
		{
			this.nombre = "";
			this.strtipo = "";
			this.strdirecc = "";
		}

		public string nombre;

		public string funcion;

		public int numfunc;

		public string strtipoCe;

		public string strtipo;

		public string strdirecc;

		public string strvalor;

		/// <summary>
		/// Memory-space code, using the same values as Guardar's t.
		/// </summary>
		public int tipo;
		public int pretipoCe;
		/// <summary>
		/// Width code read by UpdateValueCe, using the same values as GuardarCe's tCe; with 0, only
		/// a bit gets new display text.
		/// </summary>
		public int tipoCe;
		public int direcc;
		/// <summary>
		/// Last value computed by UpdateValue or UpdateValueCe.
		/// </summary>
		public int valor;

		public int isSelected;

		public string cadena;
	}

	/// <summary>
	/// Fixed table of 100 functions, each created with an empty name; numFunctions marks the live
	/// prefix.
	/// </summary>
	internal class FunctionBlock
	{
		public FunctionBlock()
		{
			this.func = new Function[100];
			int pos = 0;
			do
			{
				this.func[pos] = new Function("");
				pos++;
			}
			while (pos < 100);
		}

		/// <summary>
		/// Linear search by name over the live prefix; returns the first match or -1.
		/// </summary>
		public int GetFunctionPos(string name)
		{
			int pos = 0;
			if (0 < this.numFunctions)
			{
				while (this.func[pos].nombre != name)
				{
					pos++;
					if (pos >= this.numFunctions)
					{
						break;
					}
				}
			}
			if (pos == this.numFunctions)
			{
				return -1;
			}
			return pos;
		}

		public int GetFunctionPos(Function f)
		{
			return 0;
		}

		public int numFunctions;
		public Function[] func;
	}

	internal class Function
	{
		public Function(string n)
		{
			this.nombre = n;
		}

		public Function()
		{
		}

		public string nombre;

		public int dataorg;

		public int datanumarg;

		public int datanumloc;

		public int idataorg;

		public int idatanumarg;

		public int idatanumloc;

		public int xdataorg;

		public int xdatanumarg;

		public int xdatanumloc;

		public int bitorg;

		public int bitnumarg;

		public int bitnumloc;

		public int codeorg;

		public int codesize;
	}

	/// <summary>
	/// Fixed table of 156 Jtype entries, each with key 0 and null arrays; numJtypes counts the
	/// entries in use.
	/// </summary>
	internal class JtypeBlock
	{
		public JtypeBlock()
		{
			this.numJtypes = 0;
			this.type = new Jtype[156];
			int pos = 0;
			do
			{
				this.type[pos] = new Jtype();
				pos++;
			}
			while (pos < 156);
			
		}

		/// <summary>
		/// Returns the first counted entry with this key, or -1; uncounted slots are never matched.
		/// </summary>
		public int GetJtypePos(int key)
		{
			int pos = 0;
			if (0 < this.numJtypes)
			{
				while (this.type[pos].key != key)
				{
					pos++;
					if (pos >= this.numJtypes)
					{
						break;
					}
				}
			}
			if (pos == this.numJtypes)
			{
				return -1;
			}
			return pos;
		}

		public int GetJtypePos(Jtype jt)
		{
			return 0;
		}

		public int numJtypes;

		public Jtype[] type;
	}

	/// <summary>
	/// Neither constructor allocates info, paramSegment or paramType, so they stay null until
	/// assigned.
	/// </summary>
	internal class Jtype
	{
		public Jtype(int k)
		{
			this.key = k;
		}

		public Jtype()
		{
		}

		public int key;

		public int[] info;

		public int maintype;

		public int segment;

		public int basictype;

		public int unknown;

		public int numpars;

		public int[] paramSegment;

		public int[] paramType;

		public int length;

		public int numElem;
	}
}
