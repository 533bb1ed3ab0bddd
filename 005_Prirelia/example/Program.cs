using System;
using Prirelia;

namespace PrireliaExample
{
	/// <summary>
	/// Stores a byte and a 16-bit C value into a Micro with Guardar / GuardarCe and reads them back
	/// through Symbol.UpdateValue / UpdateValueCe.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			Micro mic = new Micro();
			mic.Guardar(1, 0x30, 0xA5);
			Symbol counter = new Symbol("counter", 1, 0x30, 0);
			Console.WriteLine("counter (RAM 30h, byte) = {0:X2}", counter.UpdateValue(mic));

			mic.GuardarCe(1, 5, 0x40, 0x1234);
			Symbol total = new Symbol("total", 1, 0x40, 0);
			total.tipoCe = 5;
			Console.WriteLine("total (RAM 40h, int) = {0:X4}", total.UpdateValueCe(mic));
		}
	}
}
