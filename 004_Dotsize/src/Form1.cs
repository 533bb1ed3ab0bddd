/*
 * Shows two digit rows, one monospaced and one bold proportional, and on load reports the form's
 * horizontal and vertical drawing resolution in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Dotsize
{
	public class Form1 : Form
	{
		Label label1;
		Label label2;
		Container components;

		void DisposeComponents()
		{
			if (components != null)
				components.Dispose();
		}

		// Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				try {
					DisposeComponents();
				}
				finally {
					base.Dispose(true);
				}
			} else
				base.Dispose(false);
		}


		void InitializeComponent()
		{
			this.label1 = new Label();
			this.label2 = new Label();
			SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = SystemColors.Window;
			this.label1.Font = new Font("Courier New", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label1.Location = new Point(30, 113);
			this.label1.Name = "label1";
			this.label1.Size = new Size(225, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "123456789012345678901234567890";
			// 
			// label2
			// 
			this.label2.BackColor = SystemColors.Window;
			this.label2.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.label2.Location = new Point(31, 163);
			this.label2.Name = "label2";
			this.label2.Size = new Size(224, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "12345678901234567890123456789012";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(285, 258);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.Load += new EventHandler(Form1_Load);
			ResumeLayout(false);
		}
		
		public Form1()
		{
			try {
				InitializeComponent();
			}
			catch {
				// If building the controls throws, the half-built form is disposed before the
				// exception is rethrown.
				base.Dispose(true);
				throw;
			}
		}


		void Form1_Load(object sender, EventArgs e)
		{
			// The Graphics object only supplies the DPI values and is disposed before the message
			// box opens.
			Graphics gr = this.CreateGraphics();
			float dpix = gr.DpiX;
			float dpiy = gr.DpiY;
			gr.Dispose();
			MessageBox.Show(String.Format("dpix={0:n} dpiy={1:n}", dpix, dpiy));
		}
	}
}
