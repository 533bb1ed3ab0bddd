using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace Calnoren51
{
    public class Micro
    {
        public static int numberOfMicros = 0;
        public static string userPath = "nopath";
        public static string cnxFileName = "noname.cnx";
        public static string logFileName = "noname.log";
        public static string nodFileName = "noname.nod";

        public string hexFileName;
        public string lstFileName;
        public string srcFileName;
        public string ceFileName;
        public string cmpFileName;
        public string xclFileName;
        public bool isC;
        public string lstFileNameNoPath;
        public string srcFileNameNoPath;
        public string srcFileNameNoExt;
        public StreamReader lstSR;
        public string progFileName;

        public static string cnxFileNameNoPath = "";
        public static StreamReader cnxSR;
        public static StreamWriter nodSW;

        public bool badLst;
        public int myNumber;
        public static string configPath = @"C:\uvicfg\Calnoren51Cfg.txt";
        public static string calnorenPath = "nopath";
        public static string editarFileName = "editar.bat";
        public static string ensamblaFileName = "ensambla.bat";
        public static string compilarFileName = "compilar.bat";
        public static string simularFileName = "simular.bat";
        public static string depurarFileName = "depurar.bat";
        public static string terminalFileName = "terminal.bat";
        public static string ayudaFileName = "ayuda.txt";
        public static string simulatorApp = "";
        public static string debuggerApp = "";
        public static string editApp = "";
        public static string analyzerApp = "";
        public static string terminalApp = "";
        public static string assemblerApp = "";
        public static string compilerApp = "";
        public static bool hayAnalizador = false;
        public static bool hayNodSW = false;
        public static bool disableRun;

        public bool lstIsNotUpdated = false;
        public bool lstHasErrors = false;
        public bool lstDoesNotExist = false;
        public bool someFileNotFound = false;
        public static bool hayCnx = false;

        public Micro(int n, string str)
        {
            myNumber = n;
            disableRun = true;
            progFileName = str;
            if (str.EndsWith(".C")) isC = true;
            else if (str.EndsWith(".c")) isC = true;
            else isC = false;
        }

        public Micro() { disableRun = true; }

        public void VerificarLst()
        {
            // We check if the .lst file contains errors, and whether it is in sync
            // with the source and .hex files.

            // Every flag is reset first so a rerun reflects only the current state of the files.
            badLst = false;
            lstHasErrors = false;
            lstIsNotUpdated = false;
            lstDoesNotExist = false;
            someFileNotFound = false;

            // Vemos si algún .lst tiene errores
            if (File.Exists(lstFileName))
            {
                lstSR = File.OpenText(lstFileName);
                string s = lstSR.ReadLine();
                // The first line is read before the loop and each later line at the bottom, so
                // every line is checked, the last one (a C listing's summary) included.
                while (s != null)
                {
                    if (isC == false)
                    {
                        // The assembler listing flags an error line with a leading "*".
                        if (s.StartsWith("*"))
                        {
                            badLst = true;
                            lstHasErrors = true;
                            break;
                        }
                    }
                    else
                    {
                        // For C listings, a summary line such as "Errors: 3" marks the listing
                        // bad; "Errors: none" leaves it good.
                        if (s.StartsWith("Errors: ")
                            && !s.StartsWith("Errors: none"))
                        {
                            badLst = true;
                            lstHasErrors = true;
                            break;
                        }
                    }
                    s = lstSR.ReadLine();
                }
                lstSR.Close();
                lstDoesNotExist = false;
            }
            else
            {
                lstDoesNotExist = true;
                badLst = true;
            }

            // a. Si el lst es más viejo que la última edición del src, el lst es malo.
            // b. Si el hex es más viejo que la última edición del src, el lst es malo.
            // c. Si el lst y el hex no se crearon casi al mismo tiempo, el lst es malo.

            bool allFilesOk = true;

            FileInfo srcInfo = new FileInfo(srcFileName);
            if (!srcInfo.Exists)
            {
                allFilesOk = false; //hay un problema con el srcFileName
            }
            FileInfo lstInfo = new FileInfo(lstFileName);
            if (!lstInfo.Exists)
            {
                allFilesOk = false; //hay un problema con el lstFileName
            }
            FileInfo hexInfo = new FileInfo(hexFileName);
            // The time checks run only when src, lst and hex all exist; otherwise someFileNotFound
            // is set and badLst keeps whatever the error scan decided.
            if ((hexInfo.Exists) && allFilesOk)
            {
                long tlst, thex, tsrc;
                tlst = lstInfo.LastWriteTime.Ticks;
                thex = hexInfo.LastWriteTime.Ticks;
                tsrc = srcInfo.LastWriteTime.Ticks;
                // A. The source is more recent than the lst
                if (tlst < tsrc)
                {
                    badLst = true;
                    lstIsNotUpdated = true;
                }
                // B. The source is more recent than the hex
                if (thex < tsrc)
                {
                    badLst = true;
                    lstIsNotUpdated = true;
                }
                // C. The hex file time differs too much from the time of the lst file
                if (Math.Abs(tlst - thex) > 100000000)
                {
                    badLst = true;
                    lstIsNotUpdated = true;
                }
            }
            else
            {
                someFileNotFound = true;
            }

            // Running stays enabled only when every listing exists, has no errors and is in sync.
            disableRun = Form1.micro.Take(numberOfMicros).Any(m => m.badLst);


            // Paint the button red it something went wrong
            if (Form1.micro[myNumber].badLst)
            {
                Form1.lstButton[myNumber].BackColor = Color.Red;
            }
            else
            {
                Form1.lstButton[myNumber].BackColor = Color.FromKnownColor(KnownColor.ButtonFace);
            }
        }

        public static void VerificarTodosLst()
        {
            // Verificamos el .lst de cada micro
            for (int j = 0; j < Micro.numberOfMicros; j++)
            {
                Form1.micro[j].VerificarLst();
            }
        }

        public static void LeerCnx()
        {
            // The count is reset before parsing because ParseCnxLine stores each new program at
            // index numberOfMicros.
            Micro.numberOfMicros = 0;
            if (File.Exists(Micro.cnxFileName))
            {
                Micro.cnxSR = File.OpenText(Micro.cnxFileName);
                Micro.hayCnx = true;
                // EndOfStream is tested before each read, so an empty cnx file passes no line.
                while (!Micro.cnxSR.EndOfStream)
                {
                    Micro.ParseCnxLine(Micro.cnxSR.ReadLine());
                }
                Micro.cnxSR.Close();
                // The nod writer opened by an "A" line is closed once the whole cnx has been read,
                // so the N, B and F lines it received are flushed.
                if (hayNodSW)
                {
                    Micro.nodSW.Close();
                    Micro.hayNodSW = false;
                }
                for (int i = 0; i < Micro.numberOfMicros; i++)
                {
                    string miprog = Form1.micro[i].progFileName;
                    Form1.micro[i].srcFileName = miprog;
                    Form1.micro[i].hexFileName = Path.ChangeExtension(miprog, "hex");
                    Form1.micro[i].lstFileName = Path.ChangeExtension(miprog, "lst");
                    Form1.micro[i].ceFileName = Path.ChangeExtension(miprog, "c");
                    Form1.micro[i].cmpFileName = Path.ChangeExtension(miprog, "cmp");
                    Form1.micro[i].xclFileName = Path.ChangeExtension(miprog, "xcl");

                    Form1.micro[i].srcFileNameNoPath = Path.GetFileName(Form1.micro[i].srcFileName);
                    Form1.micro[i].lstFileNameNoPath = Path.GetFileName(Form1.micro[i].lstFileName);
                    // ChangeExtension with "" leaves a trailing dot, e.g. "prog.asm" becomes
                    // "prog.", and the Substring drops that dot to give "prog".
                    Form1.micro[i].srcFileNameNoExt = Path.ChangeExtension(Form1.micro[i].srcFileName, "");
                    Form1.micro[i].srcFileNameNoExt = Form1.micro[i].srcFileNameNoExt.Substring(0,
                        Form1.micro[i].srcFileNameNoExt.Length - 1);

                    // Listings are marked bad on every load until VerificarLst checks them
                    // again.
                    Form1.micro[i].badLst = true; //cada vez que carguemos un cnx, el lst es malo
                }
                Micro.RenameMicroButtons();
            }
            else MessageBox.Show("CNX file not found");
        }

        public static void ParseCnxLine(string s)
        {
            // The first token holds a one-letter type followed directly by the file name, e.g.
            // "Uprog.asm"; the letter is stripped below and only the first token is used as the
            // name.
            string[] sa = s.Split(new char[] { ' ', '\n' });
            // Empty lines are ignored; s itself must not be null.
            if (s.Length != 0)
            {
                string fileType = sa[0].ToUpper();
                if (sa[0].Length > 1)
                {
                    sa[0] = sa[0].Substring(1);
                }
                else
                {
                    sa[0] = "";
                }

                if (fileType.StartsWith("U") || fileType.StartsWith("V"))
                {
                    // A relative name is taken as relative to the folder of the cnx file.
                    if (!Path.IsPathRooted(sa[0]))
                    {
                        sa[0] = Path.Combine(userPath, sa[0]);
                    }
                    // Only four slots exist for programs and buttons, so any further U or V lines
                    // are reported and dropped.
                    if (Micro.numberOfMicros < 4)
                    {
                        Form1.micro[Micro.numberOfMicros] = new Micro(Micro.numberOfMicros, sa[0]);
                        Micro.numberOfMicros++;
                    }
                    else
                    {
                        MessageBox.Show("Error in CNX file: Too many micros, extra ignored");
                    }
                }
                else if (fileType.StartsWith("A"))
                {
                    hayAnalizador = true;
                    if (!Path.IsPathRooted(sa[0]))
                    {
                        sa[0] = Path.Combine(userPath, sa[0]);
                    }
                    logFileName = Path.ChangeExtension(sa[0], "log");
                    nodFileName = Path.ChangeExtension(sa[0], "nod");
                    // Only the first analyzer line opens the nod file; later "A" lines still
                    // change logFileName and nodFileName but keep writing to the first file.
                    if (!hayNodSW)
                    {
                        hayNodSW = true;
                        nodSW = File.CreateText(nodFileName);
                    }


                }
                else if (fileType.StartsWith("N"))
                {
                    if (Micro.hayNodSW)
                    {
                        Micro.nodSW.WriteLine(s);
                    }
                }
                else if (fileType.StartsWith("B"))
                {
                    if (Micro.hayNodSW)
                    {
                        Micro.nodSW.WriteLine(s);
                    }
                }
                else if (fileType.StartsWith("F"))
                {
                    if (Micro.hayNodSW)
                    {
                        Micro.nodSW.WriteLine(s);
                    }
                }

            }
        }
        /// <summary>
        /// Always walks all four button slots, showing those with a loaded program and hiding the
        /// rest.
        /// </summary>
        public static void RenameMicroButtons()
        {
            int i = 0;
            do
            {
                if (i < Micro.numberOfMicros)
                {
                    Form1.srcButton[i].Text = Form1.micro[i].srcFileNameNoPath;
                    Form1.lstButton[i].Text = Form1.micro[i].lstFileNameNoPath;

                    Form1.srcButton[i].Show();

                    if (Form1.micro[i].isC)
                    {
                        // The button label shows whether the program is compiled as C or
                        // assembled.
                        Form1.ensButton[i].Text = "--C->";
                    }
                    else
                    {
                        Form1.ensButton[i].Text = "--E->";
                    }

                    Form1.ensButton[i].Show();
                    Form1.lstButton[i].Show();
                }
                else
                {
                    Form1.srcButton[i].Hide();
                    Form1.ensButton[i].Hide();
                    Form1.lstButton[i].Hide();
                }
                i++;
            } while (i < 4);
        }
        /// <summary>
        /// userPath must be set before LeerCnx, since ParseCnxLine uses it to resolve relative
        /// names.
        /// </summary>
        public static void LoadCnx(string str)
        {
            Micro.cnxFileName = str;
            Micro.cnxFileNameNoPath = Path.GetFileName(str);
            Micro.userPath = Path.GetDirectoryName(str);

            // The batch files are taken from calnorenPath, so calnorenPath has to be set before a project is
            // loaded.
            string s = Micro.calnorenPath;
            Micro.editarFileName = Path.Combine(s, "editar.bat");
            Micro.ensamblaFileName = Path.Combine(s, "ensambla.bat");
            Micro.compilarFileName = Path.Combine(s, "compilar.bat");
            Micro.simularFileName = Path.Combine(s, "simular.bat");
            Micro.depurarFileName = Path.Combine(s, "depurar.bat");
            Micro.terminalFileName = Path.Combine(s, "terminal.bat");
            Micro.ayudaFileName = Path.Combine(s, "ayuda.txt");

            Micro.LeerCnx();
        }
    }
}
