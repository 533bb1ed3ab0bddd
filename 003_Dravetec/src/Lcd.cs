/*
 * Models a 32-cell text display fed through three signal nodes. Each Modif call samples the clock,
 * data and load nodes from the owning Form1's nodeStatus and acts only on falling edges. A falling
 * clock edge shifts one data bit into reg. A falling load edge decodes reg as a character write, a
 * cursor move or a command that changes texto, cursor, showcur or insertar. Clear must run on
 * allocated buffers before Modif, as the main constructor does.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dravetec
{
	public class Lcd
	{
		private Form1 system;
		public	int nc;

		public	int cursor, oldcursor;
		public	bool showcur, oldshowcur; 
		public	bool insertar;
		public	byte[] texto;
		public	byte[] oldtext;
		
		public	int reg;
		
		public	int nodclk, noddat, nodload;
		public	bool estclk, estdat, estload;
		public	bool oldclk, olddat, oldload;
		public	bool lastclk, lastdat, lastload;
		
		public	bool oldest;

		public	Label labNCLK, labNDAT, labNLOAD;

		public Lcd(Form1 sys, int nclk, int ndat, int nload, int pos)
		{
			this.system = sys;
			this.texto = new byte[32];
			this.oldtext = new byte[32];

			// Clear writes into texto and oldtext, so both arrays must be allocated before this
			// call.
			this.Clear();

			this.nodclk = nclk;
			this.noddat = ndat;
			this.nodload = nload;
			this.labNCLK = new Label();
			this.labNCLK.Text = this.system.GetNodeId(this.nodclk);
			this.labNCLK.Size = new Size(40, 17);
			this.labNCLK.Visible = true;
			this.labNCLK.ForeColor = System.Drawing.Color.Black;
			this.labNCLK.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labNDAT = new Label();
			this.labNDAT.Text = this.system.GetNodeId(this.noddat);
			this.labNDAT.Size = new Size(40, 17);
			this.labNDAT.Visible = true;
			this.labNDAT.ForeColor = System.Drawing.Color.Black;
			this.labNDAT.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labNLOAD = new Label();
			this.labNLOAD.Text = this.system.GetNodeId(this.nodload);
			this.labNLOAD.Size = new Size(40, 17);
			this.labNLOAD.Visible = true;
			this.labNLOAD.ForeColor = System.Drawing.Color.Black;
			this.labNLOAD.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.nc = pos;
		}

		public Lcd()
		{
		}
		
		// Inicializa la variable de estado del LCD
		public void Clear()
		{
			this.cursor = 0;
			this.oldclk = true;
			this.olddat = true;
			this.oldload = true;
			// The last* values start true, so a node that is already low on the first Modif call
			// counts as a falling edge.
			this.lastclk = true;
			this.lastdat = true;
			this.lastload = true;
			
			int i = 0;
			do
			{
				this.texto[i] = 32;
				this.oldtext[i] = 255;
				++i;
			}
			while(i < 32);
			
			this.insertar = false;
			this.showcur = true;
			this.oldshowcur = false;
			this.oldest = true;
		}
		
		// Procesa las señales de entrada del LCD
		public void Modif()
		{
			int	i, orden;
			
			this.estclk = this.system.nodeStatus[this.nodclk];
			this.estdat = this.system.nodeStatus[this.noddat];
			this.estload = this.system.nodeStatus[this.nodload];
			
			if(this.estload == false && this.lastload == true)
			{	// Flanco de bajada de LOAD: se procesa el registro recibido
				// Shifting right by 7 drops the first seven bits sent and keeps the last nine in
				// bits 0 to 8, with the last bit clocked in at bit 8. For example, a reg of 8320
				// becomes 65; bit 8 is clear, so character 65 is written at the cursor.
				this.reg >>= 7;
				if((this.reg & 256) == 0)
				{	// Escritura de un carácter
					// In insert mode cells from the cursor to 30 move up one place and the old
					// cell 31 is lost before the new byte is stored.
					if(this.insertar)
					{
						i = 31;
						while(i > this.cursor)
						{
							this.texto[i] = this.texto[i - 1];
							i--;
						}
					}
					this.texto[this.cursor] = (byte)this.reg;
					this.cursor = this.cursor + 1;
					// The cursor stops at 31, so further writes keep overwriting the last cell.
					if(this.cursor > 31)
					{
						this.cursor = 31;
					}
				}
				else if((this.reg & 192) == 0)
				{	// Posición del cursor
					// Bits 1 to 5 give the cursor cell 0 to 31; e.g. reg 262 (256 + 6) moves the
					// cursor to cell 3.
					this.cursor = (this.reg >> 1) & 31;
				}
				else
				{
					// This branch runs only when bit 6 or bit 7 is set, so orden is one of 64, 96,
					// 128, 160, 192 or 224, and each of those has a branch below.
					orden = this.reg & 224;
					if(orden == 64)
					{
						this.showcur = false;
					}
					else if(orden == 96)
					{
						this.showcur = true;
					}
					else if(orden == 128)
					{
						this.insertar = true;
					}
					else if(orden == 160)
					{
						this.insertar = false;
					}
					else if(orden == 192)
					{	// Borra el carácter del cursor
						i = this.cursor;
						while(i < 31)
						{
							this.texto[i] = this.texto[i + 1];
							i++;
						}
						this.texto[31] = 32;
					}
					else if(orden == 224)
					{	// Borra la pantalla
						i = 0;
						do
						{
							this.texto[i] = 32;
							i++;
						}
						while(i < 32);
						this.cursor = 0;
					}
				}
			}

			// Load is handled before clock, so when both fall in the same call the frame is
			// decoded before this bit enters. Each bit enters at bit 15 and moves down one place
			// per clock.
			if(this.estclk == false && this.lastclk == true)
			{
				this.reg >>= 1;
				if(this.estdat)
				{
					this.reg |= 32768;
				}
			}
			this.lastclk = this.estclk;
			this.lastdat = this.estdat;
			this.lastload = this.estload;
		}
	}
}
