using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Zennoren
{
	public partial class Form1
	{
		/// <summary>
		/// Level of a shown row's signal at the loaded mark: a node's state, a bus value, or -1.
		/// </summary>
		int RowValue(int id)
		{
			if (id < 200) return id < this.nodeCount && this.nodeCurrentStatus[id] ? 1 : 0;
			if (id < 240) return id - 200 < this.busCount ? this.currentBusVal[id - 200] : 0;
			return -1;
		}

		bool drawingGraph;

		/// <summary>
		/// Draws the 16 shown rows across the plot (x 230 to 950, 10 divisions of zoo[zoom] us
		/// from the window start), walking the marks of the log, and sets the time labels.
		/// </summary>
		public void DrawGraph()
		{
			// A repaint let in by DoEvents while the marks are walked waits for this walk.
			if (this.drawingGraph) return;
			this.drawingGraph = true;
			try { this.WalkMarks(); }
			finally { this.drawingGraph = false; }
		}

		void WalkMarks()
		{
			int z = this.zoo[this.zoom];
			double ws = this.cursor * (double)z + this.firstTime;
			double we = ws + 10.0 * z;
			double scale = 720.0 / (10.0 * z);
			this.ShowTimeLabels();
			int[] id = new int[16];
			int[] val = new int[16];
			float[] lastX = new float[16];
			int rows = 0;
			for (int k = 0; k < 16 && this.cy + k < 256; k++, rows++) id[k] = this.orden[this.cy + k];
			// Frames are decoded from a mark where every frame's line is idle, so that one that
			// started before the window is caught from its own start bit.
			int start = this.FindMark(ws, 0), before = start;
			double tBefore = this.time;
			for (int f = 0; f < this.frameCount; f++)
			{
				start = Math.Min(start, this.IdleMark(f, before, tBefore));
				this.frameRxBit[f] = 0;
				this.frameAvailable[f] = false;
			}
			this.indice = start;
			if (this.MarkLoad() == -1) return;
			Array.Copy(this.nodeCurrentStatus, this.nodeLatestStatus, this.nodeCurrentStatus.Length);
			for (int k = 0; k < rows; k++)
			{
				val[k] = this.RowValue(id[k]);
				lastX[k] = 230;
			}
			int count = 0;
			double t1 = this.time;
			while (true)
			{
				float x = (float)(230 + (Math.Min(Math.Max(t1, ws), we) - ws) * scale);
				for (int k = 0; k < rows; k++)
				{
					int sid = id[k];
					int y = 131 + 30 * k;
					if (sid >= 240 && sid < 250)
					{
						int f = sid - 240;
						if (this.frameAvailable[f])
						{
							this.frameAvailable[f] = false;
							this.DrawFrame(f, y, ws, we, scale);
						}
						continue;
					}
					// Past the window a level runs on to the border, without an edge there.
					if (sid >= 250 || t1 > we) continue;
					int v = this.RowValue(sid);
					if (v == val[k] || t1 < ws) { val[k] = v; continue; }
					this.DrawSegment(sid, val[k], lastX[k], x, y, true);
					val[k] = v;
					lastX[k] = x;
				}
				// A byte that starts inside the window is walked to its end.
				if (t1 > we && this.FramesDone(we)) break;
				if (this.stopDrawing)
				{
					this.stopDrawing = false;
					break;
				}
				if (++count % 4096 == 0) Application.DoEvents();
				t1 = this.MarkGoAhead();
				if (t1 == -1.0) break;
			}
			float xEnd = (float)(230 + (Math.Min(Math.Max(this.lastTime, ws), we) - ws) * scale);
			for (int k = 0; k < rows; k++)
				if (id[k] < 240) this.DrawSegment(id[k], val[k], lastX[k], xEnd, 131 + 30 * k, false);
		}

		/// <summary>
		/// The absolute and relative (to refTime) times of the window's divisions.
		/// </summary>
		public void ShowTimeLabels()
		{
			int z = this.zoo[this.zoom];
			double ws = this.cursor * (double)z + this.firstTime;
			for (int i = 0; i < 6; i++)
			{
				double t = ws + i * 2.0 * z;
				this.labTAbs[i].Text = string.Format("{0:0.###}", t);
				this.labTRel[i].Text = string.Format("{0:0.###}", t - this.refTime);
			}
		}

		/// <summary>
		/// The last mark at or before mark j (at time end) where frame f's line is high and stays
		/// high, up to its next fall, for 9 bit times or more: that fall starts a frame. Mark 0
		/// when there is none.
		/// </summary>
		int IdleMark(int f, int j, double end)
		{
			int n = this.frameNode[f];
			for (; j > 0; j--)
			{
				this.fs.Seek((long)this.markSize * j + 42, SeekOrigin.Begin);
				double t = this.br.ReadDouble();
				this.fs.Seek(n / 8, SeekOrigin.Current);
				if ((this.fs.ReadByte() & (128 >> (n & 7))) == 0) end = t;
				else if (end - t >= 9 * this.frameBitTime[f]) break;
			}
			return j;
		}

		/// <summary>
		/// True when no frame decoder is inside a byte that started at or before we.
		/// </summary>
		bool FramesDone(double we)
		{
			for (int f = 0; f < this.frameCount; f++)
				if (this.frameRxBit[f] != 0 && this.frameStartTime[f] <= we) return false;
			return true;
		}

		/// <summary>
		/// A node's level, or a bus value in hex, from x0 to x1 on the row whose grid line is y;
		/// edge closes the segment with the change to the next value.
		/// </summary>
		void DrawSegment(int sid, int v, float x0, float x1, int y, bool edge)
		{
			if (sid < 200)
			{
				int yv = v != 0 ? y - 16 : y - 3;
				this.gc.DrawLine(this.penBlue, x0, yv, x1, yv);
				if (edge) this.gc.DrawLine(this.penBlue, x1, y - 16, x1, y - 3);
				return;
			}
			int bits = this.busBitCount[sid - 200];
			this.gc.DrawLine(this.penGreen, x0, y - 16, x1, y - 16);
			this.gc.DrawLine(this.penGreen, x0, y - 3, x1, y - 3);
			if (edge) this.gc.DrawLine(this.penGreen, x1, y - 16, x1, y - 3);
			string s = v.ToString("X" + ((bits + 3) / 4));
			SizeF size = this.gc.MeasureString(s, this.fontCourier);
			if (x1 - x0 > size.Width + 2)
				this.gc.DrawString(s, this.fontCourier, this.brushBlack, (x0 + x1 - size.Width) / 2, y - 19);
		}

		/// <summary>
		/// A decoded byte between its start and the end of its stop bit; a framing error
		/// (value + 256) is drawn apart, in red.
		/// </summary>
		void DrawFrame(int f, int y, double ws, double we, double scale)
		{
			double ts = this.frameStartTimeCopy[f], te = this.frameStopTime[f];
			if (te < ws || ts > we) return;
			float x0 = (float)(230 + (Math.Max(ts, ws) - ws) * scale);
			float x1 = (float)(230 + (Math.Min(te, we) - ws) * scale);
			int v = this.frameValCopy[f];
			bool error = v >= 256;
			Pen p = error ? this.penRed : this.penOrange;
			this.gc.DrawRectangle(p, x0, y - 16, Math.Max(x1 - x0, 1), 13);
			string s = error ? string.Format("{0:X2}!", v & 0xFF) : string.Format("{0:X2}", v);
			SizeF size = this.gc.MeasureString(s, this.fontCourier);
			if (x1 - x0 > size.Width + 2)
				this.gc.DrawString(s, this.fontCourier, error ? this.brushRed : this.brushBlack, (x0 + x1 - size.Width) / 2, y - 19);
		}

		/// <summary>
		/// Window, zoom and first row of the view the cursor line was last drawn in.
		/// </summary>
		string cursorView;

		/// <summary>
		/// Erases the previous cursor line, draws the cursor at cursorTime, and shows its time and
		/// its distance from refTime.
		/// </summary>
		public void DrawCursor()
		{
			int z = this.zoo[this.zoom];
			double ws = this.cursor * (double)z + this.firstTime;
			string view = ws + " " + z + " " + this.cy;
			if (this.oldcur >= 230 && this.oldtimecur != this.cursorTime && view == this.cursorView)
			{
				// Erased by drawing the old line's column again, clipped to it.
				this.gc.SetClip(new Rectangle(this.oldcur - 2, 104, 4, 487));
				this.gc.Clear(this.BackColor);
				this.DrawGrid();
				this.DrawGraph();
				this.gc.ResetClip();
			}
			this.cursorView = view;
			int x = (int)Math.Round(230 + (this.cursorTime - ws) * 720.0 / (10.0 * z));
			this.gc.DrawLine(this.penRed, x, 104, x, 590);
			this.oldcur = x;
			this.oldtimecur = this.cursorTime;
			this.labCursor.Location = new Point(230, 80);
			this.labCursor.Text = string.Format("t={0:0.###} us   t-tref={1:0.###} us", this.cursorTime, this.cursorTime - this.refTime);
		}
	}
}
