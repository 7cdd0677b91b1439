/*
 * A topmost debug window that turns the serial traffic between a GPU and a CPU into readable text.
 * add_COMM_Msg routes each buffer by its first byte: a GPU-to-CPU message stores its command
 * letter in lastGPUCommand, and the next CPU-to-GPU reply is decoded according to that letter, so
 * the two must arrive in order. Replies to the status request 'R' go to the small upper box, and
 * only when some value differs from the cached last* fields; other traffic is appended to the
 * large lower box. Closing the window never closes it: it toggles a small minimized strip, and a
 * timer keeps raising the window to the front.
 */
using System;
using System.Windows.Forms;
using rmcommon;

namespace galneTra
{
    public partial class FormDebugCOM : Form
    {
        /// <summary>
        /// Cache of the last logged status reply. A new 'R' reply is compared against these fields
        /// so that repeated identical status lines are not logged.
        /// </summary>
        private eVMCState lastCPUStatus = eVMCState.unknown;
        /// <summary>
        /// Credit decoded from the reply is built from three bytes and is never negative, so -1
        /// makes the first status reply always count as changed.
        /// </summary>
        private int lastCredito = -1;
        private byte lastErrCode = 255;
        private byte lastErrType = 255;
        private byte lastCodiceErroreEspresso = 255;
        /// <summary>
        /// Set by the R button. It makes the next 'R' reply be logged even if nothing changed, and
        /// is cleared once that reply is logged.
        /// </summary>
        private bool bForceStateRefresh;
        private byte lastStatusKeypressed = 0;
        /// <summary>
        /// Toggled by the close box and read by the Resize handler to choose between a strip layout
        /// and a full-screen layout.
        /// </summary>
        private bool bIsMinimized;

        public FormDebugCOM()
        {
            InitializeComponent();

            // Every 3000 ms the tick raises the window while it is visible. The close handler
            // lengthens the interval to 15000 ms while the window is minimized.
            this.timerBringToFront = new System.Windows.Forms.Timer();
            this.timerBringToFront.Interval = 3000;
            this.timerBringToFront.Tick += new EventHandler(onTimerBringToFront);
            this.timerBringToFront.Enabled = true;

            // The title shows a version string taken from the global VMC status.
            this.Text = VersionInfo.getGPU_FW_Ver_AsString(Globals.getVMCStatus());
        }

        private void onTimerBringToFront(object sender, EventArgs e)
        {
            if (this.Visible)
                this.BringToFront();
        }

        public bool isMinimized()
        {
            return bIsMinimized;
        }
        /// <summary>
        /// When minimized, the form becomes a 100x25 strip at the top-left. Otherwise it fills the
        /// configured screen size and stretches both text boxes with a 1-pixel margin. For example,
        /// with Width 320 textBox1 gets width 318 and textBox2, which starts at x=61, gets
        /// 320-2-61=257.
        /// </summary>
        private void FormDebugCOM_Resize(object sender, EventArgs e)
        {
            if (this.bIsMinimized)
            {
                this.Top = 0;
                this.Left = 0;
                this.Width = 100;
                this.Height = 25;
                return;
            }
            this.Top = 0;
            this.Left = 0;
            this.Width = VMCConfig.getScreenW();
            this.Height = VMCConfig.getScreenH();

            int b = 1;
            this.textBox1.Left = b;
            this.textBox1.Width = this.Width - b - b;
            // Leaves 25 pixels under the lower box and starts it below the buttons and the upper
            // box.
            this.textBox1.Height = this.Height - this.textBox1.Top - 25;

            this.textBox2.Width = this.Width - b - b - this.textBox2.Left;
        }

        private void addStatusMessage(String text)
        {
            // An empty message adds nothing, not even a blank line.
            if (text == "") return;

            /// 1000 caratteri sono 15 righe
            ///
            if (this.textBox2.Text.Length > 1000)
                this.textBox2.Text = this.textBox2.Text.Substring(500);

            // New lines are prepended, so the newest status is at the top. The trim above drops
            // the first 500 characters of the old text before the new line is added.
            this.textBox2.Text = text + "\r\n" + this.textBox2.Text;

        }
        /// <summary>
        /// Copies text and geometry into a fresh instance. The copy has its own timer, a default
        /// status cache and is not minimized, so its next 'R' reply is always logged.
        /// </summary>
        public FormDebugCOM clone()
        {
            FormDebugCOM f = new FormDebugCOM();

            f.textBox1.Text = this.textBox1.Text;
            f.textBox2.Text = this.textBox2.Text;

            f.Top = this.Top;
            f.Left = this.Left;
            f.Width = this.Width;
            f.Height = this.Height;

            return f;
        }
        /// <summary>
        /// Appends a line to the lower box. Above 12000 characters the first 6000, which are the
        /// oldest, are dropped, and a line can be cut in the middle.
        /// </summary>
        public void addText(String text)
        {
            if (text == "")
                return;


            /// 12000 caratteri sono circa 200 righe
            ///
            if (this.textBox1.Text.Length > 12000)
                this.textBox1.Text = this.textBox1.Text.Substring(6000);

            this.textBox1.Text += text + "\r\n";
        }
        /// <summary>
        /// The direction byte is read at index 0 whatever offset is. Any other first byte gives a
        /// plain hex dump of nBytes bytes starting at offset.
        /// </summary>
        public void add_COMM_Msg(byte[] buffer, int offset, int nBytes)
        {
            String s = "";

            if (buffer[0] == '#')
                s = priv_handle_GPU_to_CPU_Msg(buffer, offset, nBytes);
            else if (buffer[0] == '*')
                s = priv_handle_CPU_to_GPU_Msg(buffer, offset, nBytes);
            else
                s = priv_addRawBuffer(buffer, offset, nBytes);

            addText(s);
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits and a space, so bytes 0x0A, 0xFF become "0A
        /// FF ". A zero or negative count gives an empty string.
        /// </summary>
        private String priv_addRawBuffer(byte[] buffer, int offset, int nBytes)
        {
            String s = "";

            for (int i = 0; i < nBytes; i++)
            {
                byte b = buffer[offset + i];
                s += b.ToString("X2") + " ";
            }
            return s;
        }
        /// <summary>
        /// buffer[1] is kept in lastGPUCommand and selects how the next CPU reply is decoded. The
        /// header shows that letter and buffer[2] in hex.
        /// </summary>
        private String priv_handle_GPU_to_CPU_Msg(byte[] buffer, int offset, int nBytes)
        {
            lastGPUCommand = (Char)buffer[1];
            String s = "GPU: # " + lastGPUCommand + " " + buffer[2].ToString("X2") + "      ";


            switch (lastGPUCommand)
            {
                case 'P':
                    s += " initial param A";
                    s += " [flag=";

                    // Prints bits 0 to 7 of buffer[7] in groups of 2, 5 and 1. For example, 0x05
                    // gives "[flag=10 10000 0]".
                    if ((buffer[7] & 1) != 0) s += "1"; else s += "0";
                    if ((buffer[7] & 2) != 0) s += "1"; else s += "0";
                    s += " ";
                    if ((buffer[7] & 4) != 0) s += "1"; else s += "0";
                    if ((buffer[7] & 8) != 0) s += "1"; else s += "0";
                    if ((buffer[7] & 16) != 0) s += "1"; else s += "0";
                    if ((buffer[7] & 32) != 0) s += "1"; else s += "0";
                    if ((buffer[7] & 64) != 0) s += "1"; else s += "0";
                    s += " ";
                    if ((buffer[7] & 128) != 0) s += "1"; else s += "0";
                    s += "]";
                    break;

                case 'p':
                    s += " initial param B";
                    break;


                case 'a':
                    s += " initial param C";
                    break;

                case 'R': //richiesta stato
                    // The empty result makes addText skip the request. The command letter is still
                    // stored, so the reply is decoded as a status.
                    return "";

                case 'S': //MSG CONFIG FROM GPU READING
                    #region
                    // Layout: buffer[3] is the mode, buffer[4] the flags, bytes 3..8 are dumped,
                    // buffer[9] counts 6-byte records starting at index 10.
                    Byte nCfg = buffer[9];
                    Byte microImpFlag = buffer[4];

                    String flags = Utils.isBitSet_string(microImpFlag, 0) + " " + Utils.isBitSet_string(microImpFlag, 1) + Utils.isBitSet_string(microImpFlag, 2) + " " +
                                    Utils.isBitSet_string(microImpFlag, 3) + Utils.isBitSet_string(microImpFlag, 4) + " " +
                                    Utils.isBitSet_string(microImpFlag, 5) + Utils.isBitSet_string(microImpFlag, 6) + " " + Utils.isBitSet_string(microImpFlag, 7);

                    // A mode value not in the list leaves the mode text empty.
                    String gpuModeS = "";

                    byte gpuMode = buffer[3];
                    switch (gpuMode)
                    {
                        case (byte)eGPUModeRequest.normal: gpuModeS = "normal"; break;
                        case (byte)eGPUModeRequest.freevend: gpuModeS = "freevend"; break;
                        case (byte)eGPUModeRequest.dev_test: gpuModeS = "dev-test"; break;
                        case (byte)eGPUModeRequest.test_vend: gpuModeS = "test-vend"; break;
                        case (byte)eGPUModeRequest.menu: gpuModeS = "menu"; break;
                        case (byte)eGPUModeRequest.wash_manual: gpuModeS = "wash-manual"; break;
                    }

                    s += priv_addRawBuffer(buffer, 3, 6);
                    s += "num_acc:" + buffer[9].ToString("X2") + ", [mode=" + gpuModeS + "][flags:" + flags + "]" + "\r\n";


                    Int32 i = 10;

                    // nBytes becomes the count left after the 10-byte header. It drops by 6 for
                    // each record, and any remainder is dumped as hex.
                    nBytes -= 10;

                    while (nCfg > 0)
                    {
                        Byte ch = buffer[i];

                        Int32 pause = buffer[i + 1];
                        Int32 tempo = buffer[i + 3];

                        Byte microImpulsiAbilitati = buffer[i + 4];
                        Byte flagMicroImpulso = buffer[i + 5];


                        // Byte 2 of a record holds the high nibbles: the upper 4 bits extend the
                        // duration and the lower 4 bits extend the delay. Example: bytes 0x10,
                        // 0x21, 0x05 give delay 16+1*256=272 and duration 5+2*256=517.
                        Int32 highBits = (buffer[i + 2] & 0xF0) >> 4;
                        tempo += highBits * 256;

                        highBits = buffer[i + 2] & 0x0F;
                        pause += highBits * 256;

                        // The channel byte is turned into a product name by the VMC data file.
                        String device = Globals.getVMCDataFile().fromDeviceToProductName(ch);
                        s += "    [" + device + "][dly:" + pause + "][dur:" + tempo + "][p1:" + microImpulsiAbilitati + "][p2:" + flagMicroImpulso + "]" + "\r\n";

                        i += 6;
                        nBytes -= 6;
                        nCfg--;
                    }

                    if (nBytes > 0)
                        s += priv_addRawBuffer(buffer, i, nBytes);

                    // A second pass dumps the same header and, using the same count from
                    // buffer[9], each record again as a raw hex line. nBytes keeps counting down
                    // from the value the first pass left.
                    Byte nConf = buffer[9];
                    s += priv_addRawBuffer(buffer, 3, 6);
                    s += "num_acc:" + buffer[9].ToString("X2") + "\r\n";


                    Int32 j = 10;

                    nBytes -= 10;

                    while (nConf > 0)
                    {
                        s += "    " + priv_addRawBuffer(buffer, j, 6) + "\r\n";

                        j += 6;
                        nBytes -= 6;
                        nConf--;
                    }

                    if (nBytes > 0)
                        s += priv_addRawBuffer(buffer, j, nBytes);

                    #endregion
                    break;

                default:
                    // Any other command dumps every byte after the 3-byte header.
                    s += priv_addRawBuffer(buffer, 3, nBytes - 3);
                    break;
            }
            return s;
        }
        private String priv_handle_CPU_to_GPU_Msg(byte[] buffer, int offset, int nBytes)
        {
            String s = "CPU: * " + buffer[1].ToString("X2") + "      ";

            // The reply is decoded by the command last sent by the GPU, not by its own content.
            switch (lastGPUCommand)
            {
                case 'R'://question stato
                    eVMCState state = (eVMCState)buffer[2];
                    byte errCode = buffer[3];
                    byte errType = buffer[4];

                    // Credit is three little-endian bytes. For example, 0x10, 0x27, 0x00 give
                    // 16+39*256=10000.
                    int cr = buffer[5] + (buffer[6] * 256) + (buffer[7] * 65536);
                    Byte espressoCode = buffer[14];

                    // The status is logged when forced, when the state differs from the global VMC
                    // state or the cached one, or when credit, error code, error type, espresso
                    // code or the pressed key changed. The cache is updated before the text is
                    // built.
                    if (this.bForceStateRefresh ||
                        (Globals.getVMCStatus().VMCstate != state) ||
                        (this.lastCPUStatus != state) ||
                        (this.lastCredito != cr) ||
                        (this.lastErrCode != errCode) ||
                        (this.lastErrType != errType) ||
                        (this.lastCodiceErroreEspresso != espressoCode) ||
                        this.lastStatusKeypressed != Globals.getVMCStatus().Kpressed)
                    {
                        bForceStateRefresh = false;

                        this.lastCPUStatus = state;
                        this.lastCredito = cr;
                        this.lastErrCode = errCode;
                        this.lastErrType = errType;
                        this.lastCodiceErroreEspresso = espressoCode;
                        lastStatusKeypressed = Globals.getVMCStatus().Kpressed;

                        s = "";

                        switch (state)
                        {
                            case eVMCState.ComError: s += "COM_ERR"; break;
                            case eVMCState.Disponibile: s += "DISP"; break;
                            case eVMCState.PreparazioneBevanda: s += "PREP_BEVANDA"; break;
                            case eVMCState.Programmazione: s += "PROG"; break;
                            case eVMCState.InitialCheck: s += "INIT_CHECK"; break;
                            case eVMCState.Errore: s += "ERR"; break;
                            case eVMCState.LavaggioManualeMixer: s += "LAVAG_MAN_MIX"; break;
                            case eVMCState.LavaggioManualeGruppo: s += "LAVAG_MAN_BREW"; break;
                            case eVMCState.LavaggioAuto: s += "LAVAG_AUTO"; break;
                            case eVMCState.RicaricaAcqua: s += "RICARICA_H2O"; break;
                            case eVMCState.AttesaTemperatura: s += "ATTESA_TEMP"; break;
                            case eVMCState.LoadCPUFirmware: s += "LOAD_CUP_FW"; break;
                            case eVMCState.FirstInstall: s += "FIRST_INST"; break;
                            case eVMCState.Uninstall: s += "UNINST"; break;
                            case eVMCState.FirstInstallOK: s += "FIRST_INST_OK"; break;
                            case eVMCState.UninstallOK: s += "UNINST_OK"; break;
                            case eVMCState.EnergySaving: s += "ENERGY_SAV"; break;
                            case eVMCState.LavaggioSanitario: s += "LAV_SAN"; break;
                            case eVMCState.DataAuditInProgress: s += "DATA_AUDIT"; break;
                            // These three states return just their name. The caller then appends
                            // it to the lower box, and the error, credit and key details are not
                            // added.
                            case eVMCState.CheckPaymentsInProgress: return "CHECK_PAYMENTS";
                            case eVMCState.WaitReboot: return "REBOOTING";
                            case eVMCState.SelectionAlmostFinished: return "SEL_ALMOST_FINISHED";

                            // An unlisted state is shown as its raw byte in hex.
                            default: s += buffer[2].ToString("X2"); break;
                        }

                        s += " " + errCode.ToString("X2");

                        // A non-zero error type is shown as a character, and zero is shown as "0".
                        if (errType > 0)
                            s += ((Char)errType).ToString();
                        else
                            s += "0";

                        s += " cred:" + cr.ToString();
                        // The espresso code is shown only when it is nonzero.
                        if (espressoCode > 0) s += " esp:" + espressoCode.ToString();
                        s += " Key:" + Globals.getVMCStatus().Kpressed.ToString();

                        this.addStatusMessage(s);
                    }
                    // Returning empty keeps status replies out of the lower box.
                    return "";

                case 'V':
                case 'v':
                    // buffer[2] is shown as a character, then the rest of the reply as hex.
                    s += ((Char)(buffer[2])).ToString() + " " + priv_addRawBuffer(buffer, 3, nBytes - 3);
                    break;

                case 'P':
                case 'a':
                case 'p':
                    s += ((Char)(buffer[2])).ToString() + " " + priv_addRawBuffer(buffer, 3, nBytes - 3);
                    break;


                default:
                    // Other replies dump everything after the direction and header bytes.
                    s += priv_addRawBuffer(buffer, 2, nBytes - 2);
                    break;
            }

            return s;
        }

        private void btnForceStateRefresh_Click(object sender, EventArgs e)
        {
            // Takes effect on the next 'R' reply.
            bForceStateRefresh = true;
        }

        private void btnCLEAR_Click(object sender, EventArgs e)
        {
            // Clears only the lower traffic box. The status box keeps its text.
            this.textBox1.Text = "";
        }

        private void btnPROG_Click(object sender, EventArgs e)
        {
            // Asks the global VMC status to simulate a press of the PROG key.
            Globals.getVMCStatus().debug_simulaPressioneTastoPROG();
        }

        private void FormDebugCOM_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the form alive, so the close box only toggles the
            // minimized state.
            e.Cancel = true;

            if (this.bIsMinimized)
            {
                this.bIsMinimized = false;
                this.timerBringToFront.Interval = 3000;
            }
            else
            {
                this.bIsMinimized = true;
                this.timerBringToFront.Interval = 15000;
            }
            // Calls the Resize handler directly to apply the new layout. The handler never reads
            // its arguments, so passing null is fine.
            FormDebugCOM_Resize(null, null);

        }
    }
}
