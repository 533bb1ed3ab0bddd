using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dravetec
{
	/// <summary>
	/// What is tied to a node: a micro's port pin (kind 1), a switch's common terminal (2), a
	/// parallel LCD's data line (3) or a switch's contact (4). Each node's terminals form a list
	/// that starts at conex[node].
	/// </summary>
	public unsafe struct Terminal
	{
		public int kind;
		public int part;
		public int pin;
		public Terminal* next;
	}

	public partial class Form1
	{
		unsafe void Tie(int node, int kind, int part, int pin)
		{
			Terminal* t = (Terminal*)Marshal.AllocHGlobal(sizeof(Terminal));
			t->kind = kind;
			t->part = part;
			t->pin = pin;
			t->next = conex[node];
			conex[node] = t;
		}

		int Node(string s)
		{
			int n = Convert.ToInt32(s);
			if (n > highestNode) highestNode = n;
			return n;
		}

		void Place(Control c, int x, int y)
		{
			c.Location = new Point(x, y);
			Controls.Add(c);
		}

		/// <summary>
		/// One line of the cnx file: the type letter is glued to the first field.
		/// </summary>
		private void ParseCnxLine(string s)
		{
			if (string.IsNullOrEmpty(s)) return;
			string[] f = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length == 0) return;
			char type = char.ToUpper(f[0][0]);
			f[0] = f[0].Substring(1);
			int i, x, y;
			switch (type)
			{
				case 'U':
				case 'V':
					if (microsCount >= 4)
					{
						MessageBox.Show("Error in CNX file: Too many micros, extra ignored");
						return;
					}
					int[] pinNodes = new int[32];
					for (i = 0; i < 32; i++) pinNodes[i] = i + 1 < f.Length ? Node(f[i + 1]) : 1;
					string src = Path.IsPathRooted(f[0]) ? f[0] : Path.Combine(cnxPath, f[0]);
					Micro m = new Micro(this, src, pinNodes);
					micros[microsCount] = m;
					for (i = 0; i < 32; i++) Tie(pinNodes[i], 1, microsCount, i);
					microsCount++;
					break;
				case 'A':
					thereIsAnalyzer = true;
					logFileName = Path.ChangeExtension(Path.IsPathRooted(f[0]) ? f[0] : Path.Combine(cnxPath, f[0]), "log");
					analyzerInitialTime = Convert.ToDouble(f[1], System.Globalization.CultureInfo.InvariantCulture);
					analyzerFinalTime = Convert.ToDouble(f[2], System.Globalization.CultureInfo.InvariantCulture);
					break;
				case 'N':
					nodeName[Node(f[0])] = f[1];
					break;
				case 'S':
				case 'K':
					bool isKey = type == 'K';
					int slot = Convert.ToInt32(f[4]);
					Switch sw = new Switch(this, f[0], Node(f[1]), Node(f[2]), Node(f[3]), -1 - slot, isKey);
					int sn = switchesCount;
					switches[switchesCount++] = sw;
					Tie(sw.nx, 2, sn, 0);
					Tie(sw.n0, 4, sn, 0);
					Tie(sw.n1, 4, sn, 0);
					x = (slot % 8) * 124 + 49;
					y = (slot / 8) * 39 + 43;
					// A switch's lever touches n1 at the upper contact and n0 at the lower one.
					Place(sw.labN0, x - 46, isKey ? y - 2 : y + 16);
					Place(sw.labN1, x - 46, isKey ? y + 16 : y - 2);
					if (isKey)
					{
						sw.but.TabIndex = 1000 + sn;
						sw.but.MouseDown += sw_MouseDown;
						sw.but.MouseUp += sw_MouseUp;
						Place(sw.but, x + 26, y + 1);
						Place(sw.labNx, x - 46, y + 7);
						sw.labNx.Visible = false;
						sw.labName.Visible = false;
					}
					else
					{
						sw.but.TabIndex = 2000 + sn;
						sw.but.Click += sw_Click;
						Place(sw.but, x + 58, y + 8);
						Place(sw.labNx, x + 18, y + 9);
						Place(sw.labName, x + 18, y - 7);
					}
					break;
				case 'L':
					Led led = new Led(this, f[0], Node(f[1]), Node(f[2]), Convert.ToInt32(f[3]), Convert.ToInt32(f[4]) + 1);
					leds[ledsCount++] = led;
					x = ((led.nc - 1) % 8) * 124 + 62;
					y = ((led.nc - 1) / 8) * 39 + 64;
					Place(led.labNAnode, x - 57, y - 7);
					Place(led.labNCathode, x + 17, y - 7);
					Place(led.labName, x - 27, y - 28);
					break;
				case 'H':
					Hex h = new Hex(this, Node(f[0]), Node(f[1]), Node(f[2]), Node(f[3]), Node(f[4]), Convert.ToInt32(f[5]));
					hexes[hexesCount++] = h;
					x = (h.nc % 8) * 124;
					y = (h.nc / 8) * 39 + 35;
					Place(h.labND0, x + 4, y + 2);
					Place(h.labND1, x + 4, y + 20);
					Place(h.labND2, x + 80, y + 2);
					Place(h.labND3, x + 80, y + 20);
					Place(h.labNcomun, x + 42, y + 23);
					break;
				case 'D':
					int[] d = new int[15];
					for (i = 0; i < 15; i++) d[i] = Node(f[i]);
					StdLcd lcd = new StdLcd(this, d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7], d[8], d[9], d[10],
						d[11], d[12], d[13], d[14], Convert.ToInt32(f[15]));
					for (i = 0; i < 8; i++) Tie(d[3 + i], 3, stdlcdsCount, i);
					stdlcds[stdlcdsCount++] = lcd;
					x = (lcd.nc % 8) * 124 + 1;
					y = (lcd.nc / 8) * 39 + 36;
					Place(lcd.labNRS, x, y + 42);
					Place(lcd.labNRW, x + 40, y + 42);
					Place(lcd.labNE, x + 80, y + 42);
					Place(lcd.labMode, x + 130, y + 43);
					for (i = 0; i < 8; i++) Place(lcd.labND[i], x + i * 31, y + 60);
					break;
				case 'C':
					Lcd slcd = new Lcd(this, Node(f[0]), Node(f[1]), Node(f[2]), Convert.ToInt32(f[3]));
					lcds[lcdsCount++] = slcd;
					x = (slcd.nc % 8) * 124 + 1;
					y = (slcd.nc / 8) * 39 + 36;
					Place(slcd.labNCLK, x, y + 45);
					Place(slcd.labNDAT, x + 40, y + 45);
					Place(slcd.labNLOAD, x + 80, y + 45);
					break;
			}
		}

		/// <summary>
		/// Node levels by wired-AND: node 0 low, node 1 high, every other node high unless a micro
		/// pin whose latch bit is 0, a reading parallel LCD, or a switch or key joining it to a low
		/// node ties it low.
		/// </summary>
		unsafe void ResolveNodes()
		{
			bool[] low = new bool[200];
			low[0] = true;
			for (int i = 2; i <= highestNode; i++)
				for (Terminal* t = conex[i]; t != null; t = t->next)
					if ((t->kind == 1 && !micros[t->part].PinOut(t->pin)) || (t->kind == 3 && !stdlcds[t->part].statedb[t->pin]))
						low[i] = true;
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 2; i <= highestNode; i++)
				{
					if (low[i]) continue;
					for (Terminal* t = conex[i]; t != null; t = t->next)
					{
						Switch sw = switches[t->part];
						int joined = t->kind == 2 ? sw.wx : t->kind == 4 && sw.wx == i ? sw.nx : -1;
						if (joined >= 0 && low[joined])
						{
							low[i] = true;
							changed = true;
							break;
						}
					}
				}
			}
			for (int i = 0; i < 200; i++) nodeStatus[i] = !low[i];
			nodeStatus[1] = true;
		}

		/// <summary>
		/// Finds every node's level, sets nodeChange when one changed, and feeds the LCDs and the
		/// analyzer at the current time.
		/// </summary>
		public void FindAllNodeStatus()
		{
			int i;
			Array.Copy(nodeStatus, latestNodeStatus, 200);
			ResolveNodes();
			for (i = 0; i < lcdsCount; i++) lcds[i].Modif();
			for (i = 0; i < stdlcdsCount; i++) stdlcds[i].Modif();
			// A parallel LCD being read drives its data lines from this edge on.
			if (stdlcdsCount > 0) ResolveNodes();
			nodeChange = false;
			for (i = 0; i < 200; i++) if (nodeStatus[i] != latestNodeStatus[i]) nodeChange = true;
			Analyze();
			nodeChange = false;
		}

		/// <summary>
		/// Hexadecimal digit of d3..d0, shown while the common node is low.
		/// </summary>
		public void ShowHex(Hex h)
		{
			int x = (h.nc % 8) * 124, y = (h.nc / 8) * 39 + 35;
			h.est0 = nodeStatus[h.nd0];
			h.est1 = nodeStatus[h.nd1];
			h.est2 = nodeStatus[h.nd2];
			h.est3 = nodeStatus[h.nd3];
			h.estcomun = nodeStatus[h.ncomun];
			h.val = (h.est3 ? 8 : 0) | (h.est2 ? 4 : 0) | (h.est1 ? 2 : 0) | (h.est0 ? 1 : 0);
			gc.FillRectangle(Brushes.Black, x + 47, y + 2, 30, 22);
			if (!h.estcomun) gc.DrawString(string.Format("{0:X1}", h.val), fontCourierBold, Brushes.Red, x + 51, y + 2);
			Label[] labs = { h.labND0, h.labND1, h.labND2, h.labND3, h.labNcomun };
			int[] nodes = { h.nd0, h.nd1, h.nd2, h.nd3, h.ncomun };
			for (int i = 0; i < 5; i++)
			{
				labs[i].ForeColor = nodeStatus[nodes[i]] ? Color.Black : Color.Red;
				labs[i].Text = GetNodeId(nodes[i]);
			}
		}
	}
}
