using System.ComponentModel;
using System.Windows.Forms;

namespace Zennoren
{
	/// <summary>
	/// Bus pattern window: Form1 fills it with one three-state box per bus bit.
	/// </summary>
	public class FormAux : Form
	{
		public Form1 owner;

		public FormAux(Form1 f)
		{
			owner = f;
			Text = "Edit Bus";
		}

		/// <summary>
		/// Another bus may be edited once this window closes; the pattern column is redrawn.
		/// </summary>
		public void FormAux_Closing(object sender, CancelEventArgs e)
		{
			owner.busBeingEdited = -1;
			owner.DrawPattern();
		}
	}
}
