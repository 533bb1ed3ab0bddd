/*
 * Reads bytes from a serial port on a timer and shows them in one of three modes: a rolling text
 * and hex dump, an oscilloscope trace, or a curve-tracer plot of several curves. timer1_Tick
 * drains every pending byte and routes each one by mode. Modes 2 and 3 feed a byte-by-byte frame
 * parser whose position lives in nbyte, and a frame whose additive checksum matches is drawn at
 * once by ShowOscil or ShowTracer. Drawing goes straight onto panel Graphics objects made in
 * DefineElements, so each new trace first erases the previous one by redrawing its segments in
 * white and then restores the grid. The menu handlers set mode together with SelectElements, and
 * the Stop/Start button pauses the display or reopens a port closed after an overflow.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing.Drawing2D;

namespace Prirafen
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Port name and baud rate text from the two-argument constructor; they are read only in
        /// Form1_Load, which parses the rate with Convert.ToInt32.
        /// </summary>
        string serialPortStr;
        string serialBaudStr;
        System.Drawing.Font fontSansSerif;
        System.Drawing.Font fontCourier;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Current display mode, 1 to 3, which picks the branch in timer1_Tick; the menu handlers
        /// always set it together with SelectElements, so the parsing and the visible controls
        /// agree.
        /// </summary>
        int mode;
        private System.Windows.Forms.Label labelTituloChar;
        private System.Windows.Forms.Label labelTituloHex;
        private System.Windows.Forms.Label labelReceived;
        private System.Windows.Forms.Label labelRxHex;
        private System.Windows.Forms.Label labelRxChar;
        private System.Windows.Forms.Panel panelOscil;
        System.Drawing.Graphics gc;
        System.Drawing.Graphics gcPanelOscil;
        Pen penBlack;
        Pen penWhite;
        Pen penWhite3;
        Pen penGreen3;

        /// <summary>
        /// While true, timer1_Tick still reads incoming bytes but drops them, so the port buffer
        /// keeps draining during a pause.
        /// </summary>
        bool stopped;
        int bytesPerSecond;

        /// <summary>
        /// Samples of the previous oscilloscope sweep, kept so ShowOscil can erase that trace by
        /// redrawing it in white; they are refreshed from value only when a sweep wraps.
        /// </summary>
        sbyte[] oldvalue;
        /// <summary>
        /// Samples of the sweep being drawn, indexed by screen position; 256 entries cover the
        /// largest count, since a count byte of 0 means 256.
        /// </summary>
        sbyte[] value;
        /// <summary>
        /// Position of the next byte inside the current frame; it is set to -1 on a rejected byte
        /// or at a frame's end, so the increment after the switch brings it back to 0, the first
        /// header byte.
        /// </summary>
        int nbyte;
        /// <summary>
        /// Set when a frame's checksum matches, and cleared in the same step once the frame is
        /// drawn.
        /// </summary>
        bool haydatos;
        /// <summary>
        /// Samples carried by the current oscilloscope frame, 1 to 256.
        /// </summary>
        int numsamples;
        int oldnumsamples;
        /// <summary>
        /// Samples across the full panel width; the old copy holds the width of the last drawn
        /// frame, so a change clears the panel.
        /// </summary>
        int samplesinscreen;
        int oldsamplesinscreen;
        /// <summary>
        /// Screen index where the next frame's samples go; it advances by numsamples per drawn
        /// frame and wraps to 0 at samplesinscreen.
        /// </summary>
        int currentsample;
        bool ready;
        /// <summary>
        /// check is the received checksum byte; localcheck is the running sum of frame bytes,
        /// compared on its low 8 bits only.
        /// </summary>
        int check;
        int localcheck;
        /// <summary>
        /// Offset in ShowOscil's x positions; timer1_Tick sets it to 1, where it cancels out and
        /// sample k lands at k * xstep.
        /// </summary>
        int xsync;
        int oldxsync;
        private System.Windows.Forms.Panel panelTracer;
        System.Drawing.Graphics gcPanelTracer;
        /// <summary>
        /// Curve count (at most 8) and points per curve (at most 100) of the latest tracer frame;
        /// the old pair holds what was drawn last, for erasing.
        /// </summary>
        int ncurvas;
        int npuntos;
        int oldncurvas;
        int oldnpuntos;
        int icurvas;
        int ipuntos;
        /// <summary>
        /// Value carried in byte 3 of a tracer frame, shown only in the mode label.
        /// </summary>
        int Ib;
        /// <summary>
        /// Raw readings of 0 to 255, indexed [curve, point]; the sizes of 8 by 100 match the limits
        /// the parser checks.
        /// </summary>
        int[,] Ic;
        int[,] Vce;
        /// <summary>
        /// Pixel endpoints of each segment last drawn by ShowTracer, stored at the index of the
        /// segment's end point, so the next call can overdraw them in white.
        /// </summary>
        int[,] oldxi;
        int[,] oldyi;
        int[,] oldxf;
        int[,] oldyf;

        private System.Windows.Forms.Label labelScales;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem modeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textHexToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oscilloscopeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem curveTracerToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label labelOverflow;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Takes the port name and baud rate text, which are applied later when Form1_Load opens
        /// the port.
        /// </summary>
        public Form1(string port, string speed)
        {
            InitializeComponent();
            serialPortStr = port;
            serialBaudStr = speed;
        }
        /// <summary>
        /// Leaves the port strings null, so opening the port in Form1_Load fails, the failure is
        /// reported in a message box, and the timer stays off.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// El método que se llama siempre desde Windows Forms además de formularios.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.serialPort1.ReadBufferSize = 16384;
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.modeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textHexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.oscilloscopeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.curveTracerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.button1 = new System.Windows.Forms.Button();
            this.labelOverflow = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modeToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(532, 26);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // modeToolStripMenuItem
            // 
            this.modeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textHexToolStripMenuItem,
            this.oscilloscopeToolStripMenuItem,
            this.curveTracerToolStripMenuItem});
            this.modeToolStripMenuItem.Name = "modeToolStripMenuItem";
            this.modeToolStripMenuItem.Size = new System.Drawing.Size(56, 22);
            this.modeToolStripMenuItem.Text = "Mode";
            // 
            // textHexToolStripMenuItem
            // 
            this.textHexToolStripMenuItem.Name = "textHexToolStripMenuItem";
            this.textHexToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.textHexToolStripMenuItem.Text = "Text And Hex";
            this.textHexToolStripMenuItem.Click += new System.EventHandler(this.textHexToolStripMenuItem_Click);
            // 
            // oscilloscopeToolStripMenuItem
            // 
            this.oscilloscopeToolStripMenuItem.Name = "oscilloscopeToolStripMenuItem";
            this.oscilloscopeToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.oscilloscopeToolStripMenuItem.Text = "Oscilloscope";
            this.oscilloscopeToolStripMenuItem.Click += new System.EventHandler(this.oscilloscopeToolStripMenuItem_Click);
            // 
            // curveTracerToolStripMenuItem
            // 
            this.curveTracerToolStripMenuItem.Name = "curveTracerToolStripMenuItem";
            this.curveTracerToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.curveTracerToolStripMenuItem.Text = "CurveTracer";
            this.curveTracerToolStripMenuItem.Click += new System.EventHandler(this.curveTracerToolStripMenuItem_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(440, 30);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(60, 25);
            this.button1.TabIndex = 1;
            this.button1.Text = "Stop";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // labelOverflow
            // 
            this.labelOverflow.AutoSize = true;
            this.labelOverflow.Location = new System.Drawing.Point(296, 34);
            this.labelOverflow.Name = "labelOverflow";
            this.labelOverflow.Size = new System.Drawing.Size(0, 17);
            this.labelOverflow.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(532, 360);
            this.Controls.Add(this.labelOverflow);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "Calnoren51 Terminal";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Fonts scaled by the screen's DPI, the mode controls, the sample arrays, the serial port,
        /// and the 100 ms timer that the bytes/sec figure assumes; the window starts in text mode.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            gc = this.CreateGraphics();
            // Scales point sizes by 120 / DPI so text keeps the pixel height it has at 120 DPI,
            // since AutoScaleMode is None; at 96 DPI q is 1.25 and the 7.8 pt font becomes 9.75
            // pt, both about 13 pixels tall.
            float q = (float)(120.0 / gc.DpiY);
            fontSansSerif = new System.Drawing.Font("Microsoft Sans Serif", q * 7.8f, FontStyle.Regular);
            fontCourier = new System.Drawing.Font("Courier New", q * 10.2f, FontStyle.Regular);
            // Must follow the font creation, because the data labels take fontCourier.
            DefineElements();
            value = new sbyte[256];
            oldvalue = new sbyte[256];
            Ic = new int[8, 100];
            Vce = new int[8, 100];
            oldxi = new int[8, 100];
            oldyi = new int[8, 100];
            oldxf = new int[8, 100];
            oldyf = new int[8, 100];
            // A failed open is only reported; the form still loads.
            try
            {
                this.serialPort1.PortName = serialPortStr;
                this.serialPort1.BaudRate = Convert.ToInt32(serialBaudStr);
                this.serialPort1.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot open serial port " + serialPortStr + " at " + serialBaudStr + ": " + ex.Message);
            }
            this.timer1.Interval = 100;
            // Polling runs only when the open succeeded.
            this.timer1.Enabled = this.serialPort1.IsOpen;
            mode = 1;
            SelectElements(1);
        }
        /// <summary>
        /// Creates the pens and the mode-specific labels and panels at run time; the two panels
        /// share one rectangle, and SelectElements keeps at most one of them visible.
        /// </summary>
        private void DefineElements()
        {
            penBlack = new System.Drawing.Pen(System.Drawing.Color.Black);
            penWhite = new System.Drawing.Pen(System.Drawing.Color.White);
            // The 3-pixel white pen erases 3-pixel green traces by drawing the same segments over
            // them.
            penWhite3 = new System.Drawing.Pen(System.Drawing.Color.White, 3);
            penGreen3 = new System.Drawing.Pen(System.Drawing.Color.Green, 3);

            this.labelTituloChar = new System.Windows.Forms.Label();
            this.labelTituloChar.AutoSize = true;
            this.labelTituloChar.Location = new System.Drawing.Point(20, 74);
            this.labelTituloChar.Name = "labelTituloChar";
            this.labelTituloChar.Text = "Text";
            this.Controls.Add(this.labelTituloChar);

            this.labelTituloHex = new System.Windows.Forms.Label();
            this.labelTituloHex.AutoSize = true;
            this.labelTituloHex.Location = new System.Drawing.Point(210, 74);
            this.labelTituloHex.Name = "labelTituloHex";
            this.labelTituloHex.Text = "Hex";
            this.Controls.Add(this.labelTituloHex);

            this.labelReceived = new System.Windows.Forms.Label();
            this.labelReceived.AutoSize = true;
            this.labelReceived.Location = new System.Drawing.Point(20, 40);
            this.labelReceived.Name = "labelReceived";
            this.labelReceived.Text = "Mode: Text And Hex";
            this.Controls.Add(this.labelReceived);

            this.labelRxHex = new System.Windows.Forms.Label();
            this.labelRxHex.AutoSize = false;
            this.labelRxHex.Size = new System.Drawing.Size(300, 200);
            this.labelRxHex.Location = new System.Drawing.Point(210, 100);
            this.labelRxHex.Name = "labelRxHex";
            this.labelRxHex.Text = "";
            this.labelRxHex.BackColor = System.Drawing.Color.White;
            this.labelRxHex.Font = fontCourier;
            this.Controls.Add(this.labelRxHex);

            this.labelRxChar = new System.Windows.Forms.Label();
            this.labelRxChar.AutoSize = false;
            this.labelRxChar.Size = new System.Drawing.Size(110, 200);
            this.labelRxChar.Location = new System.Drawing.Point(20, 100);
            this.labelRxChar.Name = "labelRxChar";
            this.labelRxChar.Text = "";
            this.labelRxChar.BackColor = System.Drawing.Color.White;
            this.labelRxChar.Font = fontCourier;
            this.Controls.Add(this.labelRxChar);

            this.panelOscil = new System.Windows.Forms.Panel();
            this.panelOscil.Size = new System.Drawing.Size(514, 258);
            this.panelOscil.Location = new System.Drawing.Point(9, 65);
            this.panelOscil.Name = "panelOscil";
            this.panelOscil.BackColor = System.Drawing.Color.White;
            this.Controls.Add(panelOscil);
            // The Graphics is taken once and reused for every frame; what appears on the panel is
            // only what the direct draw calls put there.
            this.gcPanelOscil = this.panelOscil.CreateGraphics();
            this.gcPanelOscil.InterpolationMode = InterpolationMode.Low;

            this.panelTracer = new System.Windows.Forms.Panel();
            this.panelTracer.Size = new System.Drawing.Size(514, 258);
            this.panelTracer.Location = new System.Drawing.Point(9, 65);
            this.panelTracer.Name = "panelTracer";
            this.panelTracer.BackColor = System.Drawing.Color.White;
            this.Controls.Add(panelTracer);
            this.gcPanelTracer = this.panelTracer.CreateGraphics();
            this.gcPanelTracer.InterpolationMode = InterpolationMode.Low;

            // Scale legend for the curve tracer, shown only in mode 3.
            this.labelScales = new System.Windows.Forms.Label();
            this.labelScales.AutoSize = true;
            this.labelScales.Location = new System.Drawing.Point(20, 330);
            this.labelScales.Name = "labelScales";
            this.labelScales.Text = "Y: Ic (1mA/div)       X: Vce (1V/div)";
            this.labelScales.BackColor = System.Drawing.Color.White;
            this.labelScales.Font = fontCourier;
            this.Controls.Add(this.labelScales);
            this.labelScales.Visible = false;
        }
        /// <summary>
        /// Shows the controls of mode 1 (text/hex), 2 (oscilloscope) or 3 (curve tracer) and hides
        /// the rest. Any other value changes no control.
        /// </summary>
        private void SelectElements(int m)
        {
            // A frame of the mode left behind is dropped, so the new mode starts at a header.
            nbyte = 0;

            if (m == 1)
            {
                this.panelOscil.Visible     = false;
                this.panelTracer.Visible    = false;
                this.labelScales.Visible    = false;
                this.labelTituloChar.Visible= true;
                this.labelTituloHex.Visible = true;
                this.labelReceived.Text     = "Mode: Text And Hex";
                this.labelRxHex.Visible     = true;
                this.labelRxChar.Visible    = true;
            }
            else if (m == 2)
            {
                this.labelTituloChar.Visible= false;
                this.labelTituloHex.Visible = false;
                this.labelRxHex.Visible     = false;
                this.labelRxChar.Visible    = false;
                this.panelTracer.Visible    = false;
                this.labelScales.Visible    = false;
                this.labelReceived.Text     = "Mode: Ocilloscope";
                this.panelOscil.Visible     = true;
                // The grid is redrawn on every switch because panel content comes only from direct
                // draw calls.
                DrawGridOscil();
                this.panelOscil.Show();
            }
            else if (m == 3)
            {
                this.labelTituloChar.Visible= false;
                this.labelTituloHex.Visible = false;
                this.labelRxHex.Visible     = false;
                this.labelRxChar.Visible    = false;
                this.panelOscil.Visible     = false;
                this.labelReceived.Text     = "Mode: Curve Tracer";
                this.panelTracer.Visible    = true;
                DrawGridTracer();
                this.panelTracer.Show();
                this.labelScales.Visible    = true;
            }
        }
        /// <summary>
        /// Draws 10 by 8 divisions over the 512 by 256 trace area: the last vertical line lands at
        /// 10 * 51.1 + 1 = 512 and the last horizontal at (int)(8 * 31.9 + 1) = 256. It is also
        /// called after each white erase, which can cut through grid lines.
        /// </summary>
        private void DrawGridOscil()
        {
            int i;
            for (i = 0; i <= 10; i++)
            {
                int x = (int)(i * 51.1 + 1);
                this.gcPanelOscil.DrawLine(this.penBlack, x, 1, x, 256);
            }
            for (i = 0; i <= 8; i++)
            {
                int y = (int)(i * 31.9 + 1);
                this.gcPanelOscil.DrawLine(this.penBlack, 1, y, 511, y);
            }
        }
        /// <summary>
        /// Draws 5 by 5 divisions: the last lines land at (int)(5 * 102.3 + 1) = 512 and (int)(5 *
        /// 51.1 + 1) = 256.
        /// </summary>
        private void DrawGridTracer()
        {
            int i;
            for (i = 0; i <= 5; i++)
            {
                int x = (int)(i * 102.3 + 1);
                this.gcPanelTracer.DrawLine(this.penBlack, x, 1, x, 256);
            }
            for (i = 0; i <= 5; i++)
            {
                int y = (int)(i * 51.1 + 1);
                this.gcPanelTracer.DrawLine(this.penBlack, 1, y, 511, y);
            }
        }
        /// <summary>
        /// Draws one frame of numsamples samples starting at currentsample: first the link from the
        /// previous frame, then the old sweep's segments over the same span in white, then the
        /// grid, then the new segments in green. Sample values map to y = 128 - v, so -128..127
        /// spans 256 down to 1, with 0 at mid-height.
        /// </summary>
        private void ShowOscil()
        {
            int i;
            float x, xstep;
            double xsample;
            int xs, j, xs1, x1, y1, x2, y2;
            int lastsample = samplesinscreen;
            // Spreads the screen's samples over 512 pixels; with 256 samples xstep is 512 / 255,
            // about 2.008, so sample 64 lands at (int)(64 * 2.008 + 0.5) = 129.
            xstep = (float)(512.0 / (lastsample - 1));
            // A new screen width means the old positions no longer match, so the panel is wiped
            // instead of being erased segment by segment.
            if (lastsample != oldsamplesinscreen)
            {
                this.gcPanelOscil.Clear(System.Drawing.Color.White);
                DrawGridOscil();
                oldsamplesinscreen = samplesinscreen;
            }
            // Links the last sample of the previous frame to the first of this one, erasing the
            // old sweep's link in white before drawing the new one.
            if (currentsample > 0)
            {
                xs = currentsample - 1;
                x = (float)xs;
                int y = oldvalue[xs];
                x1 = (int)(((x + 1.0) * xstep) + 0.5);
                xs1 = (int)(((double)x * xstep) + 0.5);
                this.gcPanelOscil.DrawLine(this.penWhite3, xs1, (int)(128 - y * 1.0 + 0.5), x1, (int)(128 - oldvalue[xs + 1] * 1.0 + 0.5));
                this.gcPanelOscil.DrawLine(this.penGreen3, xs1, (int)(128 - value[xs] * 1.0 + 0.5), x1, (int)(128 - value[xs + 1] * 1.0 + 0.5));
            }
            // With xsync at 1 the x offset is zero, so segment i runs from sample currentsample +
            // i to the next one; the loop covers numsamples - 1 segments.
            for (i = 0; i < (numsamples - 1); i++)
            {
                j = i + 1;
                x = (float)(j + oldxsync - 2);
                xsample = currentsample + (double)x;
                x1 = (int)(xstep * xsample + 0.5);
                y1 = (int)(128 - oldvalue[currentsample + i] * 1.0 + 0.5);
                x2 = (int)((xsample + 1) * xstep + 0.5);
                y2 = (int)(128 - oldvalue[currentsample + j] * 1.0 + 0.5);
                this.gcPanelOscil.DrawLine(this.penWhite3, x1, y1, x2, y2);
            }
            // Restores the grid lines the white erase drew over, before the green trace goes on
            // top.
            DrawGridOscil();
            for (i = 0; i < (numsamples - 1); i++)
            {
                j = i + 1;
                x = (float)(j + xsync - 2);
                xsample = currentsample + (double)x;
                x1 = (int)(xstep * xsample + 0.5);
                y1 = (int)(128 - value[currentsample + i] * 1.0 + 0.5);
                x2 = (int)((xsample + 1) * xstep + 0.5);
                y2 = (int)(128 - value[currentsample + j] * 1.0 + 0.5);
                this.gcPanelOscil.DrawLine(this.penGreen3, x1, y1, x2, y2);
            }
            oldxsync = xsync;
            currentsample = currentsample + numsamples;
            // At the end of a sweep, the finished samples become the old sweep that the next pass
            // erases.
            if (currentsample >= samplesinscreen)
            {
                currentsample = 0;
                for (i = 0; i < samplesinscreen; i++)
                {
                    oldvalue[i] = value[i];
                }
            }
        }
        /// <summary>
        /// Erases the curves of the previous frame, restores the grid and draws each curve as
        /// connected segments, then shows Ib in the mode label. Vce is doubled for x, so 0..255
        /// spans 0..510, and y = 256 - Ic; for example, the point Vce 100, Ic 56 is drawn at (200,
        /// 200).
        /// </summary>
        private void ShowTracer()
        {
            int i, j, x1, y1, x2, y2;
            // The erase uses the counts of the curves drawn last; ncurvas and npuntos are already
            // the new frame's.
            if (oldncurvas > 0)
            {
                for (i = 0; i < oldncurvas; i++)
                {
                    if (oldnpuntos > 1)
                    {
                        for (j = 1; j < oldnpuntos; j++)
                        {
                            this.gcPanelTracer.DrawLine(this.penWhite3, oldxi[i, j], oldyi[i, j], oldxf[i, j], oldyf[i, j]);
                        }
                    }
                }
            }
            DrawGridTracer();
            if (ncurvas > 0)
            {
                for (i = 0; i < ncurvas; i++)
                {
                    if (npuntos > 1)
                    {
                        for (j = 1; j < npuntos; j++)
                        {
                            x1 = Vce[i, j - 1] << 1;
                            y1 = 256 - Ic[i, j - 1];
                            x2 = Vce[i, j] << 1;
                            y2 = 256 - Ic[i, j];
                            // Each segment's endpoints are kept for the next frame's erase.
                            oldxi[i, j] = x1;
                            oldyi[i, j] = y1;
                            oldxf[i, j] = x2;
                            oldyf[i, j] = y2;
                            this.gcPanelTracer.DrawLine(this.penGreen3, x1, y1, x2, y2);
                        }
                    }
                }
            }
            oldncurvas = ncurvas;
            oldnpuntos = npuntos;
            this.labelReceived.Text = String.Format("Mode: Curve Tracer  (delta Ib= {0:d} uA)", Ib);
        }
        /// <summary>
        /// Reads every pending byte in one tick and hands each to the current mode's handler, so
        /// parsing, checksums and drawing all run on the UI thread inside the tick.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // For example, 120 pending bytes show as 1200 bytes/sec.
            bytesPerSecond = this.serialPort1.BytesToRead * 10;
            if (this.serialPort1.BytesToRead > 0)
            {
                do
                {
                    this.labelOverflow.Text = String.Format("{0:d} bytes/sec", bytesPerSecond);
                    // More than 300 pending bytes discards the input, closes the port and stops
                    // the timer; the Start button reopens the port.
                    if (this.serialPort1.BytesToRead > 300)
                    {
                        this.serialPort1.DiscardInBuffer();
                        this.serialPort1.Close();
                        this.timer1.Enabled = false;
                        stopped = true;
                        this.button1.Text = "Start";
                        this.labelOverflow.Text = "Comm OverFlow";
                        break;
                    }
                    int m = this.serialPort1.ReadByte();
                    // Bytes read while stopped are consumed and dropped, never parsed.
                    if (stopped == false)
                    {
                        switch (mode)
                        {
                            case 1:
                                // Each byte adds three characters to the hex label and one to the
                                // text label.
                                this.labelRxHex.Text += String.Format("{0:X2} ", m);
                                if ((m >= 32) && (m < 127))
                                {
                                    this.labelRxChar.Text += (char)m;
                                }
                                else
                                {
                                    this.labelRxChar.Text += " ";
                                }
                                // Past 300 hex characters (100 bytes), the oldest 10 bytes are cut
                                // from both labels, 30 hex characters and 10 text characters, so
                                // the two views stay in step.
                                if (this.labelRxHex.Text.Length > 300)
                                {
                                    this.labelRxHex.Text = this.labelRxHex.Text.Substring(30);
                                    this.labelRxChar.Text = this.labelRxChar.Text.Substring(10);
                                }
                                break;
                            // Oscilloscope frame: three fixed header bytes, the screen width in
                            // samples, the sample count, the samples as signed bytes, then a
                            // checksum equal to the low 8 bits of the sum from the width byte
                            // through the last sample. For example, width 4, count 2 and samples 1
                            // and 2 make an 8-byte frame with checksum 9.
                            case 2:
                                if (ready == true) ready = false;
                                switch (nbyte)
                                {
                                    case 0:
                                        // A header mismatch restarts the parse; the mismatching
                                        // byte itself is not rechecked as a first header byte.
                                        if (m != 0x53)
                                        {
                                            nbyte = -1;
                                        }
                                        break;
                                    case 1:
                                        if (m != 0x43)
                                        {
                                            nbyte = -1;
                                        }
                                        break;
                                    case 2:
                                        if (m != 0x50)
                                        {
                                            nbyte = -1;
                                        }
                                        break;
                                    case 3:
                                        samplesinscreen = m;
                                        // A zero byte stands for 256, as it does for the sample
                                        // count below.
                                        if (m == 0) samplesinscreen = 256;
                                        // A new width restarts the sweep at the left edge.
                                        if (samplesinscreen != oldsamplesinscreen)
                                        {
                                            currentsample = 0;
                                        }
                                        // Clearing here, before the add after the switch, makes
                                        // the sum start with this width byte.
                                        localcheck = 0;
                                        break;
                                    case 4:
                                        numsamples = m;
                                        if (m == 0) numsamples = 256;
                                        // A frame whose samples would run past the 256-entry
                                        // buffers is dropped; for example, currentsample 200 with
                                        // 100 samples reaches 300.
                                        if ((samplesinscreen > value.Length) || (samplesinscreen > oldvalue.Length) ||
                                            (currentsample + numsamples > value.Length) ||
                                            (currentsample + numsamples > oldvalue.Length))
                                        {
                                            nbyte = -1;
                                        }
                                        break;
                                    default:
                                        // The checksum sits right after the last sample: with 2
                                        // samples, bytes 5 and 6 are samples and byte 7 is the
                                        // checksum.
                                        if (nbyte == (numsamples + 5))
                                        {
                                            check = m & 0x000000FF;
                                            localcheck = localcheck & 0x000000FF;
                                            if (check == localcheck) haydatos = true;
                                            // The frame ends here whether the checksum matched or
                                            // not; a mismatch only means nothing is drawn.
                                            nbyte = -1;
                                        }
                                        else
                                        {
                                            // Sample k of the frame goes to screen position
                                            // currentsample + k.
                                            value[currentsample + nbyte - 5] = (sbyte)m;
                                        }
                                        break;
                                }
                                // Every byte is summed, including the header and checksum bytes,
                                // but the reset at byte 3 discards whatever was summed before it.
                                localcheck = (m & 0x000000FF) + localcheck;
                                nbyte += 1;
                                if (haydatos == true)
                                {
                                    haydatos = false;
                                    xsync = 1;
                                    ShowOscil();
                                    ready = true;
                                }
                                break;
                            // Curve tracer frame: three fixed header bytes, Ib, the curve count,
                            // the points per curve, then a Vce byte and an Ic byte for each curve
                            // and point, then a checksum over the bytes from Ib through the last
                            // data byte.
                            case 3:
                                if (ready == true) ready = false;
                                switch (nbyte)
                                {
                                    case 0:
                                        if (m != 0x54)
                                        {
                                            nbyte = -1;
                                        };
                                        break;
                                    case 1:
                                        if (m != 0x52)
                                        {
                                            nbyte = -1;
                                        };
                                        break;
                                    case 2:
                                        if (m != 0x41)
                                        {
                                            nbyte = -1;
                                        }
                                        break;
                                    case 3:
                                        Ib = m;
                                        localcheck = 0;
                                        break;
                                    case 4:
                                        ncurvas = m;
                                        // Counts above the array sizes drop the frame, here and
                                        // for the point count below; the count is stored before
                                        // the check.
                                        if (m > 8) nbyte = -1;
                                        break;
                                    case 5:
                                        npuntos = m;
                                        if (m > 100) nbyte = -1;
                                        break;
                                    default:
                                        // Payload bytes start at 6 and come in pairs, so the
                                        // checksum sits at 2 * curves * points + 6; with zero
                                        // curves or points it comes at byte 6, and the division
                                        // below is never reached.
                                        if (nbyte == ((ncurvas * npuntos * 2) + 6))
                                        {
                                            check = m & 0x000000FF;
                                            localcheck = localcheck & 0x000000FF;
                                            if (check == localcheck) haydatos = true;
                                            nbyte = -1;
                                        }
                                        else
                                        {
                                            // With 3 points per curve, byte 12 gives z 6, curve 1
                                            // and point 0, and as an even byte it is Vce; byte 13
                                            // gives z 7, curve 7 / 6 = 1 and point 3 % 3 = 0, and
                                            // as an odd byte it is Ic.
                                            int z = nbyte - 6;
                                            icurvas = z / (npuntos * 2);
                                            ipuntos = (z / 2) % npuntos;
                                            if ((nbyte & 0x01) != 0)
                                            {
                                                Ic[icurvas, ipuntos] = m & 0x000000ff;
                                            }
                                            else
                                            {
                                                Vce[icurvas, ipuntos] = m & 0x000000ff;
                                            }
                                        }
                                        break;
                                }
                                localcheck = (m & 0x000000FF) + localcheck;
                                nbyte += 1;
                                if (haydatos == true)
                                {
                                    haydatos = false;
                                    ShowTracer();
                                }
                                break;
                        }
                    }
                } while (this.serialPort1.BytesToRead > 0);
            }
            bytesPerSecond = 0;
        }

        /// <summary>
        /// Switches to text mode; SelectElements also drops any partial frame.
        /// </summary>
        private void textHexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mode = 1;
            SelectElements(1);
        }

        private void oscilloscopeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mode = 2;
            SelectElements(2);
        }

        private void curveTracerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mode = 3;
            SelectElements(3);
        }

        /// <summary>
        /// Start clears the pause, restarts the timer and reopens the port if the overflow path
        /// closed it; Stop only sets the flag, so the timer keeps draining and dropping bytes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (stopped == true)
            {
                stopped = false;
                this.timer1.Enabled = true;
                if (this.serialPort1.IsOpen == false) this.serialPort1.Open();
                this.labelOverflow.Text = "";
                button1.Text = "Stop";
            }
            else
            {
                stopped = true;
                this.button1.Text = "Start";
            }
        }
    }
}
