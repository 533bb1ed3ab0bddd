/*
 * Records a named element wired between an anode node and a cathode node, with a colour code and
 * an nc value. It builds three Labels: one showing the name and two showing the node identifiers
 * returned by the owning Form1's GetNodeId.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dravetec
{
	public class Led
	{
		public Form1 system;
		public int color;
		public int nAnode;
		public int nCathode;
		public string name;
		public Label labName;
		public Label labNAnode;
		public Label labNCathode;
		public int nc;
		
		/// <summary>
		/// syst must be non-null because both node labels read their text through it; the labels
		/// are sized and aligned but not placed.
		/// </summary>
		public Led(Form1 syst, string name, int nAnode, int nCathode, int color, int nc)
		{
			this.system = syst;
			this.name = name;
			this.nAnode = nAnode;
			this.nCathode = nCathode;
			this.color = color;
			this.nc = nc;

			this.labName = new Label();
			this.labName.Text = this.name;
			this.labName.Size = new Size(55, 16);
			this.labName.Visible = true;
			this.labName.ForeColor = System.Drawing.Color.Black;
			this.labName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;


			this.labNAnode = new Label();
			this.labNAnode.Text = this.system.GetNodeId(this.nAnode);
			this.labNAnode.Size = new Size(40, 15);
			this.labNAnode.Visible = true;
			this.labNAnode.ForeColor = System.Drawing.Color.Black;
			this.labNAnode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;


			this.labNCathode = new Label();
			this.labNCathode.Text = this.system.GetNodeId(this.nCathode);
			this.labNCathode.Size = new Size(40, 15);
			this.labNCathode.Visible = true;
			this.labNCathode.ForeColor = System.Drawing.Color.Black;
			this.labNCathode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

		}

		public Led()
		{
		}
	}
}
