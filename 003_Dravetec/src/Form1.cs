using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace Dravetec {
	/// <summary>
	/// This is the principal form
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form {
		// Command line params
		public string param;

    /// <summary>
		/// Microcontroller array
		/// </summary>
    private Micro[] micros;
    private int microsCount;
    
		/// <summary>
		/// Switch array
		/// </summary>
    private Switch[] switches;
    private int switchesCount;
    
		/// <summary>
		/// Led array
		/// </summary>
    private Led[] leds;
    private int ledsCount;
    
		/// <summary>
		/// Hexadecimal display array
		/// </summary>
    private Hex[] hexes;
    private int hexesCount;

		/// <summary>
		/// Auxiliar variables to read standard.lcs file
		/// </summary>
		public int lcstate;
		public int lcscode;
    
		/// <summary>
		/// Standard display variables
		/// </summary>
		private StdLcd[] stdlcds;
    private int stdlcdsCount;
    
		/// <summary>
		/// Standard serial display variables
		/// </summary>
		private Lcd[] lcds;
    private int lcdsCount;

		/// <summary>
		/// Lcd caracter matrixes
		/// </summary>
		private byte[] lcs;

		/// <summary>
		/// Logical analyzer log file
		/// </summary>
		private FileStream logFs;
		private BinaryWriter logW;
		
		/// <summary>
		/// Logical analyzer variables
		/// </summary>
    private bool thereIsAnalyzer;
    private double analyzerInitialTime;
    private double analyzerFinalTime;
    private int marksCount;
    private int firstSample;
    private int lastSample;
    private bool nodeChange;
    public string[] nodeName;

		/// <summary>
		/// Node names for this particular program
		/// </summary>
    private string cnxFileName;
    private string logFileName;
    public string cnxPath;
    public string lcdPath;
    public string lcdFileName;

    /// <summary>
		/// System time [us]
		/// </summary>
		public double systemTime;
    
		/// <summary>
		/// Step by step execution variables
		/// </summary>
		public bool step;
    
		/// <summary>
		/// Speed variables
		/// </summary>
		private int speed;
    private int ips;
    private int ipsindex;
		private int maxipsindex;
    private int[] ipstable;

		/// <summary>
		/// Graphic context
		/// </summary>
		public Graphics gc;

		public bool updateF1;
		public bool blink;
		public bool blktog;

		/// <summary>
		/// Second thread which detect when user wants to close form1.
		/// Therefore it can write the last values of some log files
		/// </summary>
		public bool pleaseClose;

		public bool fullRepaint;

		/// <summary>
		/// Variables that check if user has touched nodes in the bottom
		/// </summary>
		public int highestNode;
		public bool[] nodeStatus;
		public bool[] latestNodeStatus;
    
		/// <summary>
		/// Connection matrix
		/// </summary>
		public unsafe Terminal*[] conex;

		/// <summary>
		/// Conversion factors from mm to pixel for screen and current fontsize
		/// </summary>
		public float kx;
    public float ky;
		
		/// <summary>
		/// Current fontsizes
		/// </summary>
		public float sansSerifFontSize;
    public float courierFontSize;
    public float courierMiniFontSize;

		/// <summary>
		/// Current fonts
		/// </summary>
		public Font fontSansSerif;
    public Font fontCourier;
    public Font fontMiniCourier;
		public Font fontCourierBold;
		
		/// <summary>
		/// Button on screen to step by step execute microcontroller
		/// </summary>
		private Button button1;
		
		/// <summary>
		/// Timer to execute microcontroller instructions and refresh screen
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		
		/// <summary>
		/// Time displayed on the screen
		/// </summary>
		private Label label1;
		
		/// <summary>
		/// Timer to blink current characters
		/// </summary>
		private System.Windows.Forms.Timer timer2;
		
		/// <summary>
		/// Button to reset all micros
		/// </summary>
		private Button button2;
		
		/// <summary>
		/// Button to clear all: micros, peripherals, etc.
		/// </summary>
		private Button button3;
		
		/// <summary>
		/// Button to increment execution speed
		/// </summary>
		private Button button4;
		
		/// <summary>
		/// Button to decrement execution speed
		/// </summary>
		private Button button5;
		
		/// <summary>
		/// Which speed it is execution
		/// </summary>
		private Label label2;

		/// <summary>
		/// Designer components
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor with command line params
		/// </summary>
		public Form1(string str) {
			try {
				InitializeComponent();
				param=str;
			} catch {
  			// The partly built form is disposed before the exception is rethrown.
  			base.Dispose(true);
				throw;
      }
    }

		/// <summary>
		/// Constructor
		/// </summary>
    public Form1() {
			try {
				InitializeComponent();
			} catch {
  			base.Dispose(true);
				throw;
      }
    }

		/// <summary>
		/// Designer destructor
		/// </summary>
		private void DisposeComponents() {
			if (components != null) 
				components.Dispose();
		}

		#region CODIGO GENERADO POR EL DISEÑADOR DE WINDOWS FORM
		/// <summary>
		/// Builds the controls of the form
		/// </summary>
    public void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.button1 = new System.Windows.Forms.Button();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.label1 = new System.Windows.Forms.Label();
      this.timer2 = new System.Windows.Forms.Timer(this.components);
      this.button2 = new System.Windows.Forms.Button();
      this.button3 = new System.Windows.Forms.Button();
      this.button4 = new System.Windows.Forms.Button();
      this.button5 = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(725, 3);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(75, 27);
      this.button1.TabIndex = 0;
      this.button1.Text = "Run/Stop";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // timer1
      // 
      this.timer1.Interval = 200;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.label1.Location = new System.Drawing.Point(410, 5);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(300, 23);
      this.label1.TabIndex = 1;
      this.label1.Text = "Time";
      // 
      // timer2
      // 
      this.timer2.Enabled = true;
      this.timer2.Interval = 500;
      this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(815, 3);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(75, 27);
      this.button2.TabIndex = 2;
      this.button2.Text = "Reset All";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // button3
      // 
      this.button3.Location = new System.Drawing.Point(905, 3);
      this.button3.Name = "button3";
      this.button3.Size = new System.Drawing.Size(75, 27);
      this.button3.TabIndex = 3;
      this.button3.Text = "Clear All";
      this.button3.UseVisualStyleBackColor = true;
      this.button3.Click += new System.EventHandler(this.button3_Click);
      // 
      // button4
      // 
      this.button4.Location = new System.Drawing.Point(12, 3);
      this.button4.Name = "button4";
      this.button4.Size = new System.Drawing.Size(79, 27);
      this.button4.TabIndex = 4;
      this.button4.Text = "Speed Up";
      this.button4.UseVisualStyleBackColor = true;
      this.button4.Click += new System.EventHandler(this.button4_Click);
      // 
      // button5
      // 
      this.button5.Location = new System.Drawing.Point(106, 3);
      this.button5.Name = "button5";
      this.button5.Size = new System.Drawing.Size(84, 27);
      this.button5.TabIndex = 5;
      this.button5.Text = "Slow Down";
      this.button5.UseVisualStyleBackColor = true;
      this.button5.Click += new System.EventHandler(this.button5_Click);
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.label2.Location = new System.Drawing.Point(205, 5);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(188, 23);
      this.label2.TabIndex = 6;
      this.label2.Text = "Speed";
      // 
      // Form1
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(992, 193);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.button5);
      this.Controls.Add(this.button4);
      this.Controls.Add(this.button3);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.button1);
      this.Location = new System.Drawing.Point(20, 40);
      this.Name = "Form1";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "DraveTec ";
      this.Load += new System.EventHandler(this.Form1_Load);
      this.ResumeLayout(false);

    }
		#endregion

    /// <summary>
		/// Program load event
		/// </summary>
		private unsafe void Form1_Load(object sender, System.EventArgs e) {
			int n,i,j,k;
			float q;
			StreamReader file;
      string s;

			updateF1=false;
			// set display variables depending in screen resolution
      gc=CreateGraphics();
      kx=(float)(120.0/gc.DpiX);
      ky=q=(float)(120.0/gc.DpiY);
      courierFontSize = (float)(q*10.2);
	  courierMiniFontSize = (float)(q*8.2);
      sansSerifFontSize=(float)(q*7.8);
      fontSansSerif=new Font("Microsoft Sans Serif",sansSerifFontSize,FontStyle.Regular);
      fontCourier=new Font("Courier New",courierFontSize,FontStyle.Regular);
      fontMiniCourier=new Font("Courier New",courierMiniFontSize,FontStyle.Regular);
      fontCourierBold=new Font("Courier New",courierFontSize,FontStyle.Bold);
      // fast drawing mode
			gc.SmoothingMode=SmoothingMode.HighSpeed;

			// Load cnx file
			cnxFileName = @"C:\calnoren51\test\test.cnx";
			lcdPath = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
			s = @"C:\CalnorenCfg\Calnoren51Cfg.txt";
			if (File.Exists(s)) {
				file=File.OpenText(s);
				// The first line of the config file gives the folder that holds standard.lcs.
				lcdPath=file.ReadLine();
				file.Close();
			}
			// The command-line parameter replaces the default cnx path, so param must be set
			// before Load.
			s=param;
      cnxFileName = s;
      cnxPath=Path.GetDirectoryName(s) ;
			
			// Load standard lcd file
      lcdFileName = Path.Combine(lcdPath, "standard.lcs");
			this.Text="Calnoren51 System: "+cnxFileName;

			thereIsAnalyzer=false;
			
			// Build node names
			nodeName=new string[200];
			for(i=0;i<200;i++) nodeName[i]="";

			// Build lists
			micros=new Micro[4];
			switches=new Switch[100];
			leds=new Led[100];
			hexes=new Hex[100];
			stdlcds=new StdLcd[100];
			lcds=new Lcd[100];
			// Link to bottom
			nodeStatus=new bool[200];
			// Every node starts high, so a first sample before any change records all ones.
			for(i=0;i<200;i++) nodeStatus[i]=true;
			latestNodeStatus=new bool[200];
			for(i=0;i<200;i++) latestNodeStatus[i]=true;
			// Build matrix and init it
			conex=new Terminal*[200];
			// Init indexes
			microsCount=0;switchesCount=0;ledsCount=0;hexesCount=0;stdlcdsCount=0;
			// Node numbering used by the analyzer starts at 2; highestNode begins at 1, which
			// means no nodes.
			highestNode=1;

			// Parse file
			if (File.Exists(cnxFileName)) {
				// Abrir el archivo cnx y parsearlo
					file=File.OpenText(cnxFileName);
					// ReadLine is called before the end check, so an empty file passes null to
					// ParseCnxLine.
					do {
						s=file.ReadLine();
						ParseCnxLine(s);
					} while(!file.EndOfStream);
					file.Close();
				if (microsCount==0) MessageBox.Show("No micro was defined in CNX file");
			} else {
				MessageBox.Show("CNX file not found ("+cnxFileName+")");
			}

			// Init standar lcd array
			lcstate=0;
			lcs=new byte[4096];
			for(i=0;i<4096;i++) {
				lcs[i]=0;
			}
			// Load standard lcd file
			if (File.Exists(lcdFileName)) {
				using(file=File.OpenText(lcdFileName)) {
					while(!file.EndOfStream) {
						s=file.ReadLine();
						ParseLcdLine(s);
					}
				}
			} else {
				MessageBox.Show(lcdFileName+" file not found");
			}
			
			// Open log files
			if (thereIsAnalyzer==true) {
				logFs = new FileStream(logFileName, FileMode.Create);
				logW = new BinaryWriter(logFs);
				s="ARCHIVO DEL ANALIZADOR LOGICO DE CALNOREN51";
				char[] ss=s.ToCharArray();
				byte[] bb;
				bb=new byte[s.Length];
				// Each char is narrowed to one byte, so the header text must stay within
				// single-byte characters.
				for(j=0;j<s.Length;j++) bb[j]=(byte)ss[j];
				logW.Seek(0, SeekOrigin.Begin);
				// Only the first 38 bytes of the text are written, so the node count lands at
				// byte 41 and the first mark at byte 42, where the viewer reads them.
				logW.Write(bb, 0, 38);
				// The header text is followed by CR, LF and 0x1A, then a single node-count byte.
				logW.Write((byte)0xD);
				logW.Write((byte)0xA);
				logW.Write((byte)0x1A);
				// The node count is highestNode-1, matching the nodes 2..highestNode that Analyze
				// packs into each record. Casting to a byte caps it below 256, and the arrays hold
				// 200 nodes.
				logW.Write((byte)(highestNode-1));	// Se envia también la cantidad de nodos para que pueda ser leido en el terminal 
				firstSample=1;
				lastSample=1;
				nodeChange=true;
				marksCount=0;
				FormClosed+=(o,ev) => logW.Close();
			};
		
			// Show controls
			ShowAllSwitches();
			for(k=microsCount-1;k>=0;k--) {
				// Micro windows are cascaded 40 px apart below the main form, with the last one at
				// the top-left.
				micros[k].Location=new Point(Location.X+(microsCount-k-1)*40,Location.Y+(microsCount-k)*40+194);
				micros[k].Show();
			}

			// Ips array
			maxipsindex=14;
			ipstable=new int[] {5,10,20,50,100,200,500,1000,2000,5000,10000,20000,50000,100000};
			// Start at index 10 (10000 ips), which is 2000 instructions per 200 ms tick.
			ipsindex=10;n=ipstable[10];
			ips=n;speed=n/5;
			
			// Show ips
			Paint+=new PaintEventHandler(Form1_Paint);
			label1.Font=fontCourier;
			label2.Font=fontCourier;
			label1.Text=string.Format("Time: {0:n3} usec",systemTime);
			label2.Text=string.Format("Speed: {0:d} ips",ips);

			// Set step by step by default
			step=true;
			ClearAll();
			ShowAll();

			updateF1=true;

			if(microsCount<1) {
				// No micro was loaded: close
				MessageBox.Show("No micro has been defined in Cnx file\nDravetec is going to close");
				// Close is called only after the normal setup so the form closes from a consistent
				// state.
				Close();
			}
    }

		/// <summary>
		///  Parse lines de lcs_file
		/// </summary>
		private void ParseLcdLine(string s) {
			string ss;
			int i;
			byte b;

			// The lcs file lists "CODE hh" followed by 8 lines of eight 0/1 characters. lcstate
			// counts the row from 1 to 8 and returns to 0 after the last row. Lines starting with
			// '*' are comments.
			if (
				s.StartsWith("*")==false &&
				s.StartsWith("\r")==false &&
				s.StartsWith("\n")==false
				){
					if (lcstate==0) {
						if (s.StartsWith("CODE")==true) {
							lcstate=1;
							lcscode=-1;
							ss=s.Substring(5);
							// The code is hexadecimal. The table holds 4096/8 = 512 characters,
							// and a larger code would index past its end.
							lcscode=Convert.ToInt32(ss,16);
						}
					} else if (s.Length>=8) {
						b=0;
						for(i=0;i<8;i++) {
							b=(byte)(b<<1);
							if (s.Substring(i).StartsWith("1")==true) b|=1;
						}
						// Row r of character code goes to lcs[code*8+r-1]. For example, code 0x41,
						// row 1 goes to index 520.
						lcs[lcscode*8+lcstate-1]=b;
						lcstate++;
						if (lcstate>8) lcstate=0;
					}
				}
		}

		/// <summary>
		/// Step by step execution of one microcontroller
		/// </summary>
		public void Step(Micro mic) {
			// Micros are executed machine cycle by machine cycle in order of their local time until
			// the one passed in has ended an instruction. If execution stops first (execStatus not
			// 0), step is forced on, which ends a run.
			bool reached=false;
			// Who is the next ???
      Micro next=WhoIsNext();
			// The first cycle always runs, even when the chosen micro is not mic.
			next.Execute();
			// execStatus=1 cause current instruction has to be repeated
			if (next.execStatus==0) {
        do {
          // System time follows the micro that just executed. Because the earliest micro always
          // runs first, system time does not go backwards.
          systemTime=next.microTime;
					if (next==mic && mic.InstructionDone) {
						reached=true;
						break;
					}
					next=WhoIsNext();
					next.Execute();
				} while (next.execStatus==0);
			}
			if (!reached) step=true;
      if (step==true) label1.Text=string.Format("Time: {0:n3} usec",systemTime);
    }

		/// <summary>
		///  Check which micro goes next
		/// </summary>
    public Micro WhoIsNext() {
      // Returns null when there are no micros; Step would then fail on next.Execute().
      if (microsCount==0) return null;
      if (microsCount==1) return micros[0];
      // Find the micro with the smallest execution time
      double min=micros[0].microTime;
      int j=0;
      // On equal times the lowest index wins, so micros[0] runs first in a tie.
      for(int i=1;i<microsCount;i++) {
        double f=micros[i].microTime;
        if (f<min){
          min=f;
          j=i;
        }
      }
      return micros[j];
    }

		/// <summary>
		/// Clear micros, time and peripherals
		/// </summary>
		public void ClearAll() {
			int i;
      
			// Clear micros
			for(i=0;i<microsCount;i++) micros[i].Clear();
      
			// Clear peripherals: standard lcd
			for(i=0;i<stdlcdsCount;i++) stdlcds[i].Clear();

			// Clear peripherals: serial lcd
			for(i=0;i<lcdsCount;i++) lcds[i].Clear();

			// With an analyzer running, time is kept so the log timestamps never go backwards.
			if (!thereIsAnalyzer) {
				// Clean current time only if there is no logical analyzer
				for(i=0;i<microsCount;i++) micros[i].microTime=0;
				systemTime=0;
				label1.Text=String.Format("Time: {0:n3} usec",systemTime);
			}
		}

		/// <summary>
		/// Starts the execution of the micros
		/// </summary>
		public void StartExecution() {
			int i;
			for(i=0;i<microsCount;i++) micros[i].HideProgram();
			timer1.Enabled=true;
		}

		/// <summary>
		/// Stops the execution of the micros (to inspect programs)
		/// </summary>
		public void StopExecution(Micro mic, int pc) {
			int i=0;
			int j;

			if (microsCount>0) {
				// If mic is not found, i ends at microsCount and that number is shown in the
				// message.
				while (micros[i]!=mic) {
					i++;
					if (i>=microsCount) {
						break;
					}
				}
			}
			step=true;
			timer1.Enabled=false;
			for(j=0;j<microsCount;j++) micros[j].ShowProgram();
			MessageBox.Show(string.Format("Undefined code at PC={0:X4} in micro {1:d}",pc,i));
		}

		/// <summary>
		/// Execute all lines of microcontroller code and display data
		/// </summary>
		public void ActAllPorts() {
			int i;

      // The ports act -----------------------------------------
			// Find all node states
			FindAllNodeStatus();
      
			// Act upon ports
			for(i=0;i<microsCount;i++) micros[i].ActPort(true); //Primero actuamos suministrando señal
		}

		/// <summary>
		/// Erase on screen and draw all
		/// </summary>
		public void ShowAll() {
			int i;

    	// Micros
			for(i=0;i<microsCount;i++) micros[i].ShowAll();
			// Peripherals
			ShowAllPeripherals();
		}

    /// <summary>
		/// Peripherals
		/// </summary>
		public void ShowAllPeripherals() {
      ShowAllSwitches();
      ShowAllLeds();
      ShowAllStdLcds();
      ShowAllLcds();
      ShowAllHexes();
    }
    public void ShowSwitch(Switch sw) {
			int i,x,y;
      Pen p,q;
      
			i=sw.nc;
			// If i negative, it draws
      if (i<0) {
        i=-1-i;
        // There are 8 slots per row, each 124 px wide and 39 px high, matching the grid in
        // Form1_Paint. For example, slot 9 is at x=173, y=82.
        x=(i % 8)*124+49;
        y=(i/8)*39+43;
        p=new Pen(Color.Blue,1);
        q=new Pen(Color.Beige,1);
        if (sw.isKey) {
          // Definition of a key
          gc.DrawLine(p,x-6,y-4,x+24,y-4);
          gc.DrawLine(p,x+24,y-4,x+24,y);
          gc.DrawLine(p,x-6,y+28,x+24,y+28);
          gc.DrawLine(p,x+24,y+28,x+24,y+24);
        } else {
          // Definition of a switch
          gc.DrawLine(p,x-6,y+6,x+2,y+6);
          gc.DrawLine(p,x-6,y+26,x+2,y+26);
          gc.DrawLine(p,x+8,y+16,x+16,y+16);
          // Position
          if (sw.position==true) {
            gc.DrawLine(q,x+2,y+26,x+8,y+16);
	          gc.DrawLine(p,x+2,y+6,x+8,y+16);
          } else {
            gc.DrawLine(q,x+2,y+6,x+8,y+16);
	          gc.DrawLine(p,x+2,y+26,x+8,y+16);
          }
        }
        // Nodes
				if (nodeStatus[sw.nx]==true) sw.labNx.ForeColor=Color.Black; else sw.labNx.ForeColor=Color.Red;
				if (nodeStatus[sw.n0]==true) sw.labN0.ForeColor=Color.Black; else sw.labN0.ForeColor=Color.Red;
				if (nodeStatus[sw.n1]==true) sw.labN1.ForeColor=Color.Black; else sw.labN1.ForeColor=Color.Red;
				sw.labNx.Text=GetNodeId(sw.nx);
				sw.labN0.Text=GetNodeId(sw.n0);
				sw.labN1.Text=GetNodeId(sw.n1);
				p.Dispose();q.Dispose();
			}
    }
    public void ShowAllSwitches() {
      int i;

			for(i=0;i<switchesCount;i++) {
        ShowSwitch(switches[i]);
      }
    }
    public void ShowLed(Led led) {
      int i,x,y;
      Pen p,q;
      Brush b,c;
      Point[] r;
      
			// Position
			i=led.nc-1;
      x=(i %8)*124+62;
      y=(i/8)*39+64;
      p=new Pen(Color.Blue,1);
      q=new Pen(Color.Beige,1);
      gc.DrawLine(p,x-8,y-8,x-8,y+8);
      gc.DrawLine(p,x-8,y-8,x+8,y);
      gc.DrawLine(p,x-8,y+8,x+8,y);
      gc.DrawLine(p,x+8,y-8,x+8,y+8);
      gc.DrawLine(p,x-16,y,x-8,y);
      gc.DrawLine(p,x+8,y,x+16,y);

      // It must be turned on ?
      c=new SolidBrush(Color.White);
      switch(led.color) {
        case 0 : b=new SolidBrush(Color.Red); break;
        case 1 : b=new SolidBrush(Color.LightGreen); break;
        case 2 : b=new SolidBrush(Color.Yellow); break;
        case 3 : b=new SolidBrush(Color.LightBlue); break;
        default : b=new SolidBrush(Color.Red); break;
      }
      r=new Point[3];
      r[0]=new Point(x-7,y-7);r[1]=new Point(x-7,y+7);r[2]=new Point(x+8,y);
			if ((nodeStatus[led.nAnode]==true) && (nodeStatus[led.nCathode]==false)) gc.FillPolygon(b,r);      
		  else gc.FillPolygon(c,r);      
      
			// Nodes
			if (nodeStatus[led.nAnode]==true) led.labNAnode.ForeColor=Color.Black; else led.labNAnode.ForeColor=Color.Red;
			if (nodeStatus[led.nCathode]==true) led.labNCathode.ForeColor=Color.Black; else led.labNCathode.ForeColor=Color.Red;
			led.labNAnode.Text=GetNodeId(led.nAnode);
      led.labNCathode.Text=GetNodeId(led.nCathode);
			p.Dispose();q.Dispose();b.Dispose();c.Dispose();
		}
    public void ShowAllLeds() {
      int i;
      
			for(i=0;i<ledsCount;i++) {
        ShowLed(leds[i]);
      }
    }
    public void ShowStdLcd(StdLcd lcd) {
      int i,x,y,j,k;
      Pen p,q;
      Brush b,w,f;
			
			// In position form < LCD m1 (V10:000001423)-6->
			i=lcd.nc;
      j=(i %8)*124+2-1;
      k=(i/8)*39+37-1;
			p=new Pen(Color.Blue,1);

			// Background rectangle
      q=new Pen(Color.Beige,1);
			b=new SolidBrush(Color.Beige);
      w=new SolidBrush(Color.White);
      f=new SolidBrush(Color.LightGreen);
			gc.FillRectangle(b,j,k,248,77);

			// LCD
      gc.DrawRectangle(p,j+43,k+1,200,40);
      gc.FillRectangle(f,j+44,k+2,199,39);
			p.Dispose();q.Dispose();b.Dispose();w.Dispose();f.Dispose();

			// Nodes
			if (nodeStatus[lcd.noders]==true) lcd.labNRS.ForeColor=Color.Black; else lcd.labNRS.ForeColor=Color.Red;
			if (nodeStatus[lcd.noderw]==true) lcd.labNRW.ForeColor=Color.Black; else lcd.labNRW.ForeColor=Color.Red;
			if (nodeStatus[lcd.nodee]==true) lcd.labNE.ForeColor=Color.Black; else lcd.labNE.ForeColor=Color.Red;
			for(i=0;i<8;i++) if (nodeStatus[lcd.nodedb[i]]==true) lcd.labND[i].ForeColor=Color.Black; else lcd.labND[i].ForeColor=Color.Red;
			lcd.labNRS.Text=GetNodeId(lcd.noders);
			lcd.labNRW.Text=GetNodeId(lcd.noderw);
			lcd.labNE.Text=GetNodeId(lcd.nodee);
			for(i=0;i<8;i++) lcd.labND[i].Text=GetNodeId(lcd.nodedb[i]);
			if (lcd.dl==true) lcd.labMode.Text="8-bit"; else lcd.labMode.Text="4-bit";

			// Text on LCD
			ShowTextStdLcd(lcd);
		}
    public void ShowAllStdLcds() {
      int i;
			
			for(i=0;i<stdlcdsCount;i++) ShowStdLcd(stdlcds[i]);
		}
		public void LcsPutChXY(StdLcd lcd, byte c, int x, int y) {
			int j,k,j2;
			uint n;
			byte b;
			Pen pen=new Pen(Color.Black);
			
			// Codes 0-15 come from the display's own CGRAM, and codes 8-15 mirror 0-7. Other codes
			// come from the shared lcs font table.
			if (c<=15) {
				// Custom chars
				c&=7;
			}
			// Each character takes 8 bytes, one per row. Only the low 5 bits are drawn, right to
			// left, with 2 pixels per dot.
			j=c<<3;
			for(k=7;k>=0;k--,y+=2,j++) {
				if (c<0x10) b=lcd.cgram[j]; else b=lcs[j];
				for(j2=x+8,n=5;n>0;j2-=2,n--) {
					if ((b & 1)!=0) gc.DrawRectangle(pen,j2,y,1,1);
					b>>=1;
				}
			}
			pen.Dispose();
		}
		public void ShowTextStdLcd(StdLcd lcd) {
			int x,y,y1,i,j,n;
			byte cur,l;
			sbyte c,c1;
			int co;
			int x0,y0;
			Pen pencur=new Pen(Color.Black,2);
			Pen penblk=new Pen(Color.LightGreen,2);
			bool blkblk;
			bool blktg;
			
			// Position
			n=lcd.nc;
			x=(n %8)*124+50;
			y=(n/8)*39+40;

			// Erase Lcd if it is the first time
			lcd.oldest=true;

			// Si hay que titilar la letra o mostrar el cursor
			if (lcd.b>0) {
				blkblk=blink;
				blktg=blktog;
			} else {
				blkblk=false;
				blktg=false;
			}

			// Display was turned on ?
			if (lcd.d!=lcd.oldd) {
				if ((lcd.d==1) && (lcd.oldd==0)) {
					lcd.oldest=true;
				}
			}

			// If updating, show text
			lcd.oldd=lcd.d;
			if (lcd.d==1) {	
				// Cursor position in display memory
				cur=lcd.cursor;
				// Line 1 uses DDRAM addresses 0x00-0x27 and line 2 uses 0x40-0x67; each line wraps
				// at 40. Cursor column c covers 0..31 across both visible lines, or -1 when the
				// cursor is off-screen. For example, with cursor=0x42 and desp=0, c=2+16=18, which
				// is line 2, column 2.
				if (cur<0x40) {
					c=(sbyte)(cur-lcd.desp);
					// A negative offset wraps around the 40-character line. For example, cursor 1
					// with desp 3 gives -2, then 38, which is past 15 and so off-screen.
					if (c<0) c+=40;
					if (c>15) c=-1;
				} else {
					c=(sbyte)(cur-lcd.desp-0x40);
					if (c<0) c+=40;
					c+=16;
					if (c>31) c=-1;
				}

				// Draw cursor
				c1=-1;
				co=lcd.oldcur;
				if (lcd.c!=0) c1=c;
				if (lcd.oldcur!=c) {
					if (lcd.c!=0) c1=c;
					co=c;
				}
				if (co>=0) {
					y0=y+(c1/16)*19+16;
					x0=x+(c1%16)*12;
					gc.DrawLine(penblk,x0,y0,x0+10,y0);
				}

				// Only updated chars are rewritten
				for(i=0,x0=x;i<16;i++) {
					// The visible column i maps to DDRAM address (desp+i)%40. For example, desp=38
					// and i=3 give address 1.
					l=(byte)((lcd.desp+i)%40);
					if ((lcd.oldest==true) || (lcd.ddram[l]!=lcd.oldtext[i]) || (co==i) || ((blktg==true) && (i==c))) {
						if ((blktg==true) && (i==c)) {
							// Character code 128 is drawn on the blink phase in place of the
							// stored character.
							if (blkblk==true) LcsPutChXY(lcd,128,x0,y);
							else LcsPutChXY(lcd,lcd.ddram[l],x0,y);
							if (lcd.c!=0) c1=c;
							// Clearing blktog means the blink is redrawn only once per timer2
							// tick.
							blktog=false;
						} else {
							LcsPutChXY(lcd,lcd.ddram[l],x0,y);
							if ((lcd.c!=0) && (i==c)) c1=c;
							lcd.oldtext[i]=lcd.ddram[l];
						}
					}
					x0+=12;
				}
				
				// Process second line
				y1=y+19;
				for(j=16,x0=x;j<32;j++) {
					l=(byte)(((j+lcd.desp-16)%40)+0x40);
					if ((lcd.oldest==true) || (lcd.ddram[l]!=lcd.oldtext[j]) || (co==j) || ((blktg==true) && (j==c))) {
						if ((blktg==true) && (j==c)) {
							if (blkblk==true) LcsPutChXY(lcd,128,x0,y1);
							else LcsPutChXY(lcd,lcd.ddram[l],x0,y1);
							if (lcd.c!=0) c1=c;
							blktog=false;
						} else {
							LcsPutChXY(lcd,lcd.ddram[l],x0,y1);
							if ((lcd.c!=0) && (j==c)) c1=c;
							lcd.oldtext[j]=lcd.ddram[l];
						}
					}
					x0+=12;
				}
				
				// Draw cursor
				if (c1>=0) {
					y0=y+(c1/16)*19+16;
					x0=x+(c1%16)*12;
					gc.DrawLine(pencur,x0,y0,x0+10,y0);
				}
				// When c is -1, oldcur stores 255 through the byte cast.
				lcd.oldcur=(byte)c;
			}
			lcd.oldest=false;
			pencur.Dispose();penblk.Dispose();
		}
    public void ShowLcd(Lcd lcd) {
      int i,j,k;
      Pen p,q;
      Brush b,w,f;
			
			// In position form < LCD m1 (V10:000001423)-6->
			i=lcd.nc;
      j=(i %8)*124+2-1;
      k=(i/8)*39+37-1;
			p=new Pen(Color.Blue,1);

			// Background rectangle
      q=new Pen(Color.Beige,1);
			b=new SolidBrush(Color.Beige);
      w=new SolidBrush(Color.White);
      f=new SolidBrush(Color.LightGreen);
			gc.FillRectangle(b,j,k,248,77);

			// LCD
      gc.DrawRectangle(p,j+43,k+1,200,40);
      gc.FillRectangle(f,j+44,k+2,199,39);
			p.Dispose();q.Dispose();b.Dispose();w.Dispose();f.Dispose();

			// Nodes
			if (nodeStatus[lcd.nodclk]==true) lcd.labNCLK.ForeColor=Color.Black; else lcd.labNCLK.ForeColor=Color.Red;
			if (nodeStatus[lcd.noddat]==true) lcd.labNDAT.ForeColor=Color.Black; else lcd.labNDAT.ForeColor=Color.Red;
			if (nodeStatus[lcd.nodload]==true) lcd.labNLOAD.ForeColor=Color.Black; else lcd.labNLOAD.ForeColor=Color.Red;
			lcd.labNCLK.Text=GetNodeId(lcd.nodclk);
			lcd.labNDAT.Text=GetNodeId(lcd.noddat);
			lcd.labNLOAD.Text=GetNodeId(lcd.nodload);

			// Text on LCD
			ShowTextLcd(lcd);
		}
    public void ShowAllLcds() {
      int i;
			
			for(i=0;i<lcdsCount;i++) ShowLcd(lcds[i]);
		}
		public void ShowTextLcd(Lcd lcd) {
			int i,x,y,cursor,n,n1;
			Pen pencur=new Pen(Color.Black,2);
			Pen penblk=new Pen(Color.LightGreen,2);
			
			// Cursor x,y
			cursor=lcd.cursor;
			
			// Position of lcd on screen
			n=lcd.nc;
			x=(n %8)*124+50;
			y=(n/8)*39+40;

			// Erase Lcd if it is the first time
			lcd.oldest=true;

			// If updating, show text
			for(i=0;i<32;i++) {
				if (lcd.oldest || (lcd.texto[i]!=lcd.oldtext[i])) {
					// The 32 cells are laid out as 2 rows of 16: bits 0-3 give the column and bit
					// 4 gives the row.
					SerialLcsPutChXY(lcd,lcd.texto[i],(i&0xF)*12+x,(i>>4)*19+y);
					lcd.oldtext[i]=lcd.texto[i];
				}
			}
			
			// Cursor
			if (lcd.oldest || (lcd.showcur!=lcd.oldshowcur)) {
				if (lcd.showcur==true) {
					n=y+(cursor/16)*19+16;
					n1=x+(cursor%16)*12;
					gc.DrawLine(pencur,n1,n,n1+10,n);
				} else {
					n=y+(cursor/16)*19+16;
					n1=x+(cursor%16)*12;
					gc.DrawLine(penblk,n1,n,n1+10,n);
				}
				lcd.oldshowcur=lcd.showcur;
			}

			lcd.oldest=false;
			pencur.Dispose();penblk.Dispose();
		}

		public void SerialLcsPutChXY(Lcd lcd, byte c, int x, int y) {
			int i,j,x0,y0;
			uint n;
			byte b;
			Pen pen=new Pen(Color.Black);
			
			// Control chars are shown as blank
			if (c<16) c=32;

			// Dibujo caracter ROM
			j=c<<3;
			for(i=7,y0=y;i>=0;i--,y0+=2) {
				// Read from ROM character
				if (c>=16) {
					b=lcs[j];
					for(n=5,x0=x+8;n>0;n--,x0-=2) {
						if ((b & 1)!=0) gc.DrawRectangle(pen,x0,y0,1,1);
						b>>=1;
					}
					j++;
				}
			}
			pen.Dispose();
		}

		/// <summary>
		/// Hexadecimal displays
		/// </summary>
		public void ShowAllHexes() {
			int i;

			for(i=0;i<hexesCount;i++) ShowHex(hexes[i]);
		}
    
		/// <summary>
		/// Logical analyzer must be updated ?
		/// </summary>
		public void Analyze() { 
			byte b,b2,b3;
			int i,j,k,k2,k3;
			int l;

			if (thereIsAnalyzer==true) {
				// Recording stops after 1,000,000 records, each counted in marksCount, so the log
				// file size stays bounded.
				if ((systemTime>=analyzerInitialTime) && (marksCount<1000000)) {
					// Past analyzerFinalTime only one closing record is written, because
					// lastSample is set to 0 after the first one.
					if (systemTime<=analyzerFinalTime) {
						// Is it the first sample ?
						if (firstSample!=0) {
							logW.Write(systemTime);
							marksCount++;
							b=0;
							k=0;
							for(l=2;l<=highestNode;l++) {
								b<<=1;
								if (latestNodeStatus[l]==true) b|=1;
								k++;
								if (k==8) {
									logW.Write(b);
									k=0;b=0;
								}
							}
							// Shifting by 8-k puts the leftover bits at the top of the byte, the
							// same order as the full bytes.
							if (k>0) logW.Write((byte)(b<<(8-k)));
							firstSample=0;
						}
						
						// State of a node changes
					 	if (nodeChange==true) {
							logW.Write(systemTime);
							marksCount++;
							b2=0;
							k2=0;
							for(l=2;l<=highestNode;l++) {
								b2<<=1;
								if (nodeStatus[l]==true) b2|=1;
								k2++;
								if (k2==8) {
									logW.Write(b2);
									k2=0;b2=0;
								}
							}
							if (k2>0) logW.Write((byte)(b2<<(8-k2)));
						}

						// One of nodes
						if (lastSample==2) {

							// Two times at the same instant
							logW.Write(systemTime);
							marksCount++;

							b3=0;
							k3=0;
							for(l=2;l<=highestNode;l++) {
								b3<<=1;
								if (nodeStatus[l]==true) b3|=1;
								k3++;
								if (k3==8) {
									logW.Write(b3);
									k3=0;b3=0;
								}
							}
							if (k3>0) logW.Write((byte)(b3<<(8-k3)));
						}
					} else {			// When final sample has been read
						if (lastSample==1) {
							logW.Write(systemTime);
							marksCount++;
							b=0;
							j=0;
							for(i=2;i<=highestNode;i++) {
								b<<=1;
								if (nodeStatus[i]==true) b|=1;
								j++;
								if (j==8) {
									logW.Write(b);
									j=0;
									b=0;
								}
							}
							if (j>0) logW.Write((byte)(b<<(8-j)));
							lastSample=0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Return node name or node number of a node
		/// </summary>
    public string GetNodeId(int n) {
			if (nodeName[n].Length>0) return nodeName[n];
			else return string.Format("{0:d}",n);
		}

		#region EVENT HANDLING
    /// <summary>
		/// Run/stop button on screen is pressed
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e) {
      int i;

			if ((step=!step)==false) {
        // Start execution
        for(i=0;i<microsCount;i++) micros[i].HideProgram();
        timer1.Enabled=true;
      } else {
        // Stop execution
        timer1.Enabled=false;
        for(i=0;i<microsCount;i++) micros[i].ShowProgram();
      }
    }

		/// <summary>
		/// Reset all micros is pressed
		/// </summary>
    private void button2_Click(object sender, System.EventArgs e) {
      int i;

			// Reset micros
			for(i=0;i<microsCount;i++) micros[i].Reset();
      ShowAll();
    }
    
		/// <summary>
		/// Clear all is pressed
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e) {
      ClearAll();
      ShowAll();
    }
    
		/// <summary>
		/// Speed Up is pressed
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e) {
      int i=ipsindex;
      int n;

			// Speed up
			if (i<maxipsindex-1) ipsindex=i+1;
			n=ipstable[ipsindex];
			// The speed index is limited to 0..maxipsindex-1, so ipstable is never overrun.
			ips=n;speed=n/5;
			label2.Text=String.Format("Speed: {0:d} ips",ips);
    }
    
		/// <summary>
		/// Slow Down is pressed
		/// </summary>
		private void button5_Click(object sender, System.EventArgs e) {
      int i=ipsindex;
      int n;

			// Slow down
			if (i>0) ipsindex=i-1;
			n=ipstable[ipsindex];
			ips=n;speed=n/5;
			label2.Text=String.Format("Speed: {0:d} ips",ips);
    }

		/// <summary>
		/// Event reserved for time execution of the micro
		/// </summary>
    private void timer1_Tick(object sender, System.EventArgs e) {
      int i,n;

			// Step by step
			n=0;
			// Each 200 ms tick executes up to speed=ips/5 instructions, so the rate is ips
			// instructions per second. It stops early when Step sets step.
			if (0<speed) while(step==false) {
				Step(micros[0]);
				n++;
				if (n>=speed) break;
			}
			
			// Past the analyzer window its closing mark is written even without a node change.
			Analyze();
			// Show peripherals
			ShowAllPeripherals();
			for(i=0;i<microsCount;i++) micros[i].ShowData();

			// Stop running by step by step timer expired
			if (step==true) {
        for(i=0;i<microsCount;i++) micros[i].ShowProgram();
				timer1.Enabled=false;
			}
			label1.Text=String.Format("Time: {0:n3} usec",systemTime);
    }
    
		/// <summary>
		/// To blink characters
		/// </summary>
		private void timer2_Tick(object sender, System.EventArgs e) {
      blink=!blink;
			blktog=true;
    }
    
		/// <summary>
		/// When switch button down is pressed each raising edge on this switch
		/// must make clock lead when B1=1
		/// </summary>
    private void sw_Click(object ob, System.EventArgs e) {
      int n;
      Switch sw;
      
			Button b=(Button)ob;

      // Switch buttons are found through TabIndex: 2000+n for toggle clicks, 1000+n for press and
      // release. If nothing matches, n equals switchesCount and the event is ignored.
      for(n=0;n<switchesCount;n++) if ((b.TabIndex-2000)==n) break;
      if (n<switchesCount) {
        sw=switches[n];
        sw.position=!sw.position;

				// wx follows the position: n1 when on, n0 when off.
				if (sw.position==true) sw.wx=sw.n1; else sw.wx=sw.n0;
				ActAllPorts();
        ShowAll();
      }
    }

		/// <summary>
		/// Button mouse down event
		/// </summary>
    private void sw_MouseDown(object ob, System.Windows.Forms.MouseEventArgs e){
      int n;
      
			Button b=(Button)ob;
      for(n=0;n<switchesCount;n++) if ((b.TabIndex-1000)==n) break;
      if (n<switchesCount) {
        switches[n].position=true;

				Switch sw=switches[n];
				sw.wx=sw.n1;

				ActAllPorts();
				ShowAll();
      }
    }

		/// <summary>
		/// Button mouse up event
		/// </summary>
    private void sw_MouseUp(object ob, System.Windows.Forms.MouseEventArgs e){
      int n;
      
			Button b=(Button)ob;
      for(n=0;n<switchesCount;n++) if ((b.TabIndex-1000)==n) break;
      if (n<switchesCount) {
        switches[n].position=false;

				Switch sw=switches[n];
				sw.wx=sw.n0;
				
				ActAllPorts();
				ShowAll();
      }
    }

		/// <summary>
		/// Drawing black rectangles
		/// </summary>
    private void Form1_Paint(object ob, System.Windows.Forms.PaintEventArgs e) {
      int i,j;
      Pen p;
		p=new Pen(Color.White,1);

      for(i=35;i<230;i+=39) gc.DrawLine(p,0,i,999,i);
      for(j=0;j<1116;j+=124) gc.DrawLine(p,j,35,j,190);
			p.Dispose();
			// The peripherals are not drawn until Load has finished building them.
			if (updateF1==true) ShowAllPeripherals();
    }
		#endregion

		protected override void Dispose(bool disposing) {
			// Designer components are released before the base form's Dispose. The finally block
			// runs even after the return.
			if (disposing==true) {
				try {
					DisposeComponents();
					return;
				}
				finally {
					base.Dispose(true);
				}
			}
			base.Dispose(false);
			return;
		}
	}
}
