/*
 * Shows and edits the interrupt control bits of the simulated controller held in a Micro, one
 * check box per bit of the SCON, TCON, IE and IP bytes in mic.ram. Each editable box's
 * CheckedChanged handler sets or clears its bit, then calls mic.ShowData. Load creates a Graphics
 * for this window and hands it to mic.gcIntView, applies fonts from mic.system and hooks Paint to
 * mic.ShowIntView. Closing clears mic.intViewIsOpen, and Dispose releases the Graphics and clears
 * mic.gcIntView again. RITI, INT0 and INT1 have AutoCheck off and no handler, so clicking them
 * does not toggle them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dravetec
{
	/// <summary>
	/// Zusammenfassung für IntView.
	/// </summary>
	public class IntView : Form
	{
        /// <summary>
        /// Null until Load runs; the same object is stored in mic.gcIntView, and Dispose releases
        /// it and clears that reference.
        /// </summary>
        public Graphics gc;                       // Graphik-Kontext
        Micro mic;
        /// <summary>
        /// Copied from BackColor in Load, so it holds the designer's InactiveCaptionText colour
        /// unless BackColor is changed before the form loads.
        /// </summary>
        public Color backCol;
        public CheckBox RI;
        public CheckBox TI;
        /// <summary>
        /// AutoCheck is off and no handler is attached, so the user cannot toggle this box and it
        /// writes nothing to mic.ram.
        /// </summary>
        public CheckBox RITI;
        public CheckBox ES;
        public CheckBox PS;
        /// <summary>
        /// Display-only like RITI and INT1: AutoCheck is off and it has no CheckedChanged handler.
        /// </summary>
        public CheckBox INT0;
        public CheckBox IE0;
        public CheckBox TF0;
        public CheckBox IE1;
        public CheckBox TF1;
        public CheckBox ET1;
        public CheckBox EX1;
        public CheckBox ET0;
        public CheckBox EX0;
        public CheckBox PX0;
        public CheckBox EA;
        public CheckBox INT1;
        private Label label1;
        private Label label2;
        public CheckBox IT0;
        public CheckBox IT1;
        public CheckBox PT0;
        public CheckBox PX1;
        public CheckBox PT1;
        private Label label3;
        /// <summary>
        /// The ten prh/prl labels are public and start with the text "0"; Load sets them in the
        /// Courier font from mic.system.
        /// </summary>
        public Label prhInt0;
        public Label prhT0;
        public Label prlInt0;
        public Label prlT0;
        public Label prhInt1;
        public Label prlInt1;
        public Label prhT1;
        public Label prlT1;
        public Label prhS;
        public Label prlS;
        public System.ComponentModel.Container components = null;
			
		/// <summary>
		/// Load, Paint, Closing and every check box handler read mic, which this constructor stores
		/// after the controls are built.
		/// </summary>
		public IntView(Micro m)
		{
			InitializeComponent();
			mic = m;
		}

		/// <summary>
		/// Builds the controls but leaves mic null.
		/// </summary>
		public IntView()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// gc is only non-null once Load has run, so a form that never loaded skips this;
				// clearing mic.gcIntView keeps mic from holding the released context.
				if (gc != null)
				{
					gc.Dispose();
					mic.gcIntView = null;
				}
			}
			// The base class is disposed last, after the owned components and the drawing context.
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Konstruktordesignerunterstützung - nicht den Inhalt dieser Funktion manuell mit dem Code-Editor ändern.
		/// </summary>
		public void InitializeComponent()
		{
            this.RI = new System.Windows.Forms.CheckBox();
            this.TI = new System.Windows.Forms.CheckBox();
            this.RITI = new System.Windows.Forms.CheckBox();
            this.ES = new System.Windows.Forms.CheckBox();
            this.PS = new System.Windows.Forms.CheckBox();
            this.INT0 = new System.Windows.Forms.CheckBox();
            this.IE0 = new System.Windows.Forms.CheckBox();
            this.TF0 = new System.Windows.Forms.CheckBox();
            this.IE1 = new System.Windows.Forms.CheckBox();
            this.TF1 = new System.Windows.Forms.CheckBox();
            this.ET1 = new System.Windows.Forms.CheckBox();
            this.EX1 = new System.Windows.Forms.CheckBox();
            this.ET0 = new System.Windows.Forms.CheckBox();
            this.EX0 = new System.Windows.Forms.CheckBox();
            this.PX0 = new System.Windows.Forms.CheckBox();
            this.EA = new System.Windows.Forms.CheckBox();
            this.INT1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.IT0 = new System.Windows.Forms.CheckBox();
            this.IT1 = new System.Windows.Forms.CheckBox();
            this.PT0 = new System.Windows.Forms.CheckBox();
            this.PX1 = new System.Windows.Forms.CheckBox();
            this.PT1 = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.prhInt0 = new System.Windows.Forms.Label();
            this.prhT0 = new System.Windows.Forms.Label();
            this.prlInt0 = new System.Windows.Forms.Label();
            this.prlT0 = new System.Windows.Forms.Label();
            this.prhInt1 = new System.Windows.Forms.Label();
            this.prlInt1 = new System.Windows.Forms.Label();
            this.prhT1 = new System.Windows.Forms.Label();
            this.prlT1 = new System.Windows.Forms.Label();
            this.prhS = new System.Windows.Forms.Label();
            this.prlS = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // RI
            // 
            this.RI.AutoSize = true;
            this.RI.Location = new System.Drawing.Point(24, 232);
            this.RI.Name = "RI";
            this.RI.Size = new System.Drawing.Size(43, 21);
            this.RI.TabIndex = 0;
            this.RI.Text = "RI";
            this.RI.UseVisualStyleBackColor = true;
            this.RI.CheckedChanged += new System.EventHandler(this.RI_CheckedChanged);
            // 
            // TI
            // 
            this.TI.AutoSize = true;
            this.TI.Location = new System.Drawing.Point(24, 259);
            this.TI.Name = "TI";
            this.TI.Size = new System.Drawing.Size(42, 21);
            this.TI.TabIndex = 1;
            this.TI.Text = "TI";
            this.TI.UseVisualStyleBackColor = true;
            this.TI.CheckedChanged += new System.EventHandler(this.TI_CheckedChanged);
            // 
            // RITI
            // 
            this.RITI.AutoCheck = false;
            this.RITI.AutoSize = true;
            this.RITI.Location = new System.Drawing.Point(260, 232);
            this.RITI.Name = "RITI";
            this.RITI.Size = new System.Drawing.Size(63, 21);
            this.RITI.TabIndex = 2;
            this.RITI.Text = "RI+TI";
            this.RITI.UseVisualStyleBackColor = true;
            // 
            // ES
            // 
            this.ES.AutoSize = true;
            this.ES.Location = new System.Drawing.Point(380, 216);
            this.ES.Name = "ES";
            this.ES.Size = new System.Drawing.Size(48, 21);
            this.ES.TabIndex = 3;
            this.ES.Text = "ES";
            this.ES.UseVisualStyleBackColor = true;
            this.ES.CheckedChanged += new System.EventHandler(this.ES_CheckedChanged);
            // 
            // PS
            // 
            this.PS.AutoSize = true;
            this.PS.Location = new System.Drawing.Point(527, 216);
            this.PS.Name = "PS";
            this.PS.Size = new System.Drawing.Size(48, 21);
            this.PS.TabIndex = 4;
            this.PS.Text = "PS";
            this.PS.UseVisualStyleBackColor = true;
            this.PS.CheckedChanged += new System.EventHandler(this.PS_CheckedChanged);
            // 
            // INT0
            // 
            this.INT0.AutoCheck = false;
            this.INT0.AutoSize = true;
            this.INT0.Location = new System.Drawing.Point(24, 44);
            this.INT0.Name = "INT0";
            this.INT0.Size = new System.Drawing.Size(65, 21);
            this.INT0.TabIndex = 5;
            this.INT0.Text = "-INT0";
            this.INT0.UseVisualStyleBackColor = true;
            // 
            // IE0
            // 
            this.IE0.AutoSize = true;
            this.IE0.Location = new System.Drawing.Point(260, 44);
            this.IE0.Name = "IE0";
            this.IE0.Size = new System.Drawing.Size(50, 21);
            this.IE0.TabIndex = 6;
            this.IE0.Text = "IE0";
            this.IE0.UseVisualStyleBackColor = true;
            this.IE0.CheckedChanged += new System.EventHandler(this.IE0_CheckedChanged);
            // 
            // TF0
            // 
            this.TF0.AutoSize = true;
            this.TF0.Location = new System.Drawing.Point(260, 91);
            this.TF0.Name = "TF0";
            this.TF0.Size = new System.Drawing.Size(55, 21);
            this.TF0.TabIndex = 7;
            this.TF0.Text = "TF0";
            this.TF0.UseVisualStyleBackColor = true;
            this.TF0.CheckedChanged += new System.EventHandler(this.TF0_CheckedChanged);
            // 
            // IE1
            // 
            this.IE1.AutoSize = true;
            this.IE1.Location = new System.Drawing.Point(260, 138);
            this.IE1.Name = "IE1";
            this.IE1.Size = new System.Drawing.Size(50, 21);
            this.IE1.TabIndex = 8;
            this.IE1.Text = "IE1";
            this.IE1.UseVisualStyleBackColor = true;
            this.IE1.CheckedChanged += new System.EventHandler(this.IE1_CheckedChanged);
            // 
            // TF1
            // 
            this.TF1.AutoSize = true;
            this.TF1.Location = new System.Drawing.Point(260, 185);
            this.TF1.Name = "TF1";
            this.TF1.Size = new System.Drawing.Size(55, 21);
            this.TF1.TabIndex = 9;
            this.TF1.Text = "TF1";
            this.TF1.UseVisualStyleBackColor = true;
            this.TF1.CheckedChanged += new System.EventHandler(this.TF1_CheckedChanged);
            // 
            // ET1
            // 
            this.ET1.AutoSize = true;
            this.ET1.Location = new System.Drawing.Point(380, 169);
            this.ET1.Name = "ET1";
            this.ET1.Size = new System.Drawing.Size(56, 21);
            this.ET1.TabIndex = 10;
            this.ET1.Text = "ET1";
            this.ET1.UseVisualStyleBackColor = true;
            this.ET1.CheckedChanged += new System.EventHandler(this.ET1_CheckedChanged);
            // 
            // EX1
            // 
            this.EX1.AutoSize = true;
            this.EX1.Location = new System.Drawing.Point(380, 122);
            this.EX1.Name = "EX1";
            this.EX1.Size = new System.Drawing.Size(56, 21);
            this.EX1.TabIndex = 11;
            this.EX1.Text = "EX1";
            this.EX1.UseVisualStyleBackColor = true;
            this.EX1.CheckedChanged += new System.EventHandler(this.EX1_CheckedChanged);
            // 
            // ET0
            // 
            this.ET0.AutoSize = true;
            this.ET0.Location = new System.Drawing.Point(380, 75);
            this.ET0.Name = "ET0";
            this.ET0.Size = new System.Drawing.Size(56, 21);
            this.ET0.TabIndex = 12;
            this.ET0.Text = "ET0";
            this.ET0.UseVisualStyleBackColor = true;
            this.ET0.CheckedChanged += new System.EventHandler(this.ET0_CheckedChanged);
            // 
            // EX0
            // 
            this.EX0.AutoSize = true;
            this.EX0.Location = new System.Drawing.Point(380, 28);
            this.EX0.Name = "EX0";
            this.EX0.Size = new System.Drawing.Size(56, 21);
            this.EX0.TabIndex = 13;
            this.EX0.Text = "EX0";
            this.EX0.UseVisualStyleBackColor = true;
            this.EX0.CheckedChanged += new System.EventHandler(this.EX0_CheckedChanged);
            // 
            // PX0
            // 
            this.PX0.AutoSize = true;
            this.PX0.Location = new System.Drawing.Point(527, 28);
            this.PX0.Name = "PX0";
            this.PX0.Size = new System.Drawing.Size(56, 21);
            this.PX0.TabIndex = 14;
            this.PX0.Text = "PX0";
            this.PX0.UseVisualStyleBackColor = true;
            this.PX0.CheckedChanged += new System.EventHandler(this.PX0_CheckedChanged);
            // 
            // EA
            // 
            this.EA.AutoSize = true;
            this.EA.Location = new System.Drawing.Point(463, 28);
            this.EA.Name = "EA";
            this.EA.Size = new System.Drawing.Size(48, 21);
            this.EA.TabIndex = 15;
            this.EA.Text = "EA";
            this.EA.UseVisualStyleBackColor = true;
            this.EA.CheckedChanged += new System.EventHandler(this.EA_CheckedChanged);
            // 
            // INT1
            // 
            this.INT1.AutoCheck = false;
            this.INT1.AutoSize = true;
            this.INT1.Location = new System.Drawing.Point(24, 138);
            this.INT1.Name = "INT1";
            this.INT1.Size = new System.Drawing.Size(65, 21);
            this.INT1.TabIndex = 16;
            this.INT1.Text = "-INT1";
            this.INT1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 17);
            this.label1.TabIndex = 17;
            this.label1.Text = "Timer 0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 186);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 17);
            this.label2.TabIndex = 18;
            this.label2.Text = "Timer 1";
            // 
            // IT0
            // 
            this.IT0.AutoSize = true;
            this.IT0.Location = new System.Drawing.Point(194, 28);
            this.IT0.Name = "IT0";
            this.IT0.Size = new System.Drawing.Size(50, 21);
            this.IT0.TabIndex = 19;
            this.IT0.Text = "IT0";
            this.IT0.UseVisualStyleBackColor = true;
            this.IT0.CheckedChanged += new System.EventHandler(this.IT0_CheckedChanged);
            // 
            // IT1
            // 
            this.IT1.AutoSize = true;
            this.IT1.Location = new System.Drawing.Point(194, 122);
            this.IT1.Name = "IT1";
            this.IT1.Size = new System.Drawing.Size(50, 21);
            this.IT1.TabIndex = 20;
            this.IT1.Text = "IT1";
            this.IT1.UseVisualStyleBackColor = true;
            this.IT1.CheckedChanged += new System.EventHandler(this.IT1_CheckedChanged);
            // 
            // PT0
            // 
            this.PT0.AutoSize = true;
            this.PT0.Location = new System.Drawing.Point(527, 75);
            this.PT0.Name = "PT0";
            this.PT0.Size = new System.Drawing.Size(56, 21);
            this.PT0.TabIndex = 21;
            this.PT0.Text = "PT0";
            this.PT0.UseVisualStyleBackColor = true;
            this.PT0.CheckedChanged += new System.EventHandler(this.PT0_CheckedChanged);
            // 
            // PX1
            // 
            this.PX1.AutoSize = true;
            this.PX1.Location = new System.Drawing.Point(527, 122);
            this.PX1.Name = "PX1";
            this.PX1.Size = new System.Drawing.Size(56, 21);
            this.PX1.TabIndex = 22;
            this.PX1.Text = "PX1";
            this.PX1.UseVisualStyleBackColor = true;
            this.PX1.CheckedChanged += new System.EventHandler(this.PX1_CheckedChanged);
            // 
            // PT1
            // 
            this.PT1.AutoSize = true;
            this.PT1.Location = new System.Drawing.Point(527, 169);
            this.PT1.Name = "PT1";
            this.PT1.Size = new System.Drawing.Size(56, 21);
            this.PT1.TabIndex = 23;
            this.PT1.Text = "PT1";
            this.PT1.UseVisualStyleBackColor = true;
            this.PT1.CheckedChanged += new System.EventHandler(this.PT1_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(617, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 17);
            this.label3.TabIndex = 24;
            this.label3.Text = "Priority";
            // 
            // prhInt0
            // 
            this.prhInt0.AutoSize = true;
            this.prhInt0.Location = new System.Drawing.Point(626, 34);
            this.prhInt0.Name = "prhInt0";
            this.prhInt0.Size = new System.Drawing.Size(23, 15);
            this.prhInt0.TabIndex = 25;
            this.prhInt0.Text = "0";
            // 
            // prhT0
            // 
            this.prhT0.AutoSize = true;
            this.prhT0.Location = new System.Drawing.Point(626, 81);
            this.prhT0.Name = "prhT0";
            this.prhT0.Size = new System.Drawing.Size(23, 15);
            this.prhT0.TabIndex = 26;
            this.prhT0.Text = "0";
            // 
            // prlInt0
            // 
            this.prlInt0.AutoSize = true;
            this.prlInt0.Location = new System.Drawing.Point(646, 57);
            this.prlInt0.Name = "prlInt0";
            this.prlInt0.Size = new System.Drawing.Size(23, 15);
            this.prlInt0.TabIndex = 27;
            this.prlInt0.Text = "0";
            // 
            // prlT0
            // 
            this.prlT0.AutoSize = true;
            this.prlT0.Location = new System.Drawing.Point(646, 104);
            this.prlT0.Name = "prlT0";
            this.prlT0.Size = new System.Drawing.Size(23, 15);
            this.prlT0.TabIndex = 28;
            this.prlT0.Text = "0";
            // 
            // prhInt1
            // 
            this.prhInt1.AutoSize = true;
            this.prhInt1.Location = new System.Drawing.Point(626, 128);
            this.prhInt1.Name = "prhInt1";
            this.prhInt1.Size = new System.Drawing.Size(23, 15);
            this.prhInt1.TabIndex = 29;
            this.prhInt1.Text = "0";
            // 
            // prlInt1
            // 
            this.prlInt1.AutoSize = true;
            this.prlInt1.Location = new System.Drawing.Point(646, 151);
            this.prlInt1.Name = "prlInt1";
            this.prlInt1.Size = new System.Drawing.Size(16, 17);
            this.prlInt1.TabIndex = 30;
            this.prlInt1.Text = "0";
            // 
            // prhT1
            // 
            this.prhT1.AutoSize = true;
            this.prhT1.Location = new System.Drawing.Point(626, 175);
            this.prhT1.Name = "prhT1";
            this.prhT1.Size = new System.Drawing.Size(23, 15);
            this.prhT1.TabIndex = 31;
            this.prhT1.Text = "0";
            // 
            // prlT1
            // 
            this.prlT1.AutoSize = true;
            this.prlT1.Location = new System.Drawing.Point(646, 198);
            this.prlT1.Name = "prlT1";
            this.prlT1.Size = new System.Drawing.Size(23, 15);
            this.prlT1.TabIndex = 32;
            this.prlT1.Text = "0";
            // 
            // prhS
            // 
            this.prhS.AutoSize = true;
            this.prhS.Location = new System.Drawing.Point(626, 222);
            this.prhS.Name = "prhS";
            this.prhS.Size = new System.Drawing.Size(23, 15);
            this.prhS.TabIndex = 33;
            this.prhS.Text = "0";
            // 
            // prlS
            // 
            this.prlS.AutoSize = true;
            this.prlS.Location = new System.Drawing.Point(646, 245);
            this.prlS.Name = "prlS";
            this.prlS.Size = new System.Drawing.Size(23, 15);
            this.prlS.TabIndex = 34;
            this.prlS.Text = "0";
            // 
            // IntView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.ClientSize = new System.Drawing.Size(692, 290);
            this.Controls.Add(this.prlS);
            this.Controls.Add(this.prhS);
            this.Controls.Add(this.prlT1);
            this.Controls.Add(this.prhT1);
            this.Controls.Add(this.prlInt1);
            this.Controls.Add(this.prhInt1);
            this.Controls.Add(this.prlT0);
            this.Controls.Add(this.prlInt0);
            this.Controls.Add(this.prhT0);
            this.Controls.Add(this.prhInt0);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.PT1);
            this.Controls.Add(this.PX1);
            this.Controls.Add(this.PT0);
            this.Controls.Add(this.IT1);
            this.Controls.Add(this.IT0);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.INT1);
            this.Controls.Add(this.EA);
            this.Controls.Add(this.PX0);
            this.Controls.Add(this.EX0);
            this.Controls.Add(this.ET0);
            this.Controls.Add(this.EX1);
            this.Controls.Add(this.ET1);
            this.Controls.Add(this.TF1);
            this.Controls.Add(this.IE1);
            this.Controls.Add(this.TF0);
            this.Controls.Add(this.IE0);
            this.Controls.Add(this.INT0);
            this.Controls.Add(this.PS);
            this.Controls.Add(this.ES);
            this.Controls.Add(this.RITI);
            this.Controls.Add(this.TI);
            this.Controls.Add(this.RI);
            this.Name = "IntView";
            this.Text = "IntView";
            this.Load += new System.EventHandler(this.IntView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// Runs once, when the form is first shown.
        /// </summary>
        private void IntView_Load(object sender, EventArgs e)
        {
            // Closing is hooked here rather than in InitializeComponent, next to the other
            // handlers that need mic.
            Closing += new CancelEventHandler(IntView_Closing);
            // The Graphics is created once here and handed to mic as well, so mic can draw into
            // this window outside Paint. It stays tied to this window's handle and is disposed
            // with the window.
            gc=CreateGraphics();
            mic.gcIntView = gc;
            // Paint is hooked only after mic.gcIntView has been assigned, so a repaint never
            // reaches mic.ShowIntView before the context is in place.
            Paint += new PaintEventHandler(IntView_Paint);
            backCol=BackColor;
            // Headings and check boxes get the sans-serif font from mic.system; the priority
            // labels below get the Courier font.
            label1.Font=mic.system.fontSansSerif;
            label2.Font=mic.system.fontSansSerif;
            label3.Font=mic.system.fontSansSerif;
            prhInt0.Font=mic.system.fontCourier;
            prlInt0.Font=mic.system.fontCourier;
            prhT0.Font=mic.system.fontCourier;
            prlT0.Font=mic.system.fontCourier;
            prhInt1.Font=mic.system.fontCourier;
            prlInt1.Font=mic.system.fontCourier;
            prhT1.Font=mic.system.fontCourier;
            prlT1.Font=mic.system.fontCourier;
            prhS.Font=mic.system.fontCourier;
            prlS.Font=mic.system.fontCourier;
            RI.Font=mic.system.fontSansSerif;
            TI.Font=mic.system.fontSansSerif;
            RITI.Font=mic.system.fontSansSerif;
            ES.Font=mic.system.fontSansSerif;
            PS.Font=mic.system.fontSansSerif;
            INT0.Font=mic.system.fontSansSerif;
            INT1.Font=mic.system.fontSansSerif;
            IT0.Font=mic.system.fontSansSerif;
            IT1.Font=mic.system.fontSansSerif;
            IE0.Font=mic.system.fontSansSerif;
            IE1.Font=mic.system.fontSansSerif;
            TF0.Font=mic.system.fontSansSerif;
            TF1.Font=mic.system.fontSansSerif;
            ET0.Font=mic.system.fontSansSerif;
            ET1.Font=mic.system.fontSansSerif;
            EX0.Font=mic.system.fontSansSerif;
            EX1.Font=mic.system.fontSansSerif;
            PX0.Font=mic.system.fontSansSerif;
            PX1.Font=mic.system.fontSansSerif;
            PT0.Font=mic.system.fontSansSerif;
            PT1.Font=mic.system.fontSansSerif;
            EA.Font=mic.system.fontSansSerif;
        }

        private void IntView_Paint(object ob,PaintEventArgs e)
        {
            // e.Graphics is not used; the whole repaint is handed to mic.ShowIntView.
            mic.ShowIntView();
        }

        private void IntView_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is left as it is, so the window still closes; only mic's open flag is
            // cleared.
            mic.intViewIsOpen = false;
        }

        /// <summary>
        /// Every handler below follows one pattern: if the box is checked, its bit mask is ORed in;
        /// if not, the byte is ANDed with the mask's complement. Either way the other seven bits
        /// stay as they were. For example, SCON 0x53 with RI unchecked gives 0x53 &amp; 0xfe =
        /// 0x52. CheckedChanged also fires when Checked is set from code, in which case the handler
        /// writes the same bit back.
        /// </summary>
        private void RI_CheckedChanged(object sender, EventArgs e)
        {
            if (RI.Checked)
            {
                mic.ram[Micro.SCON] |= 0x01;
            }
            else
            {
                mic.ram[Micro.SCON] &= 0xfe;
            }
            // mic.ShowData is called after each single-bit write.
            mic.ShowData();
        }

        /// <summary>
        /// TI is bit 1 of SCON, the same byte as RI, which is bit 0.
        /// </summary>
        private void TI_CheckedChanged(object sender, EventArgs e)
        {
            if (TI.Checked)
            {
                mic.ram[Micro.SCON] |= 0x02;
            }
            else
            {
                mic.ram[Micro.SCON] &= 0xfd;
            }
            mic.ShowData();
        }

        /// <summary>
        /// TCON interleaves bits: IT0 is bit 0, IE0 bit 1, IT1 bit 2, IE1 bit 3, TF0
        /// bit 5 and TF1 bit 7. Bits 4 and 6 are never touched here.
        /// </summary>
        private void IT0_CheckedChanged(object sender, EventArgs e)
        {
            if (IT0.Checked)
            {
                mic.ram[Micro.TCON] |= 0x01;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0xfe;
            }
            mic.ShowData();
        }

        /// <summary>
        /// Mask 0x04 is bit 2; clearing with 0xfb turns TCON 0x07 into 0x03.
        /// </summary>
        private void IT1_CheckedChanged(object sender, EventArgs e)
        {
            if (IT1.Checked)
            {
                mic.ram[Micro.TCON] |= 0x04;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0xfb;
            }
            mic.ShowData();
        }

        private void IE0_CheckedChanged(object sender, EventArgs e)
        {
            if (IE0.Checked)
            {
                mic.ram[Micro.TCON] |= 0x02;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0xfd;
            }
            mic.ShowData();
        }
        /// <summary>
        /// Mask 0x20 is bit 5; setting it turns TCON 0x10 into 0x30.
        /// </summary>
        private void TF0_CheckedChanged(object sender, EventArgs e)
        {
            if (TF0.Checked)
            {
                mic.ram[Micro.TCON] |= 0x20;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0xdf;
            }
            mic.ShowData();
        }

        private void IE1_CheckedChanged(object sender, EventArgs e)
        {
            if (IE1.Checked)
            {
                mic.ram[Micro.TCON] |= 0x08;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0xf7;
            }
            mic.ShowData();
        }

        /// <summary>
        /// TF1 is the top bit; clearing with 0x7f turns TCON 0x85 into 0x05 and leaves bits 0 to 6
        /// unchanged.
        /// </summary>
        private void TF1_CheckedChanged(object sender, EventArgs e)
        {
            if (TF1.Checked)
            {
                mic.ram[Micro.TCON] |= 0x80;
            }
            else
            {
                mic.ram[Micro.TCON] &= 0x7f;
            }
            mic.ShowData();
        }

        /// <summary>
        /// IE holds the enables: EX0 bit 0, ET0 bit 1, EX1 bit 2, ET1 bit 3, ES bit 4
        /// and EA bit 7.
        /// </summary>
        private void EX0_CheckedChanged(object sender, EventArgs e)
        {
            if (EX0.Checked)
            {
                mic.ram[Micro.IE] |= 0x01;
            }
            else
            {
                mic.ram[Micro.IE] &= 0xfe;
            }
            mic.ShowData();
        }

        private void ET0_CheckedChanged(object sender, EventArgs e)
        {
            if (ET0.Checked)
            {
                mic.ram[Micro.IE] |= 0x02;
            }
            else
            {
                mic.ram[Micro.IE] &= 0xfd;
            }
            mic.ShowData();
        }

        private void EX1_CheckedChanged(object sender, EventArgs e)
        {
            if (EX1.Checked)
            {
                mic.ram[Micro.IE] |= 0x04;
            }
            else
            {
                mic.ram[Micro.IE] &= 0xfb;
            }
            mic.ShowData();
        }

        private void ET1_CheckedChanged(object sender, EventArgs e)
        {
            if (ET1.Checked)
            {
                mic.ram[Micro.IE] |= 0x08;
            }
            else
            {
                mic.ram[Micro.IE] &= 0xf7;
            }
            mic.ShowData();
        }

        /// <summary>
        /// Mask 0x10 is bit 4; clearing with 0xef turns IE 0x93 into 0x83.
        /// </summary>
        private void ES_CheckedChanged(object sender, EventArgs e)
        {
            if (ES.Checked)
            {
                mic.ram[Micro.IE] |= 0x10;
            }
            else
            {
                mic.ram[Micro.IE] &= 0xef;
            }
            mic.ShowData();
        }

        /// <summary>
        /// EA is bit 7, apart from the per-source enables in bits 0 to 4; setting it turns IE 0x05
        /// into 0x85.
        /// </summary>
        private void EA_CheckedChanged(object sender, EventArgs e)
        {
            if (EA.Checked)
            {
                mic.ram[Micro.IE] |= 0x80;
            }
            else
            {
                mic.ram[Micro.IE] &= 0x7f;
            }
            mic.ShowData();
        }

        /// <summary>
        /// IP holds the priority bits in the same bit order as the enables in IE:
        /// PX0 bit 0, PT0 bit 1, PX1 bit 2, PT1 bit 3, PS bit 4.
        /// </summary>
        private void PX0_CheckedChanged(object sender, EventArgs e)
        {
            if (PX0.Checked)
            {
                mic.ram[Micro.IP] |= 0x01;
            }
            else
            {
                mic.ram[Micro.IP] &= 0xfe;
            }
            mic.ShowData();
        }

        private void PT0_CheckedChanged(object sender, EventArgs e)
        {
            if (PT0.Checked)
            {
                mic.ram[Micro.IP] |= 0x02;
            }
            else
            {
                mic.ram[Micro.IP] &= 0xfd;
            }
            mic.ShowData();
        }

        /// <summary>
        /// Mask 0x04 is bit 2 of IP, the same position EX1 has in IE.
        /// </summary>
        private void PX1_CheckedChanged(object sender, EventArgs e)
        {
            if (PX1.Checked)
            {
                mic.ram[Micro.IP] |= 0x04;
            }
            else
            {
                mic.ram[Micro.IP] &= 0xfb;
            }
            mic.ShowData();
        }

        private void PT1_CheckedChanged(object sender, EventArgs e)
        {
            if (PT1.Checked)
            {
                mic.ram[Micro.IP] |= 0x08;
            }
            else
            {
                mic.ram[Micro.IP] &= 0xf7;
            }
            mic.ShowData();
        }

        /// <summary>
        /// PS is bit 4 of IP, the same position ES has in IE; clearing with 0xef turns IP 0x1f into
        /// 0x0f.
        /// </summary>
        private void PS_CheckedChanged(object sender, EventArgs e)
        {
            if (PS.Checked)
            {
                mic.ram[Micro.IP] |= 0x10;
            }
            else
            {
                mic.ram[Micro.IP] &= 0xef;
            }
            mic.ShowData();
        }
	}
}
