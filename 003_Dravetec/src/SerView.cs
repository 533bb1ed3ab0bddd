/*
 * A Windows Forms window that shows and edits the serial-port registers of the Micro instance it
 * was built with. Checkbox and radio-button handlers set or clear single bits of mic.ram at SCON,
 * PCON and SBUF, then call mic.ShowData. On Load the form creates a Graphics object and hands it
 * to mic as gcSerView. Each Paint calls mic.ShowSerView, and Closing clears mic.serViewIsOpen.
 * Load and every handler read mic, which only the constructor taking a Micro sets.
 */
namespace Dravetec
{
using System;
using System.Drawing;
using System.Windows.Forms;

public class SerView : System.Windows.Forms.Form
{
   public System.Windows.Forms.Label label1, label2, label3;
   public System.Windows.Forms.CheckBox SMOD;
   public System.Windows.Forms.CheckBox RXEN;
   public System.Windows.Forms.CheckBox SH8, RXD;
   public System.Windows.Forms.CheckBox TB8, TXD, TB7, TB6, TB5, TB4, TB3, TB2, TB1, TB0;
   public System.Windows.Forms.CheckBox SH7, SH6, SH5, SH4, SH3, SH2, SH1, SH0;
   public System.Windows.Forms.CheckBox RB8, RB7, RB6, RB5, RB4, RB3, RB2, RB1, RB0;
   public System.Windows.Forms.Label label4, label5, label6, label7, label8;
   public System.Windows.Forms.GroupBox groupBox1;
   public System.Windows.Forms.RadioButton radioButton1, radioButton4, radioButton3, radioButton2;
   /// <summary>
   /// Created in SerView_Load and shared with mic through gcSerView. It is disposed with the form,
   /// so the shared reference must not be used after that.
   /// </summary>
   public System.Drawing.Graphics gc;
   Micro mic;
   /// <summary>
   /// Holds the form's BackColor as it was at Load time.
   /// </summary>
   public System.Drawing.Color backCol;
   public System.Windows.Forms.CheckBox TI, RI;
   public System.Windows.Forms.Label label9, label10, label11, label12, label13;
   public System.Windows.Forms.CheckBox SM2;
   public System.Windows.Forms.CheckBox TB8MODO3;
   public System.Windows.Forms.CheckBox STOP9;
   public System.Windows.Forms.Label label14;
   public System.ComponentModel.Container components = null;

   public SerView(Micro m)
   {
      try
      {
         InitializeComponent();
         mic = m;
      }
      catch
      {
          // If building the controls throws, the form is disposed before the exception is passed
          // on.
          base.Dispose(true);
          throw;
      }
   }

   /// <summary>
   /// This constructor leaves mic null, so Load and the handlers only work on a form built with the
   /// other constructor.
   /// </summary>
   public SerView()
   {
      try
      {
         InitializeComponent();
      }
      catch
      {
          base.Dispose(true);
          throw;
      }
   }

   void DisposeComponents()
   {
      if(components != null) components.Dispose();
      // mic.gcSerView points at this same Graphics object.
      if(gc != null) gc.Dispose();
   }

   protected override void Dispose(bool disposing)
   {
      if (disposing)
      {
         try
         {
            DisposeComponents();
         }
         finally
         {
            // The finally block makes sure the base Form is disposed even if releasing components
            // or gc throws.
            base.Dispose(true);
         }
      }
      else
      {
         base.Dispose(false);
      }
   }

   /// <summary>
   /// Point and Size are structs, so each assignment from __pt or __size stores a copy, and reusing
   /// them for the next control is harmless. The SH, TB, TXD, RXD and STOP9 boxes have AutoCheck
   /// false, so clicks don't toggle them. Only code that sets Checked changes them.
   /// </summary>
   public void InitializeComponent() 
   {
       System.Drawing.Point __pt = new System.Drawing.Point();
       System.Drawing.Size __size = new System.Drawing.Size();

        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.SMOD = new System.Windows.Forms.CheckBox();
        this.RXEN = new System.Windows.Forms.CheckBox();
        this.SH8 = new System.Windows.Forms.CheckBox();
        this.RXD = new System.Windows.Forms.CheckBox();
        this.TB8 = new System.Windows.Forms.CheckBox();
        this.TXD = new System.Windows.Forms.CheckBox();
        this.TB7 = new System.Windows.Forms.CheckBox();
        this.TB6 = new System.Windows.Forms.CheckBox();
        this.TB5 = new System.Windows.Forms.CheckBox();
        this.TB4 = new System.Windows.Forms.CheckBox();
        this.TB3 = new System.Windows.Forms.CheckBox();
        this.TB2 = new System.Windows.Forms.CheckBox();
        this.TB1 = new System.Windows.Forms.CheckBox();
        this.TB0 = new System.Windows.Forms.CheckBox();
        this.SH7 = new System.Windows.Forms.CheckBox();
        this.SH6 = new System.Windows.Forms.CheckBox();
        this.SH5 = new System.Windows.Forms.CheckBox();
        this.SH4 = new System.Windows.Forms.CheckBox();
        this.SH3 = new System.Windows.Forms.CheckBox();
        this.SH2 = new System.Windows.Forms.CheckBox();
        this.SH1 = new System.Windows.Forms.CheckBox();
        this.SH0 = new System.Windows.Forms.CheckBox();
        this.RB8 = new System.Windows.Forms.CheckBox();
        this.RB7 = new System.Windows.Forms.CheckBox();
        this.RB6 = new System.Windows.Forms.CheckBox();
        this.RB5 = new System.Windows.Forms.CheckBox();
        this.RB4 = new System.Windows.Forms.CheckBox();
        this.RB3 = new System.Windows.Forms.CheckBox();
        this.RB2 = new System.Windows.Forms.CheckBox();
        this.RB1 = new System.Windows.Forms.CheckBox();
        this.RB0 = new System.Windows.Forms.CheckBox();
        this.label4 = new System.Windows.Forms.Label();
        this.label5 = new System.Windows.Forms.Label();
        this.label6 = new System.Windows.Forms.Label();
        this.label7 = new System.Windows.Forms.Label();
        this.label8 = new System.Windows.Forms.Label();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.radioButton4 = new System.Windows.Forms.RadioButton();
        this.radioButton3 = new System.Windows.Forms.RadioButton();
        this.radioButton2 = new System.Windows.Forms.RadioButton();
        this.radioButton1 = new System.Windows.Forms.RadioButton();
        this.TI = new System.Windows.Forms.CheckBox();
        this.RI = new System.Windows.Forms.CheckBox();
        this.label9 = new System.Windows.Forms.Label();
        this.label10 = new System.Windows.Forms.Label();
        this.label11 = new System.Windows.Forms.Label();
        this.label12 = new System.Windows.Forms.Label();
        this.label13 = new System.Windows.Forms.Label();
        this.SM2 = new System.Windows.Forms.CheckBox();
        this.TB8MODO3 = new System.Windows.Forms.CheckBox();
        this.STOP9 = new System.Windows.Forms.CheckBox();
        this.label14 = new System.Windows.Forms.Label();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();

        this.label1.AutoSize = true;

        __pt.X = 12;
        __pt.Y = 10;
        label1.Location = __pt;

        this.label1.Name = "label1";

        __size.Width = 238;
        __size.Height = 17;
        label1.Size = __size;

        this.label1.TabIndex = 0;
        this.label1.Text = "Serial Port in mode 0  (not available)";

        this.label2.AutoSize = true;

        __pt.X = 12;
        __pt.Y = 37;
        label2.Location = __pt;

        this.label2.Name = "label2";

        __size.Width = 209;
        __size.Height = 17;
        label2.Size = __size;

        this.label2.TabIndex = 1;
        this.label2.Text = "Speed 0 bps (T1 is not running)";

        this.label3.AutoSize = true;

        __pt.X = 10;
        __pt.Y = 106;
        label3.Location = __pt;

        this.label3.Name = "label3";

        __size.Width = 84;
        __size.Height = 17;
        label3.Size = __size;

        this.label3.TabIndex = 2;
        this.label3.Text = "T1 Overflow";

        this.SMOD.AutoSize = true;

        __pt.X = 184;
        __pt.Y = 92;
        SMOD.Location = __pt;

        this.SMOD.Name = "SMOD";

        __size.Width = 71;
        __size.Height = 21;
        SMOD.Size = __size;

        this.SMOD.TabIndex = 3;
        this.SMOD.Text = "SMOD";
        this.SMOD.UseVisualStyleBackColor = true;
        this.SMOD.CheckedChanged += new System.EventHandler(this.SMOD_CheckedChanged);

        this.RXEN.AutoSize = true;

        __pt.X = 159;
        __pt.Y = 168;
        RXEN.Location = __pt;

        this.RXEN.Name = "RXEN";

        __size.Width = 65;
        __size.Height = 21;
        RXEN.Size = __size;

        this.RXEN.TabIndex = 4;
        this.RXEN.Text = "RxEN";
        this.RXEN.UseVisualStyleBackColor = true;
        this.RXEN.CheckedChanged += new System.EventHandler(this.RXEN_CheckedChanged);

        this.SH8.AutoCheck = false;
        this.SH8.AutoSize = true;

        __pt.X = 331;
        __pt.Y = 185;
        SH8.Location = __pt;

        this.SH8.Name = "SH8";

        __size.Width = 18;
        __size.Height = 17;
        SH8.Size = __size;

        this.SH8.TabIndex = 5;
        this.SH8.UseVisualStyleBackColor = true;

        this.RXD.AutoCheck = false;
        this.RXD.AutoSize = true;

        __pt.X = 38;
        __pt.Y = 184;
        RXD.Location = __pt;

        this.RXD.Name = "RXD";

        __size.Width = 56;
        __size.Height = 21;
        RXD.Size = __size;

        this.RXD.TabIndex = 6;
        this.RXD.Text = "RxD";
        this.RXD.UseVisualStyleBackColor = true;

        this.TB8.AutoCheck = false;
        this.TB8.AutoSize = true;

        __pt.X = 331;
        __pt.Y = 43;
        TB8.Location = __pt;

        this.TB8.Name = "TB8";

        __size.Width = 18;
        __size.Height = 17;
        TB8.Size = __size;

        this.TB8.TabIndex = 7;
        this.TB8.UseVisualStyleBackColor = true;

        this.TXD.AutoCheck = false;
        this.TXD.AutoSize = true;

        __pt.X = 690;
        __pt.Y = 41;
        TXD.Location = __pt;

        this.TXD.Name = "TXD";

        __size.Width = 55;
        __size.Height = 21;
        TXD.Size = __size;

        this.TXD.TabIndex = 8;
        this.TXD.Text = "TxD";
        this.TXD.UseVisualStyleBackColor = true;

        this.TB7.AutoCheck = false;
        this.TB7.AutoSize = true;

        __pt.X = 372;
        __pt.Y = 43;
        TB7.Location = __pt;

        this.TB7.Name = "TB7";

        __size.Width = 18;
        __size.Height = 17;
        TB7.Size = __size;

        this.TB7.TabIndex = 9;
        this.TB7.UseVisualStyleBackColor = true;

        this.TB6.AutoCheck = false;
        this.TB6.AutoSize = true;

        __pt.X = 390;
        __pt.Y = 43;
        TB6.Location = __pt;

        this.TB6.Name = "TB6";

        __size.Width = 18;
        __size.Height = 17;
        TB6.Size = __size;

        this.TB6.TabIndex = 10;
        this.TB6.UseVisualStyleBackColor = true;

        this.TB5.AutoCheck = false;
        this.TB5.AutoSize = true;

        __pt.X = 408;
        __pt.Y = 43;
        TB5.Location = __pt;

        this.TB5.Name = "TB5";

        __size.Width = 18;
        __size.Height = 17;
        TB5.Size = __size;

        this.TB5.TabIndex = 11;
        this.TB5.UseVisualStyleBackColor = true;

        this.TB4.AutoCheck = false;
        this.TB4.AutoSize = true;

        __pt.X = 426;
        __pt.Y = 43;
        TB4.Location = __pt;

        this.TB4.Name = "TB4";

        __size.Width = 18;
        __size.Height = 17;
        TB4.Size = __size;

        this.TB4.TabIndex = 12;
        this.TB4.UseVisualStyleBackColor = true;

        this.TB3.AutoCheck = false;
        this.TB3.AutoSize = true;

        __pt.X = 444;
        __pt.Y = 43;
        TB3.Location = __pt;

        this.TB3.Name = "TB3";

        __size.Width = 18;
        __size.Height = 17;
        TB3.Size = __size;

        this.TB3.TabIndex = 13;
        this.TB3.UseVisualStyleBackColor = true;

        this.TB2.AutoCheck = false;
        this.TB2.AutoSize = true;

        __pt.X = 462;
        __pt.Y = 43;
        TB2.Location = __pt;

        this.TB2.Name = "TB2";

        __size.Width = 18;
        __size.Height = 17;
        TB2.Size = __size;

        this.TB2.TabIndex = 14;
        this.TB2.UseVisualStyleBackColor = true;

        this.TB1.AutoCheck = false;
        this.TB1.AutoSize = true;

        __pt.X = 480;
        __pt.Y = 43;
        TB1.Location = __pt;

        this.TB1.Name = "TB1";

        __size.Width = 18;
        __size.Height = 17;
        TB1.Size = __size;

        this.TB1.TabIndex = 15;
        this.TB1.UseVisualStyleBackColor = true;

        this.TB0.AutoCheck = false;
        this.TB0.AutoSize = true;

        __pt.X = 498;
        __pt.Y = 43;
        TB0.Location = __pt;

        this.TB0.Name = "TB0";

        __size.Width = 18;
        __size.Height = 17;
        TB0.Size = __size;

        this.TB0.TabIndex = 16;
        this.TB0.UseVisualStyleBackColor = true;

        this.SH7.AutoCheck = false;
        this.SH7.AutoSize = true;

        __pt.X = 372;
        __pt.Y = 185;
        SH7.Location = __pt;

        this.SH7.Name = "SH7";

        __size.Width = 18;
        __size.Height = 17;
        SH7.Size = __size;

        this.SH7.TabIndex = 17;
        this.SH7.UseVisualStyleBackColor = true;

        this.SH6.AutoCheck = false;
        this.SH6.AutoSize = true;

        __pt.X = 390;
        __pt.Y = 185;
        SH6.Location = __pt;

        this.SH6.Name = "SH6";

        __size.Width = 18;
        __size.Height = 17;
        SH6.Size = __size;

        this.SH6.TabIndex = 18;
        this.SH6.UseVisualStyleBackColor = true;

        this.SH5.AutoCheck = false;
        this.SH5.AutoSize = true;

        __pt.X = 408;
        __pt.Y = 185;
        SH5.Location = __pt;

        this.SH5.Name = "SH5";

        __size.Width = 18;
        __size.Height = 17;
        SH5.Size = __size;

        this.SH5.TabIndex = 19;
        this.SH5.UseVisualStyleBackColor = true;

        this.SH4.AutoCheck = false;
        this.SH4.AutoSize = true;

        __pt.X = 426;
        __pt.Y = 185;
        SH4.Location = __pt;

        this.SH4.Name = "SH4";

        __size.Width = 18;
        __size.Height = 17;
        SH4.Size = __size;

        this.SH4.TabIndex = 20;
        this.SH4.UseVisualStyleBackColor = true;

        this.SH3.AutoCheck = false;
        this.SH3.AutoSize = true;

        __pt.X = 444;
        __pt.Y = 185;
        SH3.Location = __pt;

        this.SH3.Name = "SH3";

        __size.Width = 18;
        __size.Height = 17;
        SH3.Size = __size;

        this.SH3.TabIndex = 21;
        this.SH3.UseVisualStyleBackColor = true;

        this.SH2.AutoCheck = false;
        this.SH2.AutoSize = true;

        __pt.X = 462;
        __pt.Y = 185;
        SH2.Location = __pt;

        this.SH2.Name = "SH2";

        __size.Width = 18;
        __size.Height = 17;
        SH2.Size = __size;

        this.SH2.TabIndex = 22;
        this.SH2.UseVisualStyleBackColor = true;

        this.SH1.AutoCheck = false;
        this.SH1.AutoSize = true;

        __pt.X = 480;
        __pt.Y = 185;
        SH1.Location = __pt;

        this.SH1.Name = "SH1";

        __size.Width = 18;
        __size.Height = 17;
        SH1.Size = __size;

        this.SH1.TabIndex = 23;
        this.SH1.UseVisualStyleBackColor = true;

        this.SH0.AutoCheck = false;
        this.SH0.AutoSize = true;

        __pt.X = 498;
        __pt.Y = 185;
        SH0.Location = __pt;

        this.SH0.Name = "SH0";

        __size.Width = 18;
        __size.Height = 17;
        SH0.Size = __size;

        this.SH0.TabIndex = 24;
        this.SH0.UseVisualStyleBackColor = true;

        this.RB8.AutoSize = true;

        __pt.X = 331;
        __pt.Y = 225;
        RB8.Location = __pt;

        this.RB8.Name = "RB8";

        __size.Width = 18;
        __size.Height = 17;
        RB8.Size = __size;

        this.RB8.TabIndex = 25;
        this.RB8.UseVisualStyleBackColor = true;
        this.RB8.CheckedChanged += new System.EventHandler(this.RB8_CheckedChanged);

        this.RB7.AutoSize = true;

        __pt.X = 372;
        __pt.Y = 225;
        RB7.Location = __pt;

        this.RB7.Name = "RB7";

        __size.Width = 18;
        __size.Height = 17;
        RB7.Size = __size;

        this.RB7.TabIndex = 26;
        this.RB7.UseVisualStyleBackColor = true;
        this.RB7.CheckedChanged += new System.EventHandler(this.RB7_CheckedChanged);

        this.RB6.AutoSize = true;

        __pt.X = 390;
        __pt.Y = 225;
        RB6.Location = __pt;

        this.RB6.Name = "RB6";

        __size.Width = 18;
        __size.Height = 17;
        RB6.Size = __size;

        this.RB6.TabIndex = 27;
        this.RB6.UseVisualStyleBackColor = true;
        this.RB6.CheckedChanged += new System.EventHandler(this.RB6_CheckedChanged);

        this.RB5.AutoSize = true;

        __pt.X = 408;
        __pt.Y = 225;
        RB5.Location = __pt;

        this.RB5.Name = "RB5";

        __size.Width = 18;
        __size.Height = 17;
        RB5.Size = __size;

        this.RB5.TabIndex = 28;
        this.RB5.UseVisualStyleBackColor = true;
        this.RB5.CheckedChanged += new System.EventHandler(this.RB5_CheckedChanged);

        this.RB4.AutoSize = true;

        __pt.X = 426;
        __pt.Y = 225;
        RB4.Location = __pt;

        this.RB4.Name = "RB4";

        __size.Width = 18;
        __size.Height = 17;
        RB4.Size = __size;

        this.RB4.TabIndex = 29;
        this.RB4.UseVisualStyleBackColor = true;
        this.RB4.CheckedChanged += new System.EventHandler(this.RB4_CheckedChanged);

        this.RB3.AutoSize = true;

        __pt.X = 444;
        __pt.Y = 225;
        RB3.Location = __pt;

        this.RB3.Name = "RB3";

        __size.Width = 18;
        __size.Height = 17;
        RB3.Size = __size;

        this.RB3.TabIndex = 30;
        this.RB3.UseVisualStyleBackColor = true;
        this.RB3.CheckedChanged += new System.EventHandler(this.RB3_CheckedChanged);

        this.RB2.AutoSize = true;

        __pt.X = 462;
        __pt.Y = 225;
        RB2.Location = __pt;

        this.RB2.Name = "RB2";

        __size.Width = 18;
        __size.Height = 17;
        RB2.Size = __size;

        this.RB2.TabIndex = 31;
        this.RB2.UseVisualStyleBackColor = true;
        this.RB2.CheckedChanged += new System.EventHandler(this.RB2_CheckedChanged);

        this.RB1.AutoSize = true;

        __pt.X = 480;
        __pt.Y = 225;
        RB1.Location = __pt;

        this.RB1.Name = "RB1";

        __size.Width = 18;
        __size.Height = 17;
        RB1.Size = __size;

        this.RB1.TabIndex = 32;
        this.RB1.UseVisualStyleBackColor = true;
        this.RB1.CheckedChanged += new System.EventHandler(this.RB1_CheckedChanged);

        this.RB0.AutoSize = true;

        __pt.X = 498;
        __pt.Y = 225;
        RB0.Location = __pt;

        this.RB0.Name = "RB0";

        __size.Width = 18;
        __size.Height = 17;
        RB0.Size = __size;

        this.RB0.TabIndex = 33;
        this.RB0.UseVisualStyleBackColor = true;
        this.RB0.CheckedChanged += new System.EventHandler(this.RB0_CheckedChanged);

        this.label4.AutoSize = true;

        __pt.X = 290;
        __pt.Y = 239;
        label4.Location = __pt;

        this.label4.Name = "label4";

        __size.Width = 35;
        __size.Height = 17;
        label4.Size = __size;

        this.label4.TabIndex = 34;
        this.label4.Text = "RB8";

        this.label5.AutoSize = true;

        __pt.X = 522;
        __pt.Y = 224;
        label5.Location = __pt;

        this.label5.Name = "label5";

        __size.Width = 70;
        __size.Height = 17;
        label5.Size = __size;

        this.label5.TabIndex = 35;
        this.label5.Text = "SBUF(Rx)";

        this.label6.AutoSize = true;

        __pt.X = 426;
        __pt.Y = 260;
        label6.Location = __pt;

        this.label6.Name = "label6";

        __size.Width = 36;
        __size.Height = 17;
        label6.Size = __size;

        this.label6.TabIndex = 36;
        this.label6.Text = "BUS";

        this.label7.AutoSize = true;

        __pt.X = 425;
        __pt.Y = 8;
        label7.Location = __pt;

        this.label7.Name = "label7";

        __size.Width = 36;
        __size.Height = 17;
        label7.Size = __size;

        this.label7.TabIndex = 37;
        this.label7.Text = "BUS";

        this.label8.AutoSize = true;

        __pt.X = 332;
        __pt.Y = 10;
        label8.Location = __pt;

        this.label8.Name = "label8";

        __size.Width = 16;
        __size.Height = 17;
        label8.Size = __size;

        this.label8.TabIndex = 38;
        this.label8.Text = "1";
        this.groupBox1.Controls.Add(this.radioButton4);
        this.groupBox1.Controls.Add(this.radioButton3);
        this.groupBox1.Controls.Add(this.radioButton2);
        this.groupBox1.Controls.Add(this.radioButton1);

        __pt.X = 670;
        __pt.Y = 165;
        groupBox1.Location = __pt;

        this.groupBox1.Name = "groupBox1";

        __size.Width = 58;
        __size.Height = 107;
        groupBox1.Size = __size;

        this.groupBox1.TabIndex = 39;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Mode";
        this.radioButton4.AutoSize = true;

        __pt.X = 8;
        __pt.Y = 81;
        radioButton4.Location = __pt;

        this.radioButton4.Name = "radioButton4";

        __size.Width = 37;
        __size.Height = 21;
        radioButton4.Size = __size;

        this.radioButton4.TabIndex = 3;
        this.radioButton4.TabStop = true;
        this.radioButton4.Text = "3";
        this.radioButton4.UseVisualStyleBackColor = true;
        this.radioButton4.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);

        this.radioButton3.AutoSize = true;

        __pt.X = 8;
        __pt.Y = 61;
        radioButton3.Location = __pt;

        this.radioButton3.Name = "radioButton3";

        __size.Width = 37;
        __size.Height = 21;
        radioButton3.Size = __size;

        this.radioButton3.TabIndex = 2;
        this.radioButton3.TabStop = true;
        this.radioButton3.Text = "2";
        this.radioButton3.UseVisualStyleBackColor = true;
        this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);

        this.radioButton2.AutoSize = true;

        __pt.X = 8;
        __pt.Y = 41;
        radioButton2.Location = __pt;

        this.radioButton2.Name = "radioButton2";

        __size.Width = 37;
        __size.Height = 21;
        radioButton2.Size = __size;

        this.radioButton2.TabIndex = 1;
        this.radioButton2.TabStop = true;
        this.radioButton2.Text = "1";
        this.radioButton2.UseVisualStyleBackColor = true;
        this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);

        this.radioButton1.AutoSize = true;

        __pt.X = 8;
        __pt.Y = 21;
        radioButton1.Location = __pt;

        this.radioButton1.Name = "radioButton1";

        __size.Width = 37;
        __size.Height = 21;
        radioButton1.Size = __size;

        this.radioButton1.TabIndex = 0;
        this.radioButton1.TabStop = true;
        this.radioButton1.Text = "0";
        this.radioButton1.UseVisualStyleBackColor = true;
        this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);

        this.TI.AutoSize = true;

        __pt.X = 444;
        __pt.Y = 109;
        TI.Location = __pt;

        this.TI.Name = "TI";

        __size.Width = 42;
        __size.Height = 21;
        TI.Size = __size;

        this.TI.TabIndex = 40;
        this.TI.Text = "TI";
        this.TI.UseVisualStyleBackColor = true;
        this.TI.CheckedChanged += new System.EventHandler(this.TI_CheckedChanged);

        this.RI.AutoSize = true;

        __pt.X = 444;
        __pt.Y = 138;
        RI.Location = __pt;

        this.RI.Name = "RI";

        __size.Width = 43;
        __size.Height = 21;
        RI.Size = __size;

        this.RI.TabIndex = 41;
        this.RI.Text = "RI";
        this.RI.UseVisualStyleBackColor = true;
        this.RI.CheckedChanged += new System.EventHandler(this.RI_CheckedChanged);

        this.label9.AutoSize = true;

        __pt.X = 330;
        __pt.Y = 109;
        label9.Location = __pt;

        this.label9.Name = "label9";

        __size.Width = 49;
        __size.Height = 17;
        label9.Size = __size;

        this.label9.TabIndex = 42;
        this.label9.Text = "Tx idle";

        this.label10.AutoSize = true;

        __pt.X = 330;
        __pt.Y = 138;
        label10.Location = __pt;

        this.label10.Name = "label10";

        __size.Width = 50;
        __size.Height = 17;
        label10.Size = __size;

        this.label10.TabIndex = 43;
        this.label10.Text = "Rx idle";

        this.label11.AutoSize = true;

        __pt.X = 542;
        __pt.Y = 96;
        label11.Location = __pt;

        this.label11.Name = "label11";

        __size.Width = 16;
        __size.Height = 17;
        label11.Size = __size;

        this.label11.TabIndex = 44;
        this.label11.Text = "1";

        this.label12.AutoSize = true;

        __pt.X = 542;
        __pt.Y = 116;
        label12.Location = __pt;

        this.label12.Name = "label12";

        __size.Width = 16;
        __size.Height = 17;
        label12.Size = __size;

        this.label12.TabIndex = 45;
        this.label12.Text = "1";

        this.label13.AutoSize = true;

        __pt.X = 270;
        __pt.Y = 161;
        label13.Location = __pt;

        this.label13.Name = "label13";

        __size.Width = 16;
        __size.Height = 17;
        label13.Size = __size;

        this.label13.TabIndex = 46;
        this.label13.Text = "0";

        this.SM2.AutoSize = true;

        __pt.X = 674;
        __pt.Y = 130;
        SM2.Location = __pt;

        this.SM2.Name = "SM2";

        __size.Width = 58;
        __size.Height = 21;
        SM2.Size = __size;

        this.SM2.TabIndex = 47;
        this.SM2.Text = "SM2";
        this.SM2.UseVisualStyleBackColor = true;
        this.SM2.CheckedChanged += new System.EventHandler(this.SM2_CheckedChanged);

        this.TB8MODO3.AutoSize = true;

        __pt.X = 331;
        __pt.Y = 8;
        TB8MODO3.Location = __pt;

        this.TB8MODO3.Name = "TB8MODO3";

        __size.Width = 56;
        __size.Height = 21;
        TB8MODO3.Size = __size;

        this.TB8MODO3.TabIndex = 48;
        this.TB8MODO3.Text = "TB8";
        this.TB8MODO3.UseVisualStyleBackColor = true;
        this.TB8MODO3.CheckedChanged += new System.EventHandler(this.TB8MODO3_CheckedChanged);

        this.STOP9.AutoCheck = false;
        this.STOP9.AutoSize = true;

        __pt.X = 294;
        __pt.Y = 43;
        STOP9.Location = __pt;

        this.STOP9.Name = "STOP9";

        __size.Width = 18;
        __size.Height = 17;
        STOP9.Size = __size;

        this.STOP9.TabIndex = 49;
        this.STOP9.UseVisualStyleBackColor = true;

        this.label14.AutoSize = true;

        __pt.X = 293;
        __pt.Y = 8;
        label14.Location = __pt;

        this.label14.Name = "label14";

        __size.Width = 16;
        __size.Height = 17;
        label14.Size = __size;

        this.label14.TabIndex = 50;
        this.label14.Text = "1";
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;

        __size.Width = 740;
        __size.Height = 280;
        ClientSize = __size;

        this.Controls.Add(this.label14);
        this.Controls.Add(this.STOP9);
        this.Controls.Add(this.TB8MODO3);
        this.Controls.Add(this.SM2);
        this.Controls.Add(this.label13);
        this.Controls.Add(this.label12);
        this.Controls.Add(this.label11);
        this.Controls.Add(this.label10);
        this.Controls.Add(this.label9);
        this.Controls.Add(this.RI);
        this.Controls.Add(this.TI);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.label8);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.RB0);
        this.Controls.Add(this.RB1);
        this.Controls.Add(this.RB2);
        this.Controls.Add(this.RB3);
        this.Controls.Add(this.RB4);
        this.Controls.Add(this.RB5);
        this.Controls.Add(this.RB6);
        this.Controls.Add(this.RB7);
        this.Controls.Add(this.RB8);
        this.Controls.Add(this.SH0);
        this.Controls.Add(this.SH1);
        this.Controls.Add(this.SH2);
        this.Controls.Add(this.SH3);
        this.Controls.Add(this.SH4);
        this.Controls.Add(this.SH5);
        this.Controls.Add(this.SH6);
        this.Controls.Add(this.SH7);
        this.Controls.Add(this.TB0);
        this.Controls.Add(this.TB1);
        this.Controls.Add(this.TB2);
        this.Controls.Add(this.TB3);
        this.Controls.Add(this.TB4);
        this.Controls.Add(this.TB5);
        this.Controls.Add(this.TB6);
        this.Controls.Add(this.TB7);
        this.Controls.Add(this.TXD);
        this.Controls.Add(this.TB8);
        this.Controls.Add(this.RXD);
        this.Controls.Add(this.SH8);
        this.Controls.Add(this.RXEN);
        this.Controls.Add(this.SMOD);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Name = "SerView";
        this.Text = "SerView";
        this.Load += new System.EventHandler(this.SerView_Load);
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

   private void SerView_Load(object sender, System.EventArgs e)
   {
      // Closing is subscribed here rather than in InitializeComponent, alongside the other hookups
      // that need mic.
      this.Closing += new System.ComponentModel.CancelEventHandler(this.SerView_Closing);
      gc = this.CreateGraphics();
      mic.gcSerView = gc;
      backCol = this.BackColor;
    
      // Paint is hooked up only after gc has been passed to mic, so mic.ShowSerView always has a
      // surface to draw on.
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.SerView_Paint);

      label1.Font = mic.system.fontSansSerif;
      label2.Font = mic.system.fontSansSerif;
      label3.Font = mic.system.fontSansSerif;
      label4.Font = mic.system.fontSansSerif;
      label5.Font = mic.system.fontSansSerif;
      label6.Font = mic.system.fontSansSerif;
      label7.Font = mic.system.fontSansSerif;
      label8.Font = mic.system.fontSansSerif;
      label9.Font = mic.system.fontSansSerif;
      label10.Font = mic.system.fontSansSerif;
      label11.Font = mic.system.fontSansSerif;
      label12.Font = mic.system.fontSansSerif;
      label13.Font = mic.system.fontSansSerif;
      label14.Font = mic.system.fontSansSerif;
   }

   private void SerView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
   {
      // Marks the window as closed on mic.
      mic.serViewIsOpen = false;
   }

   void SerView_Paint (object ob, System.Windows.Forms.PaintEventArgs e)  
   {
      mic.ShowSerView();
   }          
              
   //-------------- Modo
              
   void radioButton1_CheckedChanged(object sender, System.EventArgs e)
   {
      // Unchecking the old button also raises CheckedChanged, so the Checked test leaves only the
      // newly selected button to write SCON.
      if (radioButton1.Checked)
      {
         // Mode lives in the top two bits of SCON. Masking with 0x3F clears them and keeps
         // bits 5..0, so mode 0 is just this clear.
         mic.ram[Micro.SCON] &= 0x3F;
         mic.ShowData();
      }
   }
      
   void radioButton2_CheckedChanged(object sender, System.EventArgs e)
   {
      if (radioButton2.Checked)
      {
         mic.ram[Micro.SCON] &= 0x3F;
         // Clearing the mode bits first keeps the other bits. For example, with SCON at 0x5B, mode
         // 1 gives 0x1B | 0x40 = 0x5B.
         mic.ram[Micro.SCON] |= 0x40;
         mic.ShowData();
      }
   }       			   
        
   void radioButton3_CheckedChanged(object sender, System.EventArgs e)
   {
      if (radioButton3.Checked)
      {
         mic.ram[Micro.SCON] &= 0x3F;
         // With SCON at 0x5B, the mask gives 0x1B and the OR gives 0x9B, which is mode 2.
         mic.ram[Micro.SCON] |= 0x80;
         mic.ShowData();
      }
   }       			   
           
   void radioButton4_CheckedChanged(object sender, System.EventArgs e)
   {
      if (radioButton4.Checked)
      {
         mic.ram[Micro.SCON] &= 0x3F;
         // Setting both top bits, 0xC0, selects mode 3.
         mic.ram[Micro.SCON] |= 0xC0;
         mic.ShowData();
      }
   }       			   
        
   //--------------      
   // SMOD

   void SMOD_CheckedChanged(object sender, System.EventArgs e)
   {
      // Only bit 7 of PCON is touched; the other bits keep their values.
      if(SMOD.Checked)  mic.ram[Micro.PCON] |= 0x80;
      else              mic.ram[Micro.PCON] &= unchecked((byte)(~0x80));
      mic.ShowData();
   }       			
        
   //--------------      
   // RXEN

   void RXEN_CheckedChanged(object sender, System.EventArgs e)
   {
      // ~0x10 is the int -17, and the unchecked cast turns it into the byte 0xEF. The AND then
      // clears bit 4 and keeps bits 7..5 and 3..0.
      if(RXEN.Checked)  mic.ram[Micro.SCON] |= 0x10;
      else              mic.ram[Micro.SCON] &= unchecked((byte)(~0x10));
      mic.ShowData();
   }       			
        
   //--------------      
   // RB8
   
   void RB8_CheckedChanged(object sender, System.EventArgs e)
   {
      // CheckedChanged also fires when code changes Checked, not just on a click. So refreshing
      // these boxes from ram writes the same value straight back.
      if(RB8.Checked)   mic.ram[Micro.SCON] |= 0x04;
      else              mic.ram[Micro.SCON] &= unchecked((byte)(~0x04));
      mic.ShowData();
   }																       
 
   void RB7_CheckedChanged(object sender, System.EventArgs e)
   {
      // RB7..RB0 map bit for bit onto SBUF, from 0x80 down to 0x01. RB8 is bit 2 of SCON
      // instead.
      if(RB7.Checked)   mic.ram[Micro.SBUF] |= 0x80;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x80));
      // Each handler writes ram first and calls mic.ShowData afterwards, so ShowData sees the new
      // value.
      mic.ShowData();
   }       			             
 
   void RB6_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB6.Checked)   mic.ram[Micro.SBUF] |= 0x40;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x40));
      mic.ShowData();
   }       			
 
   void RB5_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB5.Checked)   mic.ram[Micro.SBUF] |= 0x20;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x20));
      mic.ShowData();
   }       			   
 
   void RB4_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB4.Checked)   mic.ram[Micro.SBUF] |= 0x10;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x10));
      mic.ShowData();
   }       			
 
   void RB3_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB3.Checked)   mic.ram[Micro.SBUF] |= 0x08;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x08));
      mic.ShowData();
   }       			
 
   void RB2_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB2.Checked)   mic.ram[Micro.SBUF] |= 0x04;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x04));
      mic.ShowData();
   }       			
 
   void RB1_CheckedChanged(object sender, System.EventArgs e)
   {
      if(RB1.Checked)   mic.ram[Micro.SBUF] |= 0x02;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x02));
      mic.ShowData();
   }       			
 
   void RB0_CheckedChanged(object sender, System.EventArgs e)
   {
      // The lowest SBUF bit, set with 0x01 and cleared with 0xFE.
      if(RB0.Checked)   mic.ram[Micro.SBUF] |= 0x01;
      else              mic.ram[Micro.SBUF] &= unchecked((byte)(~0x01));
      mic.ShowData();
   }       
       
   //--------------      
   // TI
   
   void TI_CheckedChanged(object sender, System.EventArgs e)
   {
      // TI is bit 1 and RI is bit 0 of SCON. SM2 is bit 5, RXEN bit 4 and TB8 bit 3 of the
      // same byte.
      if(TI.Checked)   mic.ram[Micro.SCON] |= 0x02;
      else             mic.ram[Micro.SCON] &= unchecked((byte)(~0x02));
      mic.ShowData();
   }
   
   //--------------      
   // RI
   
   void RI_CheckedChanged(object sender, System.EventArgs e)
   {
      // Clearing RI with 0xFE leaves TI and the other SCON bits unchanged.
      if(RI.Checked)   mic.ram[Micro.SCON] |= 0x01;
      else             mic.ram[Micro.SCON] &= unchecked((byte)(~0x01));
      mic.ShowData();
   }
   
   //--------------      
   // SM2
   
   void SM2_CheckedChanged(object sender, System.EventArgs e)
   {
      if(SM2.Checked)   mic.ram[Micro.SCON] |= 0x20;
      else              mic.ram[Micro.SCON] &= unchecked((byte)(~0x20));
      mic.ShowData();
   }
   
   //--------------      
   // TB8
   
   void TB8MODO3_CheckedChanged(object sender, System.EventArgs e)
   {
      // Unlike the TB8 box, which has AutoCheck false, TB8MODO3 can be clicked. It is the control
      // that sets and clears this SCON bit.
      if(TB8MODO3.Checked)   mic.ram[Micro.SCON] |= 0x08;
      else                   mic.ram[Micro.SCON] &= unchecked((byte)(~0x08));
      mic.ShowData();
   }
    
}
}
