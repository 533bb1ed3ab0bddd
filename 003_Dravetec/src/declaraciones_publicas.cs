/*
 * Holds plain data records and a symbol table whose entries show values read from a Micro's
 * memory. SymbolBlock creates 400 empty Symbols, and UpdateAllSymbolValues refreshes the first
 * numSymbols of them in order. Symbol.UpdateValue picks a memory area by tipo, then stores both
 * the number and a padded hex string for display.
 */
using System;
using System.Windows.Forms;

namespace Dravetec
{
	public class Programa
	{
		public byte rom;
		public byte nb;
		public byte brk;
		public int nle;
		public int nlc;
		public int nld;
		public Programa()
		{
		}
	}



	public class CodeInfo
	{
		public byte nb;
		public int nl;
		public byte rom;
		public CodeInfo(byte vnb, int vnl, byte vrom)
		{
			nb = vnb;
			nl = vnl;
			rom = vrom;
		}
		public CodeInfo()
		{
			nb = 0;
			nl = 0;
			rom = 0;
		}
	}


	public class Iset
	{
		public int ncr;
		public int escdir;
		public Iset()
		{
		}
	}


	public class SymbolBlock
	{
		public int numSymbols;
		public Symbol[] symb;
		public bool Is1;
		public SymbolBlock(bool IsThesymbolBlock1)
		{
			Is1 = IsThesymbolBlock1;
			// All 400 slots are filled so entries can be used without null checks; numSymbols
			// starts at 0, and it must stay at or below 400.
			symb = new Symbol[400];
			int i = 0;
			do
			{
				symb[i] = new Symbol("", 0, 0, 0);
				i = i + 1;
			} while (i < 400);
		}
		/// <summary>
		/// This constructor leaves symb null, so UpdateAllSymbolValues works here only while
		/// numSymbols is 0.
		/// </summary>
		public SymbolBlock()
		{
		}
		public void UpdateAllSymbolValues(Micro mic)
		{
			int i = 0;
			// The guard is needed because the do-while body would otherwise run once even with no
			// symbols.
			if (0 < numSymbols)
			{
				do
				{
					symb[i].UpdateValue(mic);
					i = i + 1;
				} while (i < numSymbols);
			}
		}
		public int GetSymbolPos(Symbol s)
		{
			return 0;
		}
		public void MoveSymbol(Symbol s, int posic)
		{
		}
	}



	public class Symbol
	{
		public String nombre;
		public String strtipo;
		public String strdirecc;
		public String strvalor;
		public int tipo;
		public int direcc;
		public int valor;
		public int isSelected;
		public string cadena;
		public Symbol(String n, int t, int d, int v)
		{
			nombre = n;
			tipo = t;
			direcc = d;
			valor = v;
			cadena = "";
		}
		public Symbol()
		{
			nombre = "";
			tipo = 1;
			direcc = 0;
			valor = 0;
			cadena = "";
		}
		public int UpdateValue(Micro mic)
		{
			int value = 0;
			if (tipo == 1)
			{
				value = mic.ram[direcc];
				strvalor = "  " + String.Format("{0:X2}", value);
			}
			else if (tipo == 2)
			{
				if (direcc < 128)
				{
					// Bit addresses below 128 map to byte 32 + direcc/8, bit direcc&7; for
					// example, 10 reads ram[33] bit 2.
					value = ((mic.ram[direcc / 8 + 32] & (1 << (direcc & 0x7))) == 0 ? 0 : 1);
				}
				else
				{
					// Higher bit addresses use the byte at direcc&0xF8; for example, 0x8B reads
					// ram[0x88] bit 3.
					value = ((mic.ram[direcc & 0xF8] & (1 << (direcc & 0x7))) == 0 ? 0 : 1);
				}
				strvalor = "   " + String.Format("{0:X1}", value);
			}
			else if (tipo == 3)
			{
				value = 0;
				strvalor = "  --";
			}
			else if (tipo == 4)
			{
				// The modulo wraps the address into the xram size.
				value = mic.xram[direcc % mic.xramSize];
				strvalor = "  " + String.Format("{0:X2}", value);
			}
			else if (tipo == 5)
			{
				value = mic.ram[mic.Gram(direcc)];
				strvalor = "  " + String.Format("{0:X2}", value);
			}
			else
			{
				// Any other tipo shows 00 and sets valor to 0.
				strvalor = "  " + String.Format("{0:X2}", value);
			}
			valor = value;
			return value;
		}
		public void Clear()
		{
			// tipo, direcc and valor keep their old values.
			nombre = "";
			strtipo = "";
			strdirecc = "";
		}
	}
}
