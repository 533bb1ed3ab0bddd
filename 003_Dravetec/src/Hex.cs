/*
 * Stores five circuit node numbers: four numbered ones (nd0 to nd3) and a common one (ncomun). It
 * also keeps an on/off flag for each node and an integer val. For each node it builds a Label
 * whose text is that node's identifier from the owning Form1's GetNodeId. The labels are created
 * and sized here but not positioned or added to any form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dravetec
{
	public class Hex
	{
		public	Form1 system;
		public	int nc;
		public	int nd0, nd1, nd2, nd3, ncomun;
		public	int val;
		public	bool est0, est1, est2, est3, estcomun;
		public	Label labND0, labND1, labND2, labND3, labNcomun;
		
		public void Update()
        {
		}

		
		/// <summary>
		/// system is assigned before any label is built because every label text is looked up
		/// through it, so a null syst throws at the first GetNodeId call.
		/// </summary>
		public Hex (Form1 syst, int n0, int n1, int n2, int n3, int ncom, int nc)
		{
			this.nc				= nc;
			this.nd0			= n0;
			this.nd1			= n1;
			this.nd2			= n2;
			this.nd3			= n3;
			this.ncomun			= ncom;
			this.estcomun		= true;
			this.est3			= true;
			this.est2			= true;
			this.est1			= true;
			this.est0			= true;
			this.val			= 0;
			this.system			= syst;
			this.labND0			= new Label();
			this.labND0.Text	= this.system.GetNodeId(this.nd0);
			this.labND0.Size	= new Size(40, 15);
			this.labND0.Visible	= true;
			this.labND0.ForeColor = System.Drawing.Color.Black;
			this.labND0.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.labND1			= new Label();
			this.labND1.Text	= this.system.GetNodeId(this.nd1);
			this.labND1.Size	= new Size(40, 15);
			this.labND1.Visible	= true;
			this.labND1.ForeColor =  System.Drawing.Color.Black;
			this.labND1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.labND2			= new Label();
			this.labND2.Text	= this.system.GetNodeId(this.nd2);
			this.labND2.Size	= new Size(40, 15);
			this.labND2.Visible	= true;
			this.labND2.ForeColor =  System.Drawing.Color.Black;
			// The first two node labels align right and the last two align left, with the common
			// node centred; all are 40 by 15 pixels.
			this.labND2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labND3			= new Label();			
			this.labND3.Text	= this.system.GetNodeId(this.nd3);
			this.labND3.Size	= new Size(40, 15);
			this.labND3.Visible	= true;
			this.labND3.ForeColor =  System.Drawing.Color.Black;
			this.labND3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labNcomun			= new Label();
			this.labNcomun.Text		= this.system.GetNodeId(this.ncomun);
			this.labNcomun.Size	= new Size(40, 15);
			this.labNcomun.Visible	= true;
			this.labNcomun.ForeColor =  System.Drawing.Color.Black;
			this.labNcomun.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		}

		/// <summary>
		/// Leaves every field at its default: the labels and system are null, every flag is false
		/// and val is 0.
		/// </summary>
		public Hex()
		{
		}
	}
}
