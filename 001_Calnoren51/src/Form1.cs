/*
 * Builds the project window and launches the suite's tools through batch files. The window has an
 * Open bar, four hidden rows of source, assemble and listing buttons, and a bottom row of tool
 * buttons. Each row button's Tag holds its row index into the static micro array. Every click ends
 * in RunBatch, which resolves batch names against Micro.calnorenPath, so ReadConfig has to run
 * before the first click.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calnoren51
{
    /// <summary>
    /// Project window: one row of source / assemble / listing buttons for each program of the cnx,
    /// and the buttons that launch the suite's tools through their batch files.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Shared index with the three button arrays below: the buttons of row i all act on
        /// micro[i].
        /// </summary>
        public static Micro[] micro = new Micro[4];
        public static Button[] srcButton = new Button[4];
        public static Button[] ensButton = new Button[4];
        public static Button[] lstButton = new Button[4];

        private Button openButton, simButton, dbgButton, termButton, helpButton;
        private Label cnxLabel;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows sit 34 pixels apart from y 50, so row 3 lands at y 152, clear of the tool buttons
        /// at y 190.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            openButton = NewButton("Open", 12, 12, 90);
            openButton.Click += openButton_Click;
            cnxLabel = new Label();
            cnxLabel.Location = new Point(110, 16);
            cnxLabel.Size = new Size(330, 20);
            cnxLabel.Text = "No project";
            Controls.Add(cnxLabel);
            for (int i = 0; i < 4; i++)
            {
                int y = 50 + i * 34;
                srcButton[i] = NewButton("", 12, y, 160);
                ensButton[i] = NewButton("--E->", 180, y, 70);
                lstButton[i] = NewButton("", 258, y, 160);
                srcButton[i].Tag = ensButton[i].Tag = lstButton[i].Tag = i;
                srcButton[i].Click += srcButton_Click;
                ensButton[i].Click += ensButton_Click;
                lstButton[i].Click += lstButton_Click;
                srcButton[i].Hide();
                ensButton[i].Hide();
                lstButton[i].Hide();
            }
            simButton = NewButton("Simulate", 12, 190, 95);
            simButton.Click += simButton_Click;
            dbgButton = NewButton("Debug", 115, 190, 95);
            dbgButton.Click += dbgButton_Click;
            termButton = NewButton("Terminal", 218, 190, 95);
            termButton.Click += termButton_Click;
            helpButton = NewButton("Help", 321, 190, 95);
            helpButton.Click += helpButton_Click;
            ClientSize = new Size(430, 228);
            Name = "Form1";
            Text = "Calnoren51";
            ResumeLayout(false);
        }

        /// <summary>
        /// Every button is 27 pixels high and is already added to Controls, so callers only
        /// position it and wire Click.
        /// </summary>
        private Button NewButton(string text, int x, int y, int width)
        {
            Button b = new Button();
            b.Text = text;
            b.Location = new Point(x, y);
            b.Size = new Size(width, 27);
            b.UseVisualStyleBackColor = true;
            Controls.Add(b);
            return b;
        }

        /// <summary>
        /// The config file's first line names the folder of the batch files; without it the
        /// program's own folder is used.
        /// </summary>
        public static void ReadConfig()
        {
            Micro.calnorenPath = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
            if (File.Exists(Micro.configPath))
            {
                using (StreamReader sr = File.OpenText(Micro.configPath))
                    Micro.calnorenPath = sr.ReadLine();
            }
        }

        public void OpenProject(string cnx)
        {
            // The full path resolves a relative command-line name against the current directory at
            // the moment of opening.
            Micro.LoadCnx(Path.GetFullPath(cnx));
            Micro.VerificarTodosLst();
            cnxLabel.Text = Micro.cnxFileNameNoPath;
        }

        /// <summary>
        /// Runs a batch file with one argument; returns the process, or null when the batch file
        /// is missing or does not start.
        /// </summary>
        public static Process RunBatch(string batch, string arg)
        {
            batch = Path.Combine(Micro.calnorenPath, batch);
            if (!File.Exists(batch))
            {
                MessageBox.Show(batch + " not found");
                return null;
            }
            try
            {
                // Quoting keeps a path with spaces as one argument; a null argument, as for the
                // terminal, gives an empty command line.
                ProcessStartInfo psi = new ProcessStartInfo(batch, arg == null ? "" : "\"" + arg + "\"");
                psi.UseShellExecute = false;
                // Without an existing userPath folder, the child inherits this process's working
                // directory.
                if (Directory.Exists(Micro.userPath)) psi.WorkingDirectory = Micro.userPath;
                return Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(batch + ": " + ex.Message);
                return null;
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Project (*.cnx)|*.cnx";
            if (dlg.ShowDialog() == DialogResult.OK) OpenProject(dlg.FileName);
        }

        private void srcButton_Click(object sender, EventArgs e)
        {
            // Tag holds the row index as a boxed int, so the cast back is exact.
            RunBatch(Micro.editarFileName, micro[(int)((Button)sender).Tag].srcFileName);
        }

        public void ensButton_Click(object sender, EventArgs e)
        {
            Micro m = micro[(int)((Button)sender).Tag];
            Process p = RunBatch(m.isC ? Micro.compilarFileName : Micro.ensamblaFileName, m.srcFileName);
            // Waiting lets the listing check below see the finished output; the window stays
            // unresponsive meanwhile, and the check runs even when no process started.
            if (p != null) p.WaitForExit();
            m.VerificarLst();
        }

        private void lstButton_Click(object sender, EventArgs e)
        {
            RunBatch(Micro.editarFileName, micro[(int)((Button)sender).Tag].lstFileName);
        }

        public void simButton_Click(object sender, EventArgs e)
        {
            // The flag is read on each click, so whatever set it last blocks both Simulate and
            // Debug.
            if (Micro.disableRun) MessageBox.Show("A listing has errors, is out of date or is missing: assemble first");
            else RunBatch(Micro.simularFileName, Micro.cnxFileName);
        }

        private void dbgButton_Click(object sender, EventArgs e)
        {
            if (Micro.disableRun) MessageBox.Show("A listing has errors, is out of date or is missing: assemble first");
            else RunBatch(Micro.depurarFileName, Micro.cnxFileName);
        }

        private void termButton_Click(object sender, EventArgs e)
        {
            RunBatch(Micro.terminalFileName, null);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // The help file is taken from the batch-file folder and opened with the editor batch.
            RunBatch(Micro.editarFileName, Path.Combine(Micro.calnorenPath, Micro.ayudaFileName));
        }
    }
}
