/*
 * Describes a switch or push key tied to node nx and to two other nodes, n0 and n1, with a
 * position that starts false. Only when nc is negative does the constructor build a Button and
 * four Labels, showing the name and the node identifiers from the owning Form1's GetNodeId. With
 * any other nc these controls stay null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dravetec
{
	public class Switch
	{

		public  Form1 system;
		public	int n0, n1, nc, nx;
		public  int wx;
		public	bool isKey;

		public	string name;
		public 	Button but;
		public	Label labName, labN0, labN1, labNx;
		public	bool position;

		public Switch(Form1 syst,	string name, int nx, int n0, int n1, int nc,
		bool isKey)
		{
		this.name	= name;
		this.system	= syst;
		this.n0	= n0;
		this.n1	= n1;
		this.nc	= nc;
		this.nx	= nx;
		this.isKey	= isKey;
		
		position	= false;
        wx = n0;
		if(nc < 0)
        {
			but = new Button();

			labName = new Label();
			labName.Text = name;
			labName.Size = new Size(55, 16);
			labName.Visible = false;
			labName.BackColor = System.Drawing.Color.White;
			labName.ForeColor = System.Drawing.Color.Blue;
			labName.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			
			labNx = new Label();
			labNx.Text = system.GetNodeId(nx);
			labNx.Size = new Size(40, 15);
			labNx.Visible = true;
			labNx.ForeColor = System.Drawing.Color.Black;
			// A key gets a right-aligned nx label and a 50 by 25 red button carrying its name. A
			// plain switch gets a left-aligned nx label, a visible name label and a blank 16 by 16
			// button.
			if(isKey)
            {
				labNx.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			}
			else
            {
				labNx.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			}
			
			labN0 = new Label();
			labN0.Text = system.GetNodeId(n0);
			labN0.Size = new Size(40, 15);
			labN0.Visible = true;
			labN0.ForeColor = System.Drawing.Color.Black;
			labN0.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			
			labN1 = new Label();
			labN1.Text = system.GetNodeId(n1);
			labN1.Size = new Size(40, 15);
			labN1.Visible = true;
			labN1.ForeColor = System.Drawing.Color.Black;
			labN1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			
			if(isKey)
            {
				but.Text = name;
				but.Size = new Size(50, 25);
				but.Visible = true;
				but.BackColor = System.Drawing.Color.Red;
				but.ForeColor = System.Drawing.Color.White;
			}
			else
            {
				labName.Visible = true;
				but.Text = "";
				but.Size = new Size(16, 16);
				but.Visible = true;
				but.BackColor = System.Drawing.Color.Red;
				but.ForeColor = System.Drawing.Color.White;
			}
			
			// Show sets Visible to true, so the name label ends up visible for keys as well.
			labName.Show();
			labNx.Show();
			labN0.Show();
			labN1.Show();
			but.Show();
		}

	}

		/// <summary>
		/// Builds an unwired key: every node number is 0, the name is empty, no controls are
		/// created and system stays null.
		/// </summary>
		public Switch()
		{
			this.name = "";
			this.n0 = 0;
			this.n1 = 0;
			this.nc = 0;
			this.nx = 0;
			this.isKey = true;
		}
	}
}
