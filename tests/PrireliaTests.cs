/*
 * Tests the Prirelia Micro memory model and its lookup tables on a bare Micro whose ram, xram and
 * codeInfo arrays are filled directly. Guardar and GuardarCe write by memory type and width, and
 * Symbol.UpdateValue and UpdateValueCe read the same places back. For type 5, an address of 128 or
 * more lands 128 higher in ram, as Gram shows. The block classes search only the first numSymbols,
 * numFunctions or numJtypes entries, so the tests set those counts by hand. The last test runs the
 * example program and checks its printed output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Prirelia;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The debugger's memory and symbol model.
	/// </summary>
	public class PrireliaTests
	{
		/// <summary>
		/// A throwaway Symbol reads one value of the given type and address.
		/// </summary>
		static int Read(Micro m, int type, int addr)
		{
			return new Symbol("s", type, addr, 0).UpdateValue(m);
		}

		[Fact]
		public void GuardarStoresByTypeAndUpdateValueReadsBack()
		{
			var m = new Micro();
			m.Guardar(1, 0x30, 0x5A);
			// A bit address below 80h maps to byte 20h + addr/8 and bit addr%8, so 0Dh is bit 5 of
			// 21h (20h); 0E3h is bit 3 of SFR E0h (08h).
			m.Guardar(2, 0x0D, 1);
			m.Guardar(2, 0xE3, 1);
			// Type 5 at 90h is stored at 110h, 80h higher.
			m.Guardar(5, 0x90, 0x77);
			Assert.Equal(0x5A, Read(m, 1, 0x30));
			Assert.Equal(0x20, m.ram[0x21]);
			Assert.Equal(1, Read(m, 2, 0x0D));
			Assert.Equal(0x08, m.ram[0xE0]);
			Assert.Equal(1, Read(m, 2, 0xE3));
			Assert.Equal(0x77, m.ram[0x110]);
			Assert.Equal(0x77, Read(m, 5, 0x90));
			m.Guardar(2, 0x0D, 0);
			m.Guardar(2, 0xE3, 0);
			Assert.Equal(0, m.ram[0x21] | m.ram[0xE0]);
			// Type 3 reads as 0 and shows as dashes.
			var dashes = new Symbol("t", 3, 0, 0);
			Assert.Equal(0, dashes.UpdateValue(m));
			Assert.Equal("  --", dashes.strvalor);
		}

		[Fact]
		public void XramWritesLandOnlyInTheWindowAtPuntxram()
		{
			var m = new Micro();
			// On a new Micro, writes of type 4 land only in the eight bytes A000h-A007h; A008h and
			// 9FFFh are left at 0.
			m.Guardar(4, 0xA000, 1);
			m.Guardar(4, 0xA007, 2);
			m.Guardar(4, 0xA008, 3);
			m.Guardar(4, 0x9FFF, 4);
			Assert.Equal(new byte[] { 1, 2, 0, 0 }, new[] { m.xram[0xA000], m.xram[0xA007], m.xram[0xA008], m.xram[0x9FFF] });
			m.puntxram = 0xE000;
			m.Guardar(4, 0xE000, 9);
			Assert.Equal(0, m.xram[0xE000]);
			Assert.Equal(2, Read(m, 4, 0xA007));
		}

		[Fact]
		public void GuardarCeStoresWidthsHighByteFirst()
		{
			var m = new Micro();
			// tipoCe sets the width: 1 keeps the low byte (1ABh gives ABh), 5 and 6 take two
			// bytes, 7 takes four, high byte first, and 3 stores nothing.
			m.GuardarCe(1, 1, 0x30, 0x1AB);
			m.GuardarCe(1, 5, 0x40, 0x1234);
			m.GuardarCe(1, 7, 0x50, 0x12345678);
			m.GuardarCe(1, 3, 0x60, 0x55);
			m.GuardarCe(4, 6, 0xA002, 0xBEEF);
			m.GuardarCe(5, 5, 0x90, 0xCAFE);
			m.GuardarCe(5, 7, 0x20, 0x01020304);
			// Bit address 81h is bit 1 of SFR 80h, hence 02h there.
			m.GuardarCe(2, 0, 0x81, 1);
			Assert.Equal(0xAB, m.ram[0x30]);
			Assert.Equal(new byte[] { 0x12, 0x34 }, new[] { m.ram[0x40], m.ram[0x41] });
			Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, new[] { m.ram[0x50], m.ram[0x51], m.ram[0x52], m.ram[0x53] });
			Assert.Equal(0, m.ram[0x60]);
			Assert.Equal(new byte[] { 0xBE, 0xEF }, new[] { m.xram[0xA002], m.xram[0xA003] });
			Assert.Equal(new byte[] { 0xCA, 0xFE }, new[] { m.ram[0x110], m.ram[0x111] });
			Assert.Equal(0x02, m.ram[0x80]);

			var s = new Symbol("w", 1, 0x50, 0) { tipoCe = 7 };
			// A four-byte value shows as 8 hex digits; a bit shows right-aligned in four
			// characters.
			Assert.Equal(0x12345678, s.UpdateValueCe(m));
			Assert.Equal("12345678", s.strvalor);
			s = new Symbol("e", 5, 0x90, 0) { tipoCe = 6 };
			Assert.Equal(0xCAFE, s.UpdateValueCe(m));
			s = new Symbol("x", 4, 0xA002, 0) { tipoCe = 5 };
			Assert.Equal(0xBEEF, s.UpdateValueCe(m));
			s = new Symbol("b", 2, 0x81, 0) { tipoCe = 0 };
			Assert.Equal(1, s.UpdateValueCe(m));
			Assert.Equal("   1", s.strvalor);
			s = new Symbol("n", 1, 0x50, 0) { tipoCe = 3 };
			Assert.Equal(0, s.UpdateValueCe(m));
		}

		[Fact]
		public void EramWideValueStartingAt127ReadsItsNextByteFrom256()
		{
			var m = new Micro();
			m.ram[127] = 0x11;
			m.ram[256] = 0x22;
			m.ram[128] = 0x99;
			var s = new Symbol("e", 5, 127, 0) { tipoCe = 5 };
			// Type 5 splits at 128: the byte at 127 is the high byte and the next comes from 256,
			// so 99h at 128 is never read.
			Assert.Equal(0x1122, s.UpdateValueCe(m));
			// GuardarCe stores such a value where UpdateValueCe reads it, up to the last address
			m.GuardarCe(5, 7, 126, 0x0A0B0C0D);
			Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }, new[] { m.ram[126], m.ram[127], m.ram[256], m.ram[257] });
			m.GuardarCe(5, 1, 255, 0x33);
			s = new Symbol("f", 5, 255, 0) { tipoCe = 1 };
			Assert.Equal(0x33, s.UpdateValueCe(m));
		}

		[Fact]
		public void BlocksFindByNameFunctionAndKey()
		{
			var sb = new SymbolBlock(true);
			// An empty block returns -1.
			Assert.Equal(-1, sb.GetSymbolPos("a"));
			sb.symb[0] = new Symbol("a", 1, 0x30, 0) { funcion = "main" };
			sb.symb[1] = new Symbol("a", 1, 0x31, 0) { funcion = "isr" };
			sb.numSymbols = 2;
			// Both entries are named a; the search returns the first, index 0.
			Assert.Equal(0, sb.GetSymbolPos("a"));
			Assert.Equal(-1, sb.GetSymbolPos("zz"));
			Assert.Equal(1, sb.GetSymbolPosWithFunc("isr"));
			Assert.Equal(1, sb.GetSymbolPosWithFuncAndName("isr", "a"));
			Assert.Equal(-1, sb.GetSymbolPosWithFuncAndName("isr", "b"));
			var m = new Micro();
			m.ram[0x31] = 7;
			// UpdateAllSymbolValues reads each symbol's address, so the isr's a at 31h gets 7.
			sb.UpdateAllSymbolValues(m);
			Assert.Equal(7, sb.symb[1].valor);

			var fb = new FunctionBlock();
			fb.func[0] = new Function("main");
			fb.func[1] = new Function("isr");
			fb.numFunctions = 2;
			Assert.Equal(1, fb.GetFunctionPos("isr"));
			Assert.Equal(-1, fb.GetFunctionPos("none"));

			var jb = new JtypeBlock();
			jb.type[0] = new Jtype(40);
			jb.type[1] = new Jtype(41);
			jb.numJtypes = 2;
			Assert.Equal(1, jb.GetJtypePos(41));
			Assert.Equal(-1, jb.GetJtypePos(42));
		}

		[Fact]
		public void BuscarPCFindsTheFirstAddressOfALineOrALaterOne()
		{
			var m = new Micro();
			m.linSrc = 20;
			m.codeInfo[0x10].SourceLine = 5;
			m.codeInfo[0x12].SourceLine = 5;
			m.codeInfo[0x20].SourceLine = 8;
			Assert.Equal(0x10, m.BuscarPC(5));
			Assert.Equal(0x20, m.BuscarPC(6));
			Assert.Equal(0, m.BuscarPC(9));
			Assert.Equal(0, m.BuscarPC(25));
			// Gram maps 80h to 100h and leaves 7Fh as it is.
			Assert.Equal(0x80, m.Gram(0x80) - 128);
			Assert.Equal(0x7F, m.Gram(0x7F));
		}

		[Fact]
		public void ExamplePrintsTheValuesItStored()
		{
			string exe = Path.Combine(Path.GetDirectoryName(typeof(Micro).Assembly.Location), "PrireliaExample.exe");
			var psi = new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				// Output is read to the end before WaitForExit, so a full pipe cannot stall the
				// child process.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Contains("= A5", output);
				Assert.Contains("= 1234", output);
			}
		}
	}
}
