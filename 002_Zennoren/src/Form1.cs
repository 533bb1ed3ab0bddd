/*
 * Displays a recorded logic trace. Form1_Load reads a binary log of time-stamped node states and
 * an optional text .nod file that names nodes and groups them into buses and serial frames. Paint,
 * mouse, key, button and scroll handlers then redraw a ten-division time window over the trace.
 * The log is read on demand through the shared fs/br pair: FindMark positions indice near a time,
 * MarkLoad decodes one mark into nodeCurrentStatus, and MarkGoAhead steps to the next mark while
 * keeping the previous states in nodeLatestStatus. From those two sets of states the code derives
 * edges, bus values and serial frame bytes. Display rows map to signal ids through orden and
 * posic, and a per-node 0/1/don't-care pattern drives FindPattern's search.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Zennoren
{
	public partial class Form1 : Form
	{
		private Button button1;

		private Button button2;

		private Button button3;

		private Panel panNames;

		private VScrollBar vScrollBar1;

		private HScrollBar hScrollBar1;

		/// <summary>
		/// Log file path passed to Form1(string); Form1_Load opens it and derives the .nod path
		/// from it.
		/// </summary>
		public string param;

		public string logFileName;

		/// <summary>
		/// Stays open for the form's lifetime; every mark read seeks it, and DisposeComponents
		/// closes it.
		/// </summary>
		public FileStream fs;

		/// <summary>
		/// Reads over fs, so its doubles and bytes come from whatever position fs.Seek last set.
		/// </summary>
		public BinaryReader br;

		public int logFileLength;

		public bool badLogFile;

		public string nodFileName;

		public StreamReader srnodes;

		public bool badNodFile;

		public int nodeCount;

		/// <summary>
		/// States of each logged node at mark indice, decoded MSB first from the mark's status
		/// bytes.
		/// </summary>
		public bool[] nodeCurrentStatus;

		/// <summary>
		/// States at the mark before indice; true here and false in nodeCurrentStatus means the
		/// node fell between the two marks.
		/// </summary>
		public bool[] nodeLatestStatus;

		public int busCount;

		/// <summary>
		/// Bus values built from nodeCurrentStatus; bit n comes from node busNodeNumber[bus, n].
		/// </summary>
		public int[] currentBusVal;

		/// <summary>
		/// Same bus values built from nodeLatestStatus, the previous mark.
		/// </summary>
		public int[] latestBusVal;

		public int[] busBitCount;

		/// <summary>
		/// Node index (node number minus 2) for each of up to 16 bits of each of up to 40 buses.
		/// </summary>
		public int[,] busNodeNumber;

		public int frameCount;

		/// <summary>
		/// Byte being assembled for each serial frame; bits are shifted in LSB first.
		/// </summary>
		public int[] frameVal;

		/// <summary>
		/// Last completed byte of each frame; 256 is added when its stop bit was read low.
		/// </summary>
		public int[] frameValCopy;

		public int[] frameNode;

		/// <summary>
		/// Microseconds per bit, 1000000 / baud; 9600 baud gives about 104.17.
		/// </summary>
		public double[] frameBitTime;

		/// <summary>
		/// Receive state per frame: 0 waits for a start edge, 1 checks the start bit, 2 to 9 take
		/// the eight data bits, 10 checks the stop bit.
		/// </summary>
		public int[] frameRxBit;

		public int[] frameRxByte;

		public int[] frameLatestRxByte;

		public bool[] frameAvailable;

		/// <summary>
		/// Time of the next mid-bit sample for each frame decoder.
		/// </summary>
		public double[] frameNextSampleTime;

		public double[] frameStartTime;

		public double[] frameStartTimeCopy;

		public double[] frameStopTime;

		/// <summary>
		/// Status bytes per mark, one bit per node rounded up to whole bytes: 10 nodes need 2.
		/// </summary>
		public int nodeBlockSize;

		/// <summary>
		/// Bytes per mark: an 8-byte time followed by nodeBlockSize status bytes.
		/// </summary>
		public int markSize;

		public int markCount;

		/// <summary>
		/// Entries in markTime, one per 1000 marks, capped at 1000.
		/// </summary>
		public int tabCount;

		/// <summary>
		/// Times of marks 0, 1000, 2000 and so on; FindMark uses them to jump to the right block of
		/// 1000 marks.
		/// </summary>
		public double[] markTime;

		/// <summary>
		/// Index of the mark being read; its time sits at byte 42 + markSize * indice.
		/// </summary>
		public int indice;

		public double time;

		public double firstTime;

		public double lastTime;

		/// <summary>
		/// Display row to signal id: 0..199 nodes, 200..239 buses, 240..249 frames, 255 for an
		/// unused row.
		/// </summary>
		public int[] orden;

		/// <summary>
		/// Inverse of orden: signal id to display row, 255 while unplaced.
		/// </summary>
		public int[] posic;

		public string[] nodeNames;

		/// <summary>
		/// Search level for each node: 0 low, 1 high, 2 don't care.
		/// </summary>
		public int[] pattern;

		/// <summary>
		/// Time under the cursor line; UpdateViewer and UpdateAll keep it inside the shown window.
		/// </summary>
		public double cursorTime;

		/// <summary>
		/// Reference time set with Shift-click and cleared to 0 with Control-click.
		/// </summary>
		public double refTime;

		/// <summary>
		/// Left edge of the window, counted in divisions from the trace start; the window spans ten
		/// divisions of zoo[zoom] microseconds.
		/// </summary>
		public int cursor;

		/// <summary>
		/// First display row shown; 16 rows are visible at a time.
		/// </summary>
		public int cy;

		/// <summary>
		/// Index into zoo; a smaller index means a narrower division and a closer view.
		/// </summary>
		public int zoom;

		public int[] zoo;

		public int[] ixfbus;

		public int ixiold;

		/// <summary>
		/// Bus whose editor window is open, or -1; ModifyPattern opens an editor only while this is
		/// -1.
		/// </summary>
		public int busBeingEdited;

		public FormAux formAux1;

		public CheckBox[] cb;

		public Label[] nb;

		public Label[] labTRel;

		public Label[] labTAbs;

		public double first;

		public double last;

		public double ti;

		public double tf;

		public int numnod;

		public int cursormax;

		/// <summary>
		/// Widest zoom index needed; at this index the whole trace fits in ten divisions.
		/// </summary>
		public int zoomlimit;

		public double zoolimit;

		public int firstdrag;

		public int dragx;

		public int dragy;

		public double ix;

		public double iy;

		public int lastcur;

		public int oldcur;

		public double lasttimecur;

		public double oldtimecur;

		public int pospat;

		public int nodpat;

		public int signalCount;

		/// <summary>
		/// Rows the vertical scroll can reach: nodeCount plus the buses and frames read from the
		/// node file.
		/// </summary>
		public int shownSignalCount;

		/// <summary>
		/// Graphics created once in Form1_Load and used by the drawing methods in place of the
		/// Paint event's Graphics.
		/// </summary>
		public Graphics gc;

		public bool stopDrawing;

		public bool initialDrawing;

		public bool stopFindingPattern;

		/// <summary>
		/// Sixteen reused labels per column, one for each visible row; their text is refilled from
		/// orden starting at cy.
		/// </summary>
		public Label[] labNodeNames;

		public Label[] labNodeNumbers;

		public Label[] labNodePatterns;

		public Pen penBackColor;

		public Pen penBackColor1;

		public Pen penBlue;

		public Pen penRed;

		public Pen penBlack;

		public Pen penOrange;

		public Pen penGreen;

		public Pen penGray;

		public Pen pen;

		public SolidBrush brush;

		public SolidBrush brushBlack;

		public SolidBrush brushRed;

		public Font fontCourier;

		private Panel panNumbers;

		private Panel panPatterns;

		private Button button4;

		private Button button5;

		private Button button6;

		private Button button7;

		private Label labCursor;

		public Container components;

		/// <summary>
		/// If building the controls throws, the form is disposed before the exception propagates.
		/// </summary>
		public Form1(string str)
		{
			try
			{
				this.InitializeComponent();
				this.param = str;
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public Form1()
		{
			try
			{
				this.InitializeComponent();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Called from Dispose(true); besides disposing the designer container it closes the log
		/// stream opened in Form1_Load.
		/// </summary>
		private void DisposeComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
			if (this.fs != null)
			{
				this.fs.Close();
			}
		}

		/// <summary>
		/// Lays out and wires the fixed controls; Form1_Load later resizes and moves several of
		/// them and adds the per-row labels.
		/// </summary>
		public void InitializeComponent()
		{
			this.button1 = new Button();
			this.button2 = new Button();
			this.button3 = new Button();
			this.panNames = new Panel();
			this.vScrollBar1 = new VScrollBar();
			this.hScrollBar1 = new HScrollBar();
			this.panNumbers = new Panel();
			this.panPatterns = new Panel();
			this.button4 = new Button();
			this.button5 = new Button();
			this.button6 = new Button();
			this.button7 = new Button();
			base.SuspendLayout();
			this.button1.Location = new Point(13, 12);
			this.button1.Name = "button1";
			this.button1.Size = new Size(79, 26);
			this.button1.TabIndex = 0;
			this.button1.Text = "Zoom In";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += this.button1_Click;
			this.button2.Location = new Point(98, 13);
			this.button2.Name = "button2";
			this.button2.Size = new Size(79, 26);
			this.button2.TabIndex = 1;
			this.button2.Text = "Zoom Out";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += this.button2_Click;
			this.button3.Location = new Point(183, 13);
			this.button3.Name = "button3";
			this.button3.Size = new Size(79, 26);
			this.button3.TabIndex = 2;
			this.button3.Text = "Find Patt";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += this.button3_Click;
			this.panNames.Location = new Point(13, 104);
			this.panNames.Name = "panNames";
			this.panNames.Size = new Size(99, 326);
			this.panNames.TabIndex = 3;
			this.vScrollBar1.Location = new Point(785, 104);
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.Size = new Size(21, 326);
			this.vScrollBar1.TabIndex = 4;
			this.vScrollBar1.Scroll += new ScrollEventHandler(this.vScrollBar1_Scroll);
			this.hScrollBar1.Location = new Point(234, 52);
			this.hScrollBar1.Name = "hScrollBar1";
			this.hScrollBar1.Size = new Size(539, 21);
			this.hScrollBar1.TabIndex = 5;
			this.hScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
			this.panNumbers.Location = new Point(118, 104);
			this.panNumbers.Name = "panNumbers";
			this.panNumbers.Size = new Size(41, 326);
			this.panNumbers.TabIndex = 13;
			this.panPatterns.Location = new Point(165, 104);
			this.panPatterns.Name = "panPatterns";
			this.panPatterns.Size = new Size(38, 326);
			this.panPatterns.TabIndex = 14;
			this.button4.Location = new Point(469, 12);
			this.button4.Name = "button4";
			this.button4.Size = new Size(44, 26);
			this.button4.TabIndex = 15;
			this.button4.Text = "<<";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += this.button4_Click;
			this.button5.Location = new Point(528, 12);
			this.button5.Name = "button5";
			this.button5.Size = new Size(44, 26);
			this.button5.TabIndex = 16;
			this.button5.Text = "<";
			this.button5.UseVisualStyleBackColor = true;
			this.button5.Click += this.button5_Click;
			this.button6.Location = new Point(593, 12);
			this.button6.Name = "button6";
			this.button6.Size = new Size(44, 26);
			this.button6.TabIndex = 17;
			this.button6.Text = ">";
			this.button6.UseVisualStyleBackColor = true;
			this.button6.Click += this.button6_Click;
			this.button7.Location = new Point(652, 12);
			this.button7.Name = "button7";
			this.button7.Size = new Size(44, 26);
			this.button7.TabIndex = 18;
			this.button7.Text = ">>";
			this.button7.UseVisualStyleBackColor = true;
			this.button7.Click += this.button7_Click;
			this.AutoScaleMode = AutoScaleMode.None;
			base.AutoValidate = AutoValidate.EnablePreventFocusChange;
			base.ClientSize = new Size(842, 640);
			base.Controls.Add(this.button7);
			base.Controls.Add(this.button6);
			base.Controls.Add(this.button5);
			base.Controls.Add(this.button4);
			base.Controls.Add(this.panPatterns);
			base.Controls.Add(this.panNumbers);
			base.Controls.Add(this.hScrollBar1);
			base.Controls.Add(this.vScrollBar1);
			base.Controls.Add(this.panNames);
			base.Controls.Add(this.button3);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.KeyPreview = true;
			this.Name = "Form1";
			this.Text = "Calnoren51: Logic Analyzer";
			base.Load += new EventHandler(this.Form1_Load);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Opens the log and builds the mark time table, allocates the state arrays, lays out the
		/// label grid and parses the node file. It then sets the zoom and scroll limits and
		/// attaches the mouse, paint and key handlers last, so they never run before setup is done.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			int buses = 0;
			int frames = 0;
			base.Size = new Size(1035, 680);
			this.logFileName = this.param;
			this.nodFileName = Path.ChangeExtension(this.logFileName, "nod");
			this.Text = "Logic Analyzer:  " + this.logFileName;
			this.badLogFile = false;
			if (File.Exists(this.logFileName))
			{
				this.fs = File.OpenRead(this.logFileName);
				this.br = new BinaryReader(this.fs);
				this.logFileLength = (int)this.fs.Length;
				// Fewer than 50 bytes cannot hold the 42 header bytes plus one mark's 8-byte time.
				if (this.logFileLength < 50)
				{
					this.badLogFile = true;
				}
				else
				{
					// Byte 41 holds the node count, and the first mark's time follows directly at
					// byte 42.
					this.fs.Seek(41L, SeekOrigin.Begin);
					this.nodeCount = this.fs.ReadByte();
					this.nodeBlockSize = (this.nodeCount + 7) / 8;
					this.markSize = this.nodeBlockSize + 8;
					this.firstTime = this.br.ReadDouble();
					// The last mark begins markSize bytes before the end of the file, with its
					// time first.
					this.fs.Seek(-this.markSize, SeekOrigin.End);
					this.lastTime = this.br.ReadDouble();
					// Marks start at byte 42; a file of 42 + n * markSize bytes gives (n *
					// markSize - 8) / markSize + 1 = n.
					this.markCount = (this.logFileLength - 50) / this.markSize + 1;
					// Integer division: fewer than 1000 marks leave tabCount 0 and markTime empty,
					// and FindMark then scans from mark 0.
					this.tabCount = this.markCount / 1000;
					if (this.tabCount > 1000)
					{
						this.tabCount = 1000;
					}
					this.markTime = new double[this.tabCount];
					this.fs.Seek(42L, SeekOrigin.Begin);
					for (int entry = 0; entry < this.tabCount; entry++)
					{
						this.markTime[entry] = this.br.ReadDouble();
						// Reading a time leaves the stream 8 bytes into a mark, so skipping
						// markSize * 1000 - 8 lands on the time of the mark 1000 further on.
						this.fs.Seek(this.markSize * 1000 - 8, SeekOrigin.Current);
					}
				}
				// Sized for the largest ids: 256 node states, 40 buses of up to 16 bits, and 10
				// frame decoders.
				this.nodeCurrentStatus = new bool[256];
				this.nodeLatestStatus = new bool[256];
				this.currentBusVal = new int[40];
				this.latestBusVal = new int[40];
				this.frameVal = new int[10];
				this.frameValCopy = new int[10];
				this.frameNode = new int[10];
				this.frameBitTime = new double[10];
				this.frameRxBit = new int[10];
				this.frameRxByte = new int[10];
				this.frameLatestRxByte = new int[10];
				this.frameAvailable = new bool[10];
				this.frameNextSampleTime = new double[10];
				this.frameStartTime = new double[10];
				this.frameStartTimeCopy = new double[10];
				this.frameStopTime = new double[10];
				this.orden = new int[256];
				this.posic = new int[256];
				this.nodeNames = new string[256];
				this.busBitCount = new int[40];
				this.busNodeNumber = new int[40, 16];
				this.pattern = new int[256];
				this.zoo = new int[28]
				{
					1,
					2,
					5,
					10,
					20,
					50,
					100,
					200,
					500,
					1000,
					2000,
					5000,
					10000,
					20000,
					50000,
					100000,
					200000,
					500000,
					1000000,
					2000000,
					5000000,
					10000000,
					20000000,
					50000000,
					100000000,
					200000000,
					500000000,
					1000000000
				};
				// Each entry becomes ten times the one three places before it, which leaves the
				// 1-2-5 sequence unchanged; all zoom steps stay within int range, but ten divisions
				// of the widest do not, so window widths are computed in double.
				for (int i = 3; i < this.zoo.Length; i++)
				{
					this.zoo[i] = this.zoo[i - 3] * 10;
				}
				this.ixfbus = new int[256];
				this.penBackColor = new Pen(base.BackColor, 2f);
				this.penBackColor1 = new Pen(base.BackColor, 1f);
				this.penBlue = new Pen(Color.Blue, 2f);
				this.penRed = new Pen(Color.Red, 2f);
				this.penBlack = new Pen(Color.Black, 1f);
				this.penOrange = new Pen(Color.Orange, 2f);
				this.penGreen = new Pen(Color.Green, 2f);
				this.penGray = new Pen(Color.Gray, 1f);
				this.brush = new SolidBrush(Color.Black);
				this.brushBlack = new SolidBrush(Color.Black);
				this.brushRed = new SolidBrush(Color.Red);
				this.gc = this.CreateGraphics();
				// Multiplying by 120 / DpiY keeps the text the same number of pixels tall at any
				// DPI; at 96 DPI the font is 12.75 points.
				double fontScale = 120.0 / this.gc.DpiY;
				this.fontCourier = new Font("Courier New", (float)(fontScale * 10.2));
				this.labCursor = new Label();
				base.Controls.Add(this.labCursor);
				this.labCursor.AutoSize = true;
				this.labCursor.BackColor = Color.White;
				this.labCursor.Font = this.fontCourier;
				this.labCursor.TextAlign = ContentAlignment.MiddleCenter;
				this.panNames.Size = new Size(100, 477);
				this.panNames.Location = new Point(10, 113);
				this.panNumbers.Size = new Size(40, 477);
				this.panNumbers.Location = new Point(106, 113);
				this.panPatterns.Size = new Size(70, 477);
				this.panPatterns.Location = new Point(152, 113);
				this.labTRel = new Label[6];
				this.labTAbs = new Label[6];
				int k = 0;
				// Six pairs of time labels start at the window's left edge, x = 230, and are 144
				// pixels (two 72-pixel divisions) apart; absolute times sit above relative ones.
				int x = 230;
				do
				{
					this.labTRel[k] = new Label();
					this.labTRel[k].AutoSize = true;
					this.labTRel[k].Location = new Point(x, 617);
					this.labTRel[k].Font = this.fontCourier;
					this.labTRel[k].BackColor = Color.White;
					this.labTRel[k].Text = "*****";
					base.Controls.Add(this.labTRel[k]);
					this.labTAbs[k] = new Label();
					this.labTAbs[k].AutoSize = true;
					this.labTAbs[k].Location = new Point(x, 597);
					this.labTAbs[k].Font = this.fontCourier;
					this.labTAbs[k].BackColor = Color.White;
					this.labTAbs[k].Text = "*****";
					base.Controls.Add(this.labTAbs[k]);
					k++;
					x += 144;
				}
				while (k < 6);
				this.labNodeNames = new Label[16];
				this.labNodeNumbers = new Label[16];
				this.labNodePatterns = new Label[16];
				int row = 0;
				// Rows are 30 pixels apart; y stops after 450, which gives the 16 rows the rest of
				// the code indexes.
				int y = 0;
				do
				{
					this.labNodeNames[row] = new Label();
					this.labNodeNames[row].Size = new Size(90, 18);
					this.labNodeNames[row].Location = new Point(0, y);
					this.labNodeNames[row].Font = this.fontCourier;
					this.labNodeNames[row].BackColor = Color.White;
					this.labNodeNames[row].Text = "Nombre";
					this.panNames.Controls.Add(this.labNodeNames[row]);
					this.labNodeNumbers[row] = new Label();
					this.labNodeNumbers[row].Size = new Size(40, 18);
					this.labNodeNumbers[row].Location = new Point(0, y);
					this.labNodeNumbers[row].Font = this.fontCourier;
					this.labNodeNumbers[row].BackColor = Color.White;
					this.labNodeNumbers[row].Text = "002";
					this.panNumbers.Controls.Add(this.labNodeNumbers[row]);
					this.labNodePatterns[row] = new Label();
					this.labNodePatterns[row].Size = new Size(50, 18);
					this.labNodePatterns[row].Location = new Point(0, y);
					this.labNodePatterns[row].Font = this.fontCourier;
					this.labNodePatterns[row].BackColor = Color.White;
					this.labNodePatterns[row].Text = "XXXX";
					this.panPatterns.Controls.Add(this.labNodePatterns[row]);
					this.labNodePatterns[row].Click += this.labNodePat_Click;
					row++;
					y += 30;
				}
				while (y <= 479);
				this.hScrollBar1.Location = new Point(230, 50);
				this.hScrollBar1.Size = new Size(720, 24);
				this.vScrollBar1.Location = new Point(966, 110);
				this.vScrollBar1.Size = new Size(24, 473);
				// The bar moves one row per click; ServeKey handles 16-row paging itself.
				this.vScrollBar1.LargeChange = 1;
				this.vScrollBar1.SmallChange = 1;
				this.vScrollBar1.Value = 0;
				// Counts only the logged nodes here; buses and frames are added once the node file
				// has been parsed.
				this.shownSignalCount = this.nodeCount;
				this.busBeingEdited = -1;
				this.indice = 0;
				this.time = 0.0;
				this.stopDrawing = false;
			}
			else
			{
				this.badLogFile = true;
			}
			// The return stops the rest of setup from using arrays that are never allocated when
			// the log is missing.
			if (this.badLogFile)
			{
				MessageBox.Show("Log file does not exist or is empty");
				this.Close();
				return;
			}
			this.badNodFile = false;
			if (File.Exists(this.nodFileName) && new FileInfo(this.nodFileName).Length > 0)
			{
				this.srnodes = File.OpenText(this.nodFileName);
				int id = 0;
				// Reset so that ids the file never mentions stay unnamed and unplaced (255).
				do
				{
					this.nodeNames[id] = "";
					this.posic[id] = 255;
					this.orden[id] = 255;
					id++;
				}
				while (id <= 255);
				int bus = 0;
				do
				{
					this.busBitCount[bus] = 0;
					int bit = 0;
					do
					{
						this.busNodeNumber[bus, bit] = 0;
						bit++;
					}
					while (bit <= 15);
					bus++;
				}
				while (bus <= 39);
				int frame = 0;
				do
				{
					this.frameNode[frame] = 0;
					this.frameBitTime[frame] = 0.0;
					this.frameAvailable[frame] = false;
					this.frameRxBit[frame] = 0;
					frame++;
				}
				while (frame <= 9);
				int row = 0;
				// Frame ids start at 240; row counts display rows, buses the buses and frames the
				// frames, in file order.
				int frameId = 240;
				do
				{
					string line = this.srnodes.ReadLine();
					// Split with no separator characters splits on whitespace, and runs of spaces
					// yield empty fields that still count toward fieldCount.
					string[] fields = line.Split(new char[0]);
					int fieldCount = fields.Length;
					// N<number> <name> names a logged node; numbers 2..199 map to index number - 2
					// and take the next row.
					if (fields[0].StartsWith("N"))
					{
						if (fieldCount == 2 && fields[0].Length >= 2 && int.TryParse(fields[0].Substring(1), out int node))
						{
							if (node >= 2 && node <= 199)
							{
								this.nodeNames[node - 2] = fields[1];
								if (row < 256)
								{
									this.posic[node - 2] = row;
									this.orden[row] = node - 2;
									row++;
								}
							}
						}
						else
						{
							MessageBox.Show("Bad format in Node file: Node");
						}
					}
					else if (fields[0].StartsWith("B") && buses < 40)
					{
						if (fieldCount >= 3 && fieldCount <= 18 && fields[0].Length >= 2)
						{
							if (int.TryParse(fields[1], out int bitCount) && fieldCount == bitCount + 2)
							{
								this.nodeNames[buses + 200] = fields[0].Substring(1);
								int bit = 0;
								bool badNode = false;
								while (bit < bitCount)
								{
									// A non-numeric node leaves 0, which becomes -2 and fails the
									// range check.
									int.TryParse(fields[bit + 2], out int node);
									node -= 2;
									if (node < 0 || node > 199)
									{
										badNode = true;
										break;
									}
									this.busNodeNumber[buses, bit] = node;
									bit++;
								}
								if (badNode)
								{
									MessageBox.Show("Bad format in Node file: Bus: Node number out of range");
									// A bus with any node outside 2..201 is dropped entirely;
									// buses is not advanced, so the next bus reuses its slot.
									continue;
								}
								this.busBitCount[buses] = bitCount;
								this.posic[buses + 200] = row;
								this.orden[row] = buses + 200;
								row++;
								buses++;
							}
							else
							{
								MessageBox.Show("Bad format in Node file: Bus: Invalid param count (2)");
							}
						}
						else
						{
							MessageBox.Show("Bad format in Node file: Bus: Invalid param count (1)");
						}
					}
					else if (fields[0].StartsWith("F") && frames < 10)
					{
						if (fieldCount == 3 && fields[0].Length >= 2 && int.TryParse(fields[1], out int node) && int.TryParse(fields[2], out int baud))
						{
							if (baud > 0 && node >= 2 && node <= 201)
							{
								this.nodeNames[frameId] = fields[0].Substring(1);
								// A 9600-baud line gives 1000000 / 9600, about 104.17 microseconds
								// per bit.
								this.frameBitTime[frames] = 1000000.0 / baud;
								this.frameNode[frames] = node - 2;
								this.orden[row] = frameId;
								this.posic[frameId] = row;
								row++;
								frames++;
								frameId++;
							}
						}
						else
						{
							MessageBox.Show("Bad format in Node file: Frame");
						}
					}
				}
				while (!this.srnodes.EndOfStream);
				this.srnodes.Close();
				// shownSignalCount still holds nodeCount at this point, so the total is nodes plus
				// frames plus buses.
				this.shownSignalCount = this.shownSignalCount + frames + buses;
				this.signalCount = row;
				id = 0;
				// Nodes 0..199 that the file never placed fill the remaining rows in index order,
				// after every listed signal.
				while (row != 256)
				{
					if (this.posic[id] == 255)
					{
						this.posic[id] = row;
						this.orden[row] = id;
						row++;
					}
					id++;
					if (id > 199)
					{
						break;
					}
				}
			}
			else
			{
				this.badNodFile = true;
			}
			// Without a node file, each id keeps its own row, unnamed, and no buses or frames
			// exist.
			if (this.badNodFile)
			{
				MessageBox.Show("Node file does not exist or is empty");
				int id = 0;
				do
				{
					this.nodeNames[id] = "";
					this.orden[id] = id;
					this.posic[id] = id;
					id++;
				}
				while (id <= 255);
			}
			this.busCount = buses;
			this.frameCount = frames;
			// Every node starts as don't care, so an untouched pattern matches every mark.
			for (int node = 0; node <= 255; node++)
			{
				this.pattern[node] = 2;
			}
			this.cursorTime = this.firstTime;
			this.refTime = 0.0;
			this.cursor = 0;
			this.first = this.firstTime;
			this.last = this.lastTime;
			this.numnod = this.nodeCount;
			this.zoolimit = (this.last - this.first) / 10.0;
			// The start view is the narrowest division at least a tenth of the span; a span of
			// 3000 gives zoolimit 300 and picks 500 at index 8, so the whole trace fits in ten
			// divisions.
			int level = 0;
			while (level < 27 && this.zoo[level] < this.zoolimit)
			{
				level++;
			}
			this.zoomlimit = level;
			this.zoom = level;
			this.firstdrag = 1;
			this.cursormax = this.detcurmax(this.first, this.last);
			// Scroll bar positions are counted in divisions, the same unit as cursor.
			this.hScrollBar1.Maximum = this.cursormax;
			this.hScrollBar1.SmallChange = 1;
			if (this.shownSignalCount > 16)
			{
				this.vScrollBar1.Maximum = this.shownSignalCount - 16;
			}
			else
			{
				this.vScrollBar1.Maximum = 0;
			}
			this.fs.Seek(0L, SeekOrigin.Begin);
			this.MouseDown += this.MyMouseDown;
			this.MouseMove += this.MyMouseMove;
			this.Paint += this.MyPaint;
			this.KeyDown += this.MyKey;
			// The first Paint draws everything through UpdateAll; later ones only redraw the graph
			// area.
			this.initialDrawing = true;
		}

		/// <summary>
		/// Copies the states of the mark just read into nodeLatestStatus, then decodes the next
		/// mark, so edges can be seen between the two. Only the first nodeCount entries are copied.
		/// Returns the new mark's time, or -1 past the end of the file.
		/// </summary>
		public double MarkGoAhead()
		{
			for (int node = 0; node < this.nodeCount; node++)
			{
				this.nodeLatestStatus[node] = this.nodeCurrentStatus[node];
			}
			this.indice++;
			if (this.MarkLoad() == -1)
			{
				return -1.0;
			}
			return this.time;
		}

		/// <summary>
		/// Positions indice with FindMark and decodes only that mark's node states, skipping its
		/// 8-byte time (offset 50 = 42 + 8). Bus values and frame decoders are left as they were,
		/// so this only sets the starting point for MarkGoAhead.
		/// </summary>
		public int MarkLoad(double t)
		{
			if (this.FindMark(t, 0) == -1)
			{
				return -1;
			}
			this.fs.Seek(checked(this.markSize * this.indice + 50), SeekOrigin.Begin);
			int mask = 0;
			int bitIndex = 0;
			int statusByte = 0;
			for (int node = 0; node < this.nodeCount; node++)
			{
				if (bitIndex == 0)
				{
					statusByte = this.fs.ReadByte();
					mask = 128;
				}
				if ((mask & statusByte) != 0)
				{
					this.nodeCurrentStatus[node] = true;
				}
				else
				{
					this.nodeCurrentStatus[node] = false;
				}
				mask >>= 1;
				// bitIndex counts 0..7, so a new byte is read every eighth node, with node 0 in
				// the top bit of the first byte.
				bitIndex = bitIndex + 1 & 7;
			}
			return 0;
		}

		/// <summary>
		/// Reads the time and states of mark indice and derives bus values for it and for the
		/// previous mark. It then advances each frame decoder by the samples that fall between the
		/// previous mark and this one. When indice is past the file it rewinds the stream and
		/// returns -1.
		/// </summary>
		public int MarkLoad()
		{
			if (checked(this.markSize * this.indice + 42) >= this.fs.Length)
			{
				this.fs.Seek(0L, SeekOrigin.Begin);
				return -1;
			}
			this.fs.Seek(checked(this.markSize * this.indice + 42), SeekOrigin.Begin);
			this.time = this.br.ReadDouble();
			int statusByte = 0;
			int mask = 0;
			int bitIndex = 0;
			for (int node = 0; node < this.nodeCount; node++)
			{
				if (bitIndex == 0)
				{
					statusByte = this.br.ReadByte();
					mask = 128;
				}
				if ((mask & statusByte) != 0)
				{
					this.nodeCurrentStatus[node] = true;
				}
				else
				{
					this.nodeCurrentStatus[node] = false;
				}
				mask >>= 1;
				bitIndex = (bitIndex + 1 & 7);
			}
			// For example, a bus whose nodes at bits 0 and 2 are high gets the value 5.
			for (int bus = 0; bus < this.busCount; bus++)
			{
				this.currentBusVal[bus] = 0;
				this.latestBusVal[bus] = 0;
				for (int bit = 0; bit < this.busBitCount[bus]; bit++)
				{
					this.currentBusVal[bus] |= (this.nodeCurrentStatus[this.busNodeNumber[bus, bit]] ? 1 : 0) << bit;
					this.latestBusVal[bus] |= (this.nodeLatestStatus[this.busNodeNumber[bus, bit]] ? 1 : 0) << bit;
				}
			}
			for (int frame = 0; frame < this.frameCount; frame++)
			{
				int state = this.frameRxBit[frame];
				switch (state)
				{
				case 0:
				{
					int node = this.frameNode[frame];
					// A high-to-low change between marks is taken as a start bit; the first sample
					// is set half a bit later, in the middle of the start bit.
					if (this.nodeLatestStatus[node] && !this.nodeCurrentStatus[node])
					{
						this.frameStartTime[frame] = this.time;
						this.frameNextSampleTime[frame] = this.frameBitTime[frame] * 0.5 + this.time;
						this.frameVal[frame] = 0;
						this.frameRxBit[frame]++;
					}
					break;
				}
				default:
				{
					// Counts the mid-bit sample times up to and including this mark: with bit time
					// 100, next sample 150 and time 420 it is floor(2.7 + 1) = 3, at 150, 250 and
					// 350. Between marks a line keeps the previous mark's level, so every sample
					// reads nodeLatestStatus.
					int samples = (int)Math.Floor((this.time - this.frameNextSampleTime[frame]) / this.frameBitTime[frame] + 1.0);
					if (samples > 0)
					{
						// The start bit must still be low at its middle; a high there resets the
						// decoder to wait for another edge.
						if (state == 1)
						{
							if (this.nodeLatestStatus[this.frameNode[frame]])
							{
								this.frameRxBit[frame] = 0;
								break;
							}
							this.frameRxBit[frame] = 2;
							this.frameNextSampleTime[frame] += this.frameBitTime[frame];
							samples--;
						}
						for (int sample = 0; sample < samples; sample++)
						{
							if (this.frameRxBit[frame] < 10)
							{
								// Each new bit enters at bit 7 and earlier bits shift down, so
								// after eight samples bit 0 holds the first bit received.
								this.frameVal[frame] >>= 1;
								if (this.nodeLatestStatus[this.frameNode[frame]])
								{
									this.frameVal[frame] |= 128;
								}
								this.frameRxBit[frame]++;
								this.frameNextSampleTime[frame] += this.frameBitTime[frame];
								continue;
							}
							// State 10 is the stop-bit sample; the frame is taken to end half a
							// bit after it.
							this.frameStopTime[frame] = this.frameBitTime[frame] * 0.5 + this.frameNextSampleTime[frame];
							if (this.nodeLatestStatus[this.frameNode[frame]])
							{
								this.frameAvailable[frame] = true;
								this.frameValCopy[frame] = this.frameVal[frame];
								this.frameStartTimeCopy[frame] = this.frameStartTime[frame];
							}
							else
							{
								this.frameAvailable[frame] = true;
								// A low stop bit adds 256, so a value above 255 marks a byte whose
								// stop bit was not high.
								this.frameValCopy[frame] = this.frameVal[frame] + 256;
								this.frameStartTimeCopy[frame] = this.frameStartTime[frame];
							}
							this.frameRxBit[frame] = 0;
							int node = this.frameNode[frame];
							// The line may already have fallen for the next start bit between
							// these marks; checking here lets a back-to-back frame begin at once.
							if (this.nodeLatestStatus[node] && !this.nodeCurrentStatus[node])
							{
								this.frameStartTime[frame] = this.time;
								this.frameNextSampleTime[frame] = this.frameBitTime[frame] * 0.5 + this.time;
								this.frameVal[frame] = 0;
								this.frameRxBit[frame]++;
							}
							break;
						}
					}
					break;
				}
				}
			}
			return 0;
		}

		/// <summary>
		/// Sets indice to the mark just before the first mark whose time is at least t, or to 0,
		/// and leaves time holding that mark's time. markTime narrows the start to a block of 1000
		/// marks, and the rest is a linear scan. With table times 0, 5000 and 9000 and t = 6000,
		/// the scan starts at mark 1000.
		/// </summary>
		public int FindMark(double t, int begin)
		{
			int entry = 0;
			if (0 < this.tabCount)
			{
				while (this.markTime[entry] <= t)
				{
					entry++;
					if (entry >= this.tabCount)
					{
						break;
					}
				}
				if (entry == 0)
				{
					this.indice = 0;
				}
				else
				{
					this.indice = entry * 1000 - 1000;
				}
			}
			else
			{
				this.indice = 0;
			}
			this.fs.Seek(checked(this.markSize * this.indice + 42), SeekOrigin.Begin);
			this.time = this.br.ReadDouble();
			if (this.time < t)
			{
				do
				{
					this.indice++;
					// After reading a time the stream is 8 bytes into the mark, so markSize - 8
					// reaches the next mark's time.
					this.fs.Seek(this.markSize - 8, SeekOrigin.Current);
					this.time = this.br.ReadDouble();
				}
				while (this.time < t);
			}
			// Steps back so the next MarkGoAhead reads the first mark at or after t, with this
			// mark's states as the previous ones.
			if (this.indice > 0)
			{
				this.indice--;
				this.fs.Seek(checked(this.markSize * this.indice + 42), SeekOrigin.Begin);
				this.time = this.br.ReadDouble();
			}
			return this.indice;
		}

		/// <summary>
		/// Searches forward from just after the cursor for the next mark where the node states
		/// start to match the pattern (they match now and did not on the previous mark). With
		/// pastWindow set the search may run past the shown window and scrolls to the hit; without
		/// it the search stops at the window's right edge. Returns 0 when found, 1 otherwise.
		/// </summary>
		public int FindPattern(bool pastWindow)
		{
			int division = this.zoo[this.zoom];
			double windowEnd = this.cursor * (double)division + this.firstTime + division * 10.0;
			// Starting 0.01 microseconds past the cursor keeps a match at the cursor itself from
			// being found again.
			double t = this.cursorTime + 0.01;
			if (t > this.lastTime)
			{
				return 1;
			}
			if (this.MarkLoad(t) == -1)
			{
				return 1;
			}
			bool matches;
			while (true)
			{
				matches = false;
				t = this.MarkGoAhead();
				if (t > this.lastTime || t == -1.0)
				{
					break;
				}
				matches = true;
				int node = 0;
				while (node < this.nodeCount)
				{
					int level = this.pattern[node];
					// Parsed as (level == 1) != state: a node that is not don't care fails when
					// its wanted level differs from its state.
					if (level != 2 && level == 1 != this.nodeCurrentStatus[node])
					{
						matches = false;
						break;
					}
					node++;
				}
				if (matches)
				{
					// Checking the previous mark as well makes only the start of a matching
					// stretch count, not every mark inside it.
					bool matchedBefore = true;
					node = 0;
					while (node < this.nodeCount)
					{
						int level = this.pattern[node];
						if (level != 2 && level == 1 != this.nodeLatestStatus[node])
						{
							matchedBefore = false;
							break;
						}
						node++;
					}
					if (!matchedBefore)
					{
						break;
					}
				}
				if (t >= windowEnd && !pastWindow)
				{
					break;
				}
			}
			if (pastWindow)
			{
				if (matches)
				{
					this.cursorTime = t;
					if (t > windowEnd)
					{
						// Scrolls so the hit lies one division in: (t - firstTime) / division - 1,
						// so t = 5300 with firstTime 0 and division 100 gives cursor 52.
						this.cursor = (int)((t - this.firstTime) * 10.0 / (this.zoo[this.zoom] * 10.0) - 1.0);
						if (this.cursor < 0)
						{
							this.cursor = 0;
						}
						int cursorMax = this.detcurmax(this.firstTime, this.lastTime);
						if (this.cursor > cursorMax)
						{
							this.cursor = cursorMax;
						}
						this.hScrollBar1.Value = this.cursor;
						this.gc.Clear(base.BackColor);
						this.UpdateViewer();
					}
					else
					{
						this.DrawCursor();
					}
					return 0;
				}
				return 1;
			}
			if (matches)
			{
				// A hit at or past the window's end leaves cursorTime where it was, though 0 is
				// still returned.
				if (t < windowEnd)
				{
					this.cursorTime = t;
				}
				this.DrawCursor();
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Clamps cursorTime into the window [cursor * division + firstTime, plus ten divisions],
		/// then draws the graph, grid and cursor. The scroll and key paths clear gc before calling
		/// it when the window has moved.
		/// </summary>
		public void UpdateViewer()
		{
			int division = this.zoo[this.zoom];
			double windowStart = this.cursor * (double)division + this.firstTime;
			double windowEnd = (division * 10.0) + windowStart;
			if (this.cursorTime < windowStart)
			{
				this.cursorTime = windowStart;
			}
			else if (this.cursorTime > windowEnd)
			{
				this.cursorTime = windowEnd;
			}
			this.DrawGraph();
			this.DrawGrid();
			this.DrawCursor();
		}

		/// <summary>
		/// Refreshes the name, number and pattern columns for the 16 rows starting at cy.
		/// </summary>
		public void UpdateNodes()
		{
			this.ShowNodeNames();
			this.DrawPattern();
		}

		/// <summary>
		/// Applies the same cursor clamp as UpdateViewer but also refreshes the left-hand columns;
		/// it runs on the first paint and whenever the visible rows change.
		/// </summary>
		public void UpdateAll()
		{
			int division = this.zoo[this.zoom];
			double windowStart = this.cursor * (double)division + this.firstTime;
			double windowEnd = (division * 10.0) + windowStart;
			if (this.cursorTime < windowStart)
			{
				this.cursorTime = windowStart;
				this.DrawCursor();
			}
			else if (this.cursorTime > windowEnd)
			{
				this.cursorTime = windowEnd;
				this.DrawCursor();
			}
			else
			{
				this.DrawCursor();
			}
			this.DrawGrid();
			this.UpdateNodes();
			this.DrawGraph();
		}

		/// <summary>
		/// Packs a bus pattern: bit n of the low 16 bits is the wanted level of bus bit n, and bit
		/// 16 + n is set when that bit is don't care. Three bits with levels 1, 2 and 0 give 0x1 |
		/// 0x20000 = 0x20001.
		/// </summary>
		public int GetBusPattern(int nb)
		{
			int packed = 0;
			for (int bit = 0; bit < this.busBitCount[nb]; bit++)
			{
				int level = this.pattern[this.busNodeNumber[nb, bit]];
				if (level == 2)
				{
					packed |= 65536 << bit;
				}
				else
				{
					packed |= level << bit;
				}
			}
			return packed;
		}

		/// <summary>
		/// Returns the largest cursor whose window still starts inside the trace, ceil(span /
		/// division - 10), with 0 as the lowest value. A span of 1000 with division 20 gives 40,
		/// whose window runs from 800 to 1000.
		/// </summary>
		public int detcurmax(double first, double last)
		{
			double windows = (last - first) / (this.zoo[this.zoom] * 10.0) - 1.0;
			double divisions = windows * 10.0;
			int result = checked((int)Math.Floor(divisions));
			if (divisions > result)
			{
				result++;
			}
			if (result < 0)
			{
				result = 0;
			}
			return result;
		}

		public void DrawVerticalGrid()
		{
			// Draws 2-pixel ticks at x = 302 + 72k, one division apart, on each row line from y =
			// 131; the loop stops before x = 950, so neither window edge gets ticks.
			int x = 302;
			do
			{
				int y = 131;
				do
				{
					this.gc.DrawLine(this.penGray, x, y, x, y + 2);
					y += 30;
				}
				while (y <= 581);
				x += 72;
			}
			while (x < 950);
		}

		public void DrawGrid()
		{
			this.gc.DrawString("tcur(us)->", this.fontCourier, this.brushBlack, 30f, 82f);
			this.gc.DrawString("tabs(us)->", this.fontCourier, this.brushBlack, 30f, 590f);
			this.gc.DrawString("trel(us)->", this.fontCourier, this.brushBlack, 30f, 612f);
			// Draws 16 row lines every 30 pixels from y = 131 across the 720-pixel window.
			int y = 131;
			do
			{
				this.gc.DrawLine(this.penGray, 230, y, 950, y);
				y += 30;
			}
			while (y < 611);
			this.DrawVerticalGrid();
		}

		/// <summary>
		/// Fills the 16 pattern labels from orden starting at cy: 0, 1 or X for nodes, NA for
		/// frames, and for buses a four-character hex string. In that string a digit turns into X
		/// when all of its bits are don't care and into ? when only some are.
		/// </summary>
		public void DrawPattern()
		{
			int row = 0;
			int y = 0;
			do
			{
				int id = this.orden[this.cy + row];
				if (id >= 200)
				{
					if (id >= 240)
					{
						this.labNodePatterns[row].Size = new Size(30, 18);
						this.labNodePatterns[row].Location = new Point(20, y);
						this.labNodePatterns[row].Text = "NA";
					}
					else
					{
						int busPattern = this.GetBusPattern(id - 200);
						// digit0..digit3 are the value nibbles and dontCare0..dontCare3 the
						// don't-care nibbles, least significant first.
						int digit0 = busPattern & 15;
						busPattern >>= 4;
						int digit1 = busPattern & 15;
						busPattern >>= 4;
						int digit2 = busPattern & 15;
						busPattern >>= 4;
						int digit3 = busPattern & 15;
						busPattern >>= 4;
						int dontCare0 = busPattern & 15;
						busPattern >>= 4;
						int dontCare1 = busPattern & 15;
						busPattern >>= 4;
						int dontCare2 = busPattern & 15;
						int dontCare3 = busPattern >> 4 & 15;
						int bits = this.busBitCount[id - 200];
						string text;
						// Only as many hex digits as the bus width needs are shown, right-aligned
						// in four characters; 10 bits give a space and three digits.
						if (bits > 12)
						{
							text = string.Format("{0:X1}{1:X1}{2:X1}{3:X1}", digit3, digit2, digit1, digit0);
						}
						else if (bits > 8)
						{
							text = string.Format(" {0:X1}{1:X1}{2:X1}", digit2, digit1, digit0);
						}
						else if (bits > 4)
						{
							text = string.Format("  {0:X1}{1:X1}", digit1, digit0);
						}
						else
						{
							text = string.Format("   {0:X1}", digit0);
						}
						// mask becomes busBitCount ones, e.g. 10 bits give 0x3FF, split into
						// per-digit nibbles below.
						uint mask = 1u;
						int shifts = this.busBitCount[id - 200] - 1;
						if (0 < shifts)
						{
							int left = shifts;
							do
							{
								mask |= mask << 1;
								left--;
							}
							while (left != 0);
						}
						uint mask3 = mask >> 12;
						int mask2 = (int)(mask >> 8) & 15;
						int mask1 = (int)(mask >> 4) & 15;
						int mask0 = (int)mask & 15;
						// Each don't-care nibble is compared with the bus's own bits in that
						// digit; on a 10-bit bus, don't care on both bits 8 and 9 gives X as the
						// first of three digits, while only bit 9 gives ?.
						if (dontCare3 != 0)
						{
							if (dontCare3 == mask3)
							{
								text = "X" + text.Substring(1);
							}
							else
							{
								text = "?" + text.Substring(1);
							}
						}
						if (dontCare2 != 0)
						{
							if (dontCare2 == mask2)
							{
								text = text.Substring(0, 1) + "X" + text.Substring(2);
							}
							else
							{
								text = text.Substring(0, 1) + "?" + text.Substring(2);
							}
						}
						if (dontCare1 != 0)
						{
							if (dontCare1 == mask1)
							{
								text = text.Substring(0, 2) + "X" + text.Substring(3);
							}
							else
							{
								text = text.Substring(0, 2) + "?" + text.Substring(3);
							}
						}
						if (dontCare0 != 0)
						{
							if (dontCare0 == mask0)
							{
								text = text.Substring(0, 3) + "X";
							}
							else
							{
								text = text.Substring(0, 3) + "?";
							}
						}
						this.labNodePatterns[row].Size = new Size(50, 18);
						this.labNodePatterns[row].Location = new Point(0, y);
						this.labNodePatterns[row].Text = text;
					}
				}
				else
				{
					int level = this.pattern[id];
					if (level == 0)
					{
						this.labNodePatterns[row].Text = "0";
					}
					else if (level == 1)
					{
						this.labNodePatterns[row].Text = "1";
					}
					else
					{
						this.labNodePatterns[row].Text = "X";
					}
					this.labNodePatterns[row].Size = new Size(18, 18);
					this.labNodePatterns[row].Location = new Point(32, y);
				}
				row++;
				y += 30;
			}
			while (y <= 479);
		}

		/// <summary>
		/// The number column shows node index + 2 in three digits for nodes, stays blank for buses,
		/// and shows the decoded node for frames.
		/// </summary>
		public void ShowNodeNames()
		{
			int row = 0;
			do
			{
				int id = this.orden[this.cy + row];
				if (id < 200)
				{
					this.labNodeNames[row].Text = this.nodeNames[id];
					this.labNodeNumbers[row].Text = (id + 2).ToString("d3");
				}
				else
				{
					this.labNodeNames[row].Text = this.nodeNames[id];
					this.labNodeNumbers[row].Text = "";
				}
				if (id >= 240)
				{
					this.labNodeNumbers[row].Text = (this.frameNode[id - 240] + 2).ToString("d3");
				}
				row++;
			}
			while (row <= 15);
		}

		/// <summary>
		/// Maps a click x inside the 720-pixel window that starts at 230 to a time snapped to 1/200
		/// of the window, which is 20 steps per division. With a width of 200 and x = 410, floor(50
		/// + 0.5) = 50 steps, so the cursor lands at windowStart + 50.
		/// </summary>
		public void MoveCursor(int x, int y)
		{
			int division = this.zoo[this.zoom];
			double windowStart = this.cursor * (double)division + this.first;
			double windowEnd = (division * 10.0) + windowStart;
			this.lasttimecur = this.cursorTime;
			double width = windowEnd - windowStart;
			double t = checked((int)Math.Floor(((double)(x - 230) * width) / 720.0 / (width / 200.0) + 0.5)) * width / 200.0 + windowStart;
			this.cursorTime = t;
			if (t < windowStart)
			{
				this.cursorTime = windowStart;
			}
			else if (t > windowEnd)
			{
				this.cursorTime = windowEnd;
			}
			this.lasttimecur = this.cursorTime;
			this.DrawCursor();
		}

		public void MyMouseDown(object sender, MouseEventArgs e)
		{
			int x = e.X;
			int y = e.Y;
			// Shift makes the current cursor the reference time, Control clears it.
			if (x >= 226 && x <= 954 && y >= 81 && y <= 606)
			{
				if (Control.ModifierKeys == Keys.Shift)
				{
					this.refTime = this.cursorTime;
				}
				else if (Control.ModifierKeys == Keys.Control)
				{
					this.refTime = 0.0;
				}
				this.ShowTimeLabels();
				this.MoveCursor(x, y);
			}
		}

		public void MyMouseMove(object sender, MouseEventArgs e)
		{
			int x = e.X;
			int y = e.Y;
			// Only left-button drags move the cursor; the accepted area is one pixel wider on each
			// side than the click area.
			if (x >= 225 && x <= 955 && y >= 80 && y <= 607 && e.Button == MouseButtons.Left)
			{
				this.MoveCursor(x, y);
			}
		}

		public void MyPaint(object sender, PaintEventArgs e)
		{
			if (this.initialDrawing)
			{
				this.UpdateAll();
				this.initialDrawing = false;
			}
			else
			{
				this.UpdateViewer();
			}
		}

		public void MyKey(object sender, KeyEventArgs e)
		{
			this.ServeKey(e.KeyCode);
		}

		/// <summary>
		/// Serves keys and the toolbar buttons. + and - step the zoom, F11 and F12 scroll one
		/// division, Home and End jump to the ends, PageUp and PageDown move 16 rows, and Delete
		/// sets stopDrawing. ti and tf record the window as it was before the key. The checked
		/// block makes int overflow throw.
		/// </summary>
		public void ServeKey(Keys key)
		{
			int oldCursor = this.cursor;
			this.lastcur = oldCursor;
			int lastZoom = this.zoom;
			checked
			{
				int cursorMax = this.detcurmax(this.first, this.last);
				this.cursormax = cursorMax;
				if (oldCursor > cursorMax)
				{
					this.cursor = cursorMax;
				}
				int currentCursor = this.cursor;
				this.ti = this.zoo[lastZoom] * (double)currentCursor + this.first;
				this.tf = this.zoo[lastZoom] * 10.0 + this.ti;
				bool zoomKey = false;
				if (key == Keys.Add)
				{
					if (lastZoom > 0)
					{
						this.zoom = lastZoom - 1;
					}
					zoomKey = true;
				}
				else if (key == Keys.Subtract)
				{
					// Zooming out stops at zoomlimit, where the whole trace already fits.
					if (lastZoom < this.zoomlimit && lastZoom < 27)
					{
						this.zoom = lastZoom + 1;
					}
					zoomKey = true;
				}
				else if (key == Keys.F12)
				{
					this.cursor = currentCursor + 1;
					if (currentCursor + 1 > cursorMax)
					{
						this.cursor = cursorMax;
					}
				}
				else if (key == Keys.F11)
				{
					this.cursor = currentCursor - 1;
					if (currentCursor - 1 < 0)
					{
						this.cursor = 0;
					}
				}
				else if (key == Keys.Home)
				{
					if (currentCursor != 0)
					{
						this.cursor = 0;
					}
				}
				else if (key == Keys.End)
				{
					if (currentCursor != cursorMax)
					{
						this.cursor = cursorMax;
					}
				}
				else if (key == Keys.Delete)
				{
					this.stopDrawing = true;
				}
				else if (key == Keys.Prior)
				{
					int oldCy = this.cy;
					this.cy = oldCy - 16;
					if (this.cy < 0)
					{
						this.cy = 0;
					}
					if (this.cy != oldCy)
					{
						this.vScrollBar1.Value = this.cy;
						this.gc.Clear(base.BackColor);
						this.UpdateAll();
					}
				}
				else if (key == Keys.Next)
				{
					int oldCy = this.cy;
					this.cy = oldCy + 16;
					int maxCy = this.shownSignalCount - 16;
					if (this.cy > maxCy)
					{
						this.cy = maxCy;
					}
					if (this.cy < 0)
					{
						this.cy = 0;
					}
					if (this.cy != oldCy)
					{
						this.vScrollBar1.Value = this.cy;
						this.gc.Clear(base.BackColor);
						this.UpdateAll();
					}
				}
				if (zoomKey)
				{
					// After a zoom the window is placed so cursorTime sits about four divisions
					// from the left; cursorTime 1000, first 0 and division 50 give cursor 16, a
					// window of 800 to 1300.
					this.cursor = unchecked((int)((this.cursorTime - this.first) * 10.0 / (this.zoo[this.zoom] * 10.0) - 4.0));
					this.cursormax = this.detcurmax(this.first, this.last);
					if (this.cursor < 0)
					{
						this.cursor = 0;
					}
					if (this.cursor > this.cursormax)
					{
						this.cursor = this.cursormax;
					}
				}
				if (this.zoom != lastZoom)
				{
					this.gc.Clear(base.BackColor);
					this.cursormax = this.detcurmax(this.first, this.last);
					// Adding 9 offsets the scroll bar's default LargeChange of 10, because a user
					// can only scroll to Maximum - LargeChange + 1.
					this.hScrollBar1.Maximum = this.cursormax + 9;
					if (this.cursor > this.cursormax)
					{
						this.cursor = this.cursormax;
					}
					this.hScrollBar1.Value = this.cursor;
					this.UpdateViewer();
				}
				else if (this.cursor != this.lastcur)
				{
					this.gc.Clear(base.BackColor);
					this.hScrollBar1.Value = this.cursor;
					this.UpdateViewer();
				}
			}
		}

		/// <summary>
		/// Handles a click on a pattern label. A node cycles 0, 1, X (2) and back to 0. A bus opens
		/// a FormAux window with one three-state box per bit, and a frame row does nothing.
		/// </summary>
		public void ModifyPattern(object sender)
		{
			int row = 0;
			do
			{
				if (this.labNodePatterns[row] == sender)
				{
					break;
				}
				row++;
			}
			while (row <= 15);
			if (row < 16)
			{
				this.pospat = row;
				int id = this.orden[this.cy + row];
				this.nodpat = id;
				if (id < 200)
				{
					this.pattern[id]++;
					if (this.pattern[this.nodpat] > 2)
					{
						this.pattern[this.nodpat] = 0;
					}
					this.DrawPattern();
					return;
				}
				if (id < 240 && this.busBeingEdited == -1)
				{
					this.busBeingEdited = id - 200;
					this.formAux1 = new FormAux(this);
					this.formAux1.Size = new Size(300, (this.busBitCount[this.nodpat - 200] + 5) * 20);
					this.formAux1.Visible = true;
					this.formAux1.Text = "Edit Bus: " + this.nodeNames[this.nodpat];
					this.formAux1.Visible = true;
					this.formAux1.Closing += this.formAux1.FormAux_Closing;
					this.cb = new CheckBox[16];
					this.nb = new Label[16];
					for (int bit = 0; bit < this.busBitCount[this.nodpat - 200]; bit++)
					{
						int node = this.busNodeNumber[this.nodpat - 200, bit];
						this.cb[bit] = new CheckBox();
						// Bit n is drawn at y = (bits - n) * 20 + 11, so the highest bit sits at
						// the top just under the MSB label and bit 0 just above LSB.
						this.cb[bit].Location = new Point(70, (this.busBitCount[this.nodpat - 200] - bit) * 20 + 11);
						this.cb[bit].Size = new Size(16, 16);
						this.cb[bit].Visible = true;
						this.cb[bit].Font = new Font("Courier New", 10f);
						this.cb[bit].Text = string.Format("{0:d}  ", node + 2) + this.nodeNames[node];
						this.cb[bit].TextAlign = ContentAlignment.MiddleLeft;
						this.cb[bit].AutoSize = true;
						this.cb[bit].ThreeState = true;
						int level = this.pattern[node];
						if (level == 2)
						{
							this.cb[bit].CheckState = CheckState.Indeterminate;
						}
						else if (level == 1)
						{
							this.cb[bit].CheckState = CheckState.Checked;
						}
						else
						{
							this.cb[bit].CheckState = CheckState.Unchecked;
						}
						this.formAux1.Controls.Add(this.cb[bit]);
						this.cb[bit].CheckStateChanged += this.pat_Changed;
						this.nb[bit] = new Label();
						this.nb[bit].Location = new Point(10, (this.busBitCount[this.nodpat - 200] - bit) * 20 + 11);
						this.nb[bit].Size = new Size(16, 16);
						this.nb[bit].Visible = true;
						this.nb[bit].Font = new Font("Courier New", 10f);
						this.nb[bit].Text = string.Format("{0:d}", bit);
						this.nb[bit].TextAlign = ContentAlignment.MiddleRight;
						this.nb[bit].AutoSize = true;
						this.formAux1.Controls.Add(this.nb[bit]);
					}
					Label msbLabel = new Label();
					msbLabel.Location = new Point(59, 8);
					msbLabel.Font = new Font("Courier New", 10f);
					msbLabel.Text = "MSB";
					msbLabel.AutoSize = true;
					this.formAux1.Controls.Add(msbLabel);
					Label lsbLabel = new Label();
					lsbLabel.Location = new Point(59, this.busBitCount[this.nodpat - 200] * 20 + 35);
					lsbLabel.Font = new Font("Courier New", 10f);
					lsbLabel.Text = "LSB";
					lsbLabel.AutoSize = true;
					this.formAux1.Controls.Add(lsbLabel);
				}
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.Add);
		}

		private void button2_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.Subtract);
		}

		/// <summary>
		/// Clamps the scroll bar value to 0..cursormax and redraws only when the window actually
		/// moved.
		/// </summary>
		private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			this.lastcur = this.cursor;
			this.cursor = this.hScrollBar1.Value;
			if (this.cursor < 0)
			{
				this.cursor = 0;
			}
			if (this.cursor > this.cursormax)
			{
				this.cursor = this.cursormax;
			}
			if (this.cursor != this.lastcur)
			{
				this.gc.Clear(base.BackColor);
				this.UpdateViewer();
			}
		}

		/// <summary>
		/// A new first row changes every left-hand label, so the whole view is redrawn.
		/// </summary>
		private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			int oldCy = this.cy;
			this.cy = this.vScrollBar1.Value;
			if (this.cy != oldCy)
			{
				this.gc.Clear(base.BackColor);
				this.UpdateAll();
			}
		}

		private void button4_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.Home);
		}

		private void button5_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.F11);
		}

		private void button6_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.F12);
		}

		private void button7_Click(object sender, EventArgs e)
		{
			this.ServeKey(Keys.End);
		}

		private void labNodePat_Click(object sender, EventArgs e)
		{
			this.ModifyPattern(sender);
		}

		/// <summary>
		/// Finds which bus checkbox changed and writes its state back to that node's pattern:
		/// indeterminate gives 2, checked 1 and unchecked 0. The node row and the bus digit then
		/// show the same setting.
		/// </summary>
		private void pat_Changed(object sender, EventArgs e)
		{
			int bits = this.busBitCount[this.busBeingEdited];
			int bit = 0;
			if (0 < bits)
			{
				do
				{
					if (sender == this.cb[bit])
					{
						break;
					}
					bit++;
				}
				while (bit < bits);
				if (bit < bits)
				{
					int node = this.busNodeNumber[this.busBeingEdited, bit];
					switch (this.cb[bit].CheckState)
					{
					case CheckState.Indeterminate:
						this.pattern[node] = 2;
						break;
					case CheckState.Checked:
						this.pattern[node] = 1;
						break;
					default:
						this.pattern[node] = 0;
						break;
					}
					this.DrawPattern();
				}
			}
		}

		private void button3_Click(object sender, EventArgs e)
		{
			if (Control.ModifierKeys == Keys.Shift)
			{
				this.FindPattern(pastWindow: true);
			}
			else
			{
				this.FindPattern(pastWindow: false);
			}
		}

		/// <summary>
		/// DisposeComponents runs only on explicit disposal; the base call runs even if closing the
		/// stream throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.DisposeComponents();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
