/*
 * Models a two-line character display driven through RS, RW, E and eight data nodes read from the
 * owning Form1's nodeStatus. Modif is called repeatedly; it finds E edges by comparing against
 * laste and latches RS and RW on the first rising edge of a transfer. It counts edges in paso, so
 * a byte takes one E cycle in 8-bit mode (dl true) or two nibble cycles in 4-bit mode. A write
 * completes on a falling E edge, where the byte is stored in ddram or cgram or run as a command; a
 * read loads valdb on rising edges and drives it out through statedb. incAc and decAc keep the
 * address counter ac inside the valid range of whichever memory pac selects.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dravetec
{
	public class StdLcd
	{
		private Form1 system;
		
		public	bool		oldest;
		public	int			nc;
		
		/// <summary>
		/// Counts rising E edges in the current transfer and returns to 0 once a whole byte has
		/// been moved.
		/// </summary>
		public	int			paso;
		public	byte[]	olddb;
		public	byte		oldsio,		oldstb,		oldsck,		oldrs,		oldrw,		olde,		oldreset;
		public	double		tosc,		toper;
		public	bool		busy;
		public	byte[]	nodedb;
		public	byte		nodesio,	nodestb,	nodesck,	noders,		noderw,		nodee,		nodereset;
		/// <summary>
		/// Levels the display drives onto the data lines during a read; all true when the lines are
		/// released.
		/// </summary>
		public	bool[]	statedb;
		public	byte		statesio;
		public	byte		valdb;
		/// <summary>
		/// Data-line levels latched on falling E edges; in 4-bit mode indexes 4 to 7 hold the first
		/// nibble and 0 to 3 the second.
		/// </summary>
		public	bool[]	estdb;
		public	byte		estsio,		eststb,		estsck;
		public	bool		estrs,		estrw,		este,		estreset;	// Variables para guardar el estado actual

		public	byte[]	oldtext;
		
		public	byte[]	cgram; // : parte que contiene los patrones de caracteres
		public	byte[]	ddram; // : parte que contiene los códigos de caracteres
		/// <summary>
		/// Address counter into ddram when pac is false (0 to 39 and 64 to 103) or into cgram when
		/// pac is true (0 to 63).
		/// </summary>
		public	byte	ac;
		public	bool	pac;
		/// <summary>
		/// Display shift, kept in 0 to 39 by wrapping at both ends.
		/// </summary>
		public	sbyte	desp;
		public	byte	s;
		/// <summary>
		/// Entry direction: 0 makes each data access step ac down and any other value steps it up;
		/// a nonzero s also moves desp on each ddram write.
		/// </summary>
		public	byte	id;
		public	byte	d;
		public	byte	c;
		public	byte	b;
		public	bool	dl;
		public	bool	n;
		public	bool	f;
		public	byte	oldd;
		public	byte	oldc;
		public	byte	oldb;
		public	byte	cursor;
		public	byte	oldcur;
		public	byte[]	lastdb;
		public	bool	lastsck;
		public	bool	lastsio;
		public	bool	laststb;
		public	bool	lastrs;
		public	bool	lastrw;
		public	bool	laste;
		
		public	Label		labNRS,			labNRW,			labNE,			labMode;
		
		public	Label[]		labND;
				

		// Init cgram to all 0s
		private void InitCgram()
		{
			// cgram must already be allocated with at least 64 bytes, or this loop throws.
			int i = 0;
			do
			{
				this.cgram[i] = 0;
				i++;
			}
			while(i < 64);
		}

		public StdLcd(	Form1 sys, int nrs, int nrw, int ne, int db0, int db1, int db2,
		int db3, int db4, int db5, int db6, int db7, int nstb, int nsck, int nsio,
		int nreset, int pos)
		{
			this.system = sys;

			this.olddb = new byte[8];
			this.nodedb = new byte[8];
			this.statedb = new bool[8];
			this.estdb = new bool[8];
			this.lastdb = new byte[8];
			this.oldtext = new byte[32];
			this.cgram = new byte[64];
			this.ddram = new byte[128];
			
			// Clear fills these arrays, so they must exist before the call; the node numbers
			// assigned afterwards are not touched by Clear.
			this.Clear();
			
			// Node numbers are stored as bytes, so only nodes 0 to 255 can be addressed; each cast
			// keeps the low 8 bits.
			this.noders = (byte)nrs;
			this.noderw = (byte)nrw;
			this.nodee = (byte)ne;
			this.nodedb[0] = (byte)db0;
			this.nodedb[1] = (byte)db1;
			this.nodedb[2] = (byte)db2;
			this.nodedb[3] = (byte)db3;
			this.nodedb[4] = (byte)db4;
			this.nodedb[5] = (byte)db5;
			this.nodedb[6] = (byte)db6;
			this.nodedb[7] = (byte)db7;
			this.labNRS = new Label();
			this.labNRS.Text = this.system.GetNodeId(this.noders);
			this.labNRS.Size = new Size(40, 17);
			this.labNRS.Visible = true;
			this.labNRS.ForeColor = System.Drawing.Color.Black;
			this.labNRS.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labNRW = new Label();
			this.labNRW.Text = this.system.GetNodeId(this.noderw);
			this.labNRW.Size = new Size(40, 17);
			this.labNRW.Visible = true;
			this.labNRW.ForeColor = System.Drawing.Color.Black;
			this.labNRW.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labNE = new Label();
			this.labNE.Text = this.system.GetNodeId(this.nodee);
			this.labNE.Size = new Size(40, 17);
			this.labNE.Visible = true;
			this.labNE.ForeColor = System.Drawing.Color.Black;
			this.labNE.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labND = new Label[8];
			int i = 0;
			do
			{
				this.labND[i] = new Label();
				this.labND[i].Text = this.system.GetNodeId(this.nodedb[i]);
				this.labND[i].Size = new Size(33, 17);
				this.labND[i].Visible = true;
				this.labND[i].ForeColor = System.Drawing.Color.Black;
				this.labND[i].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				i++;
			}
			while(i < 8);
			this.labMode = new Label();
			this.labMode.Size = new Size(50, 15);
			this.labMode.Visible = true;
			this.labMode.ForeColor = System.Drawing.Color.Black;
			this.labMode.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.nodestb = (byte)nstb;
			this.nodesck = (byte)nsck;
			this.nodesio = (byte)nsio;
			this.nodereset = (byte)nreset;
			this.nc = pos;
		}
		
		public StdLcd()
		{
		}

		// Procesa las señales de entrada de un LCD de 2x16
		public void Modif()
		{
			bool procE = false;
			bool procEInv = false;

			this.este 	= this.system.nodeStatus[this.nodee];	// Habilitación de las señales de entrada.
			bool rs 	= this.system.nodeStatus[this.noders];
			bool rw 	= this.system.nodeStatus[this.noderw];

			// After Clear laste is true, so a low E on the first call reads as a falling edge;
			// paso is 0 then, so nothing happens.
			if(this.este)		// Ha llegado un flanco de E?
			{
				if(this.laste == false)
					procE = true;
			} else
			{
				if(this.laste == true)
					procEInv = true;
			}
			
			this.laste = this.este;

			if(procE)	// Ocurrió un flanco de E ascendente
			{
				this.paso++;
				if(this.paso == 1)
				{	// El primer paso en la E ascendente captura las señales de control
					// RS and RW come from the previous call's samples, the levels present just
					// before E rose, and stay fixed for both nibbles of a 4-bit transfer.
					this.estrs = this.lastrs;
					this.estrw = this.lastrw;
				}
				
				if(this.estrw)	// Modo de lectura del LCD
				{
					if(this.paso == 1)	// Primer paso?
					{
						if(!this.estrs) // El pin de RS indica acceso a los datos?
						{	// Lectura del contador de direcciones
							// With RS low a read returns the address counter itself; otherwise the
							// byte at ac is read from the memory pac selects and ac then steps in
							// the id direction.
							this.valdb = this.ac;
						} else if(!this.pac)	// La dirección a la que apunta el contador apunta a la DDRAM o a la CGRAM ?
						{	// Lectura del dato al que apunta el contador de direccciones
							this.valdb = this.ddram[this.ac];
							if(this.id == 0)
							{
								this.decAc();
							} else
							{
								this.incAc();
							}
						} else
						{
							this.valdb = this.cgram[this.ac];
							if(this.id == 0)
							{
								this.decAc();
							} else
							{
								this.incAc();
							}
						}
						if(this.dl)
						{	// Activa el modo de 8 bits ?
							byte vdb = this.valdb;
							int j = 0;
							do
							{
								this.statedb[j] = (vdb & 1) != 0;
								vdb = (byte)(vdb >> 1);
								j++;
							}
							while(j < 8);
						}
						else
						{
							byte vdb = (byte)(this.valdb >> 4);
							int i = 4;
							do
							{
								this.statedb[i] = (vdb & 1) != 0;
								vdb = (byte)(vdb >> 1);
								i++;
							}
							while(i < 8);
						}
					} else	// Segundo paso
					{
						byte vdb = this.valdb;
						int i = 4;
						do
						{
							this.statedb[i] = (vdb & 1) != 0;
							vdb = (byte)(vdb >> 1);
							i++;
						}
						while(i < 8);
					}
				}
			}
			else if(procEInv)	// Ocurrió un flanco de E descendente
			{
				if(this.paso != 0)
				{
					if(this.estrw)
					{
						// When E falls after a read, every data line is released to true.
						int i = 0;
						do
						{
							this.statedb[i] = true;
							i++;
						}
						while(i < 8);
					}
					else
					{
						if(this.dl)
						{
							this.valdb = 0;
							byte vi = 0;
							while(vi < 8)
							{
								this.estdb[vi] = this.system.nodeStatus[this.nodedb[vi]];
								this.valdb = (byte)(this.valdb >> 1);
								if(this.estdb[vi])
									this.valdb |= 128;
								vi = (byte)(vi + 1);
							}
						} else if(this.paso == 1)	// Primer paso ?
						{
							byte vb = 4;
							while(vb < 8)
							{
								this.estdb[vb] = this.system.nodeStatus[this.nodedb[vb]];
								vb = (byte)(vb + 1);
							}
						} else
						{
							byte vb = 4;
							while(vb < 8)
							{
								this.estdb[vb-4] = this.system.nodeStatus[this.nodedb[vb]];
								vb = (byte)(vb + 1);
							}
							this.valdb = 0;
							byte vi = 0;
							while(vi < 8)
							{
								this.valdb = (byte)(this.valdb >> 1);
								if(this.estdb[vi])
									this.valdb |= 128;
								vi = (byte)(vi + 1);
							}
						}
						
						// dl counts as 1, so a byte completes after one E cycle in 8-bit mode and
						// after two in 4-bit mode.
						if(((this.dl ? 1 : 0) + this.paso) == 2)
						{
							this.paso = 0;	// Acción sólo después de 2 pasos de E
							
							if(this.estrs == false) // Ejecución de órdenes
							{
								// Commands are decoded by their highest set bit, so only one
								// branch runs. For example, 192 sets ac to 64 in ddram, the start
								// of the second address range.
								if(this.estdb[7])
								{
									this.ac = (byte)(this.valdb & 127);
									this.pac = false;
									this.cursor = this.ac;
								}
								else if(this.estdb[6])
								{
									this.ac = (byte)(this.valdb & 63);
									this.pac = true;
								}
								else if(this.estdb[5])
								{
									// Setting dl here changes how the next transfer is taken, one
									// cycle or two nibbles.
									this.dl = this.estdb[4];
									this.n = this.estdb[3];
									this.f = this.estdb[2];
								}
								else if(this.estdb[4])
								{
									if(this.estdb[3] == false)
									{
										if(this.estdb[2] == false)
										{
											this.decAc();
										} else
										{
											this.incAc();
										}
									} else if(this.estdb[2] == false)
									{
										this.desp++;
										if(this.desp > 39)
										{
											this.desp = 0;
										}
									} else
									{
										this.desp--;
										if(this.desp < 0)
										{
											this.desp = 39;
										}
									}
									this.pac = false;
									this.cursor = this.ac;
								}
								else if(this.estdb[3])
								{
									this.d = (byte)(this.estdb[2] ? 1 : 0);
									this.c = (byte)(this.estdb[1] ? 1 : 0);
									this.b = (byte)(this.estdb[0] ? 1 : 0);
								}
								else if(this.estdb[2])
								{
									this.id = (byte)(this.estdb[1] ? 1 : 0);
									this.s = (byte)(this.estdb[0] ? 1 : 0);
								}
								else if(this.estdb[1])
								{
									// Home keeps the DDRAM contents and the entry mode but resets
									// the address and the display shift.
									this.ac = 0;
									this.pac = false;
									this.desp = 0;
									this.cursor = 0;
								}
								else if(this.estdb[0])
								{
									// Blanks all 128 ddram bytes with spaces and resets the
									// address, the shift and the entry direction to increment; s,
									// d, c and b keep their values.
									int i = 0;
									do
									{
										this.ddram[i] = 32;
										i++;
									}
									while(i < 128);
									this.ac = 0;
									this.pac = false;
									this.desp = 0;
									this.id = 1;
									this.cursor = 0;
								}
							} else if(!this.pac)
							{
								// With RS high the byte is stored at ac. In ddram, when s is set,
								// desp also moves one step in the same direction as ac on each
								// write.
								this.ddram[this.ac] = this.valdb;
								if(this.id == 0)
								{
									this.decAc();
									if(this.s != 0)
									{
										this.desp--;
										if(this.desp < 0)
										{
											this.desp = 39;
										}
									}
								} else
								{
									this.incAc();
									if(this.s != 0)
									{
										this.desp++;
										if(this.desp > 39)
										{
											this.desp = 0;
										}
									}
								}
								this.cursor = this.ac;
							} else
							{
								this.cgram[this.ac] = this.valdb;
								if(this.id == 0)
								{
									this.decAc();
								} else
								{
									this.incAc();
								}
							}
						}
					}

					// Ends a read transfer the same way; after a completed write paso is already
					// 0, so this test fails.
					if(((this.dl ? 1 : 0) + this.paso) == 2)
						this.paso = 0;
				}
			}

			// RS and RW are saved for the next call, where a rising E edge latches them.
			this.lastrs = rs;
			this.lastrw = rw;
		}
		
		// Reinicia el LCD
		public void Clear()
		{
			// Resets to a start state: 8-bit mode with n true, increment entry, all data lines
			// released to true and paso 0, so the next rising E edge starts a fresh transfer.
			int i = 0;
			do
			{
				this.estdb[i] = true;
				this.olddb[i] = 255;
				this.statedb[i] = true;
				i++;
			}
			while(i < 8);
			
			this.estreset = true;
			this.este = true;
			this.estrw = true;
			this.estrs = true;
			this.oldreset = 255;
			this.olde = 255;
			this.oldrw = 255;
			this.oldrs = 255;
			this.oldsio = 1;
			this.oldsck = 1;
			this.oldstb = 1;
			this.estsio = 1;
			this.estsck = 1;
			this.eststb = 1;
			this.tosc = 1d;
			this.toper = 0d;
			this.busy = false;
			this.statesio = 1;
			
			
			i = 0;
			do
			{
				this.oldtext[i] = 32;
				i++;
			}
			while(i < 32);
			
			i = 0;
			do
			{
				this.ddram[i] = 32;
				i++;
			}
			while(i < 128);
			
			i = 0;
			do
			{
				this.cgram[i] = 0;
				i++;
			}
			while(i < 64);
			this.ac = 0;
			this.pac = false;
			this.desp = 0;
			this.s = 0;
			this.id = 1;
			this.d = 0;
			this.c = 0;
			this.b = 0;
			this.oldd = 1;
			this.oldc = 0;
			this.oldb = 0;
			this.paso = 0;
			this.dl = true;
			this.n = true;
			this.cursor = 0;
			this.oldcur = 0;
			this.laststb = true;
			this.lastsio = true;
			this.lastsck = true;
			this.laste = true;
			this.lastrw = true;
			this.lastrs = true;
			this.valdb = 0;
			this.oldest = true;
		}
		
		/// <summary>
		/// ddram addresses run 0 to 39 and then 64 to 103, so stepping past 39 jumps to 64 and
		/// stepping past 103 wraps to 0; cgram runs 0 to 63 and wraps to 0.
		/// </summary>
		public void incAc()
		{
			this.ac++;
			
			if(!this.pac)
            {
                if(this.ac == 40)
                {
                    this.ac = 64;
                } else if(this.ac == 104)
                {
                    this.ac = 0;
                }
            }
            else if(this.ac == 64)
            {
                this.ac = 0;
            }
		}

		public void decAc()
		{
			// ac is a byte, so 0 minus 1 wraps to 255 in the default unchecked context. That value
			// maps to 103 for ddram or 63 for cgram, and in ddram 64 minus 1 jumps back to 39.
			this.ac--;
			
			if(!this.pac)
            {
                if(this.ac == 63)
                {
                    this.ac = 39;
                } else if(this.ac == 255)
                {
                    this.ac = 103;
                }
            }
            else if(this.ac == 255)
            {
                this.ac = 63;
            }
		}
	}
}
