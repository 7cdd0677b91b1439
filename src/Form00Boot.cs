using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace galneTra
{
    /// <summary>
    /// The boot screen (eFormID.boot). It lists what the pen drive's folder holds for this machine,
    /// installs what the user ticks and writes each install to the audit events. The folder may
    /// hold a settings file (*.da2, for calvivelData), the translation files that sit beside the
    /// program (Translations.json, ResetTranslations.json, Currencies.json), and the folders
    /// calvivelGUI, calvivelFirmwareCPU01, calvivelMessages and calvivelManual, each named as the
    /// machine's own folder it is copied over.
    /// What has been installed is listed in EWF02.txt beside calvivelData, so the same pen drive
    /// is not offered again at the next start.
    /// </summary>
    public class Form00Boot : FormWithReturnCode
    {
        /// <summary>
        /// The pen drive's folder: USB beside calvivelData. Any user of the machine can make it and
        /// copy files into it.
        /// </summary>
        public static string FolderPenDrive = Path.Combine(Globals.getDirectories().parentRoot, "USB");

        // The keys keep their meaning of the programming menu: 6 up, 1 down, 2 (right) enters.
        private const byte KEY_DOWN = 1;
        private const byte KEY_OK = 2;
        private const byte KEY_UP = 6;

        private static readonly string[] ACTIONS = { "> Install the ticked lines", "> Continue without installing", "> Quit" };

        /// <summary>
        /// One thing found in the pen drive's folder: a file, or a folder whose files are copied
        /// over the target folder.
        /// </summary>
        private class Update
        {
            public string text;
            public string source;
            public string target;
            public byte auditType;
            public string fingerprint;
            public bool ticked;
            public bool isSettings { get { return auditType == VMCdataAudit.WriteReadFileType_WriteConfigurationFile; } }
        }

        private List<Update> updates;
        private DateTime DateTimeLastClick;
        private int myTimerCounter = 0;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer myTimer;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelFolder;
        private System.Windows.Forms.ListBox listBoxItems;
        private System.Windows.Forms.Label labelKeys;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelInitStatus;

        public Form00Boot()
        {
            InitializeComponent();

            // The designer size is overridden by the configured screen size; the anchors stretch
            // the list.
            this.ClientSize = new System.Drawing.Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());

            labelFolder.Text = "Pen drive folder: " + FolderPenDrive;
            DateTimeLastClick = DateTime.Now;
            rescan();
        }

        /// <summary>
        /// Non-zero when the pen drive's folder holds something not yet installed. It never throws:
        /// it runs before any form, possibly after a half-done init.
        /// </summary>
        public static int CheckUSBForUpdates()
        {
            return findUpdates().Count;
        }

        public void KeyHandler(byte key)
        {
            // A key value of 0 means no key; presses less than 400 ms after the previous one are
            // dropped, so a held key repeats slowly.
            if (key == 0 || (DateTime.Now - DateTimeLastClick).TotalMilliseconds < 400)
                return;
            DateTimeLastClick = DateTime.Now;

            int row = listBoxItems.SelectedIndex;
            switch (key)
            {
                case KEY_UP:
                    listBoxItems.SelectedIndex = Math.Max(row - 1, 0);
                    break;
                case KEY_DOWN:
                    listBoxItems.SelectedIndex = Math.Min(row + 1, listBoxItems.Items.Count - 1);
                    break;
                case KEY_OK:
                    activate(row);
                    break;
            }
        }

        /// <summary>
        /// Installs the ticked lines and says how the screen ends: FORCE_RESTART once anything but
        /// a settings file is installed, NONE when only a settings file was installed and it has
        /// been loaded again (the start screen then sends it to the board), or FORCE_SHOW_FORM_BOOT
        /// to stay (nothing ticked, or an error, which labelStatus shows).
        /// </summary>
        public eFormRetCode installTicked()
        {
            bool restart = false;
            bool settings = false;

            foreach (Update u in updates)
            {
                if (!u.ticked)
                    continue;
                showStatus("Installing " + u.text + "...");
                try
                {
                    install(u);
                }
                catch (Exception e)
                {
                    rescan();
                    showStatus(u.text + " not installed: " + e.Message);
                    return eFormRetCode.FORCE_SHOW_FORM_BOOT;
                }
                settings |= u.isSettings;
                restart |= !u.isSettings;
            }

            if (restart || (settings && getVMCDataFile() == null))
                return eFormRetCode.FORCE_RESTART;
            if (!settings)
            {
                showStatus("Nothing is ticked.");
                return eFormRetCode.FORCE_SHOW_FORM_BOOT;
            }

            int err = getVMCDataFile().loadFirstDA2FromCalvivelDataFolder(VMCdataFile.eReadOption.full);
            if (err != 0)
            {
                rescan();
                showStatus("The settings file does not load [" + err + "]");
                return eFormRetCode.FORCE_SHOW_FORM_BOOT;
            }
            writeAuditEvent(VMCdataAudit.WriteReadFileType_ReadConfigurationfile);
            Globals.reloadLocale();
            // The board still holds the old settings: from 0 the start screen asks for the exchange again.
            if (getVMCCom() != null)
                getVMCCom().RequestInitialParameter = 0;
            return eFormRetCode.NONE;
        }

        /// <summary>
        /// The pen drive's contents not yet installed; empty on any error. A settings file is
        /// offered again, even when installed before, while the machine has no settings loaded.
        /// </summary>
        private static List<Update> findUpdates()
        {
            List<Update> found = new List<Update>();
            try
            {
                string folder = FolderPenDrive;
                if (!Directory.Exists(folder))
                    return found;

                Directories dirs = Globals.getDirectories();
                List<string> installed = new List<string>();
                if (File.Exists(dirs.EWF_FilePhase2))
                    installed.AddRange(File.ReadAllLines(dirs.EWF_FilePhase2));
                bool settingsLoaded = (getVMCDataFile() != null) && (getVMCDataFile().getLastLoadErrorCode() == 0);

                string[] settingsFiles = Directory.GetFiles(folder, "*.da2");
                Array.Sort(settingsFiles);
                foreach (string f in settingsFiles)
                {
                    addUpdate(found, settingsLoaded ? installed : null, "Settings file " + fileName(f), f,
                              dirs.dataFileDirectoryPath, VMCdataAudit.WriteReadFileType_WriteConfigurationFile);
                }
                // The other things sit in the pen drive's folder under the name of their target.
                string[] targets = { Utils.TranslationsFileName, Utils.ResetTranslationsFileName, Utils.CurrenciesFileName,
                                     dirs.GUIdirPath, dirs.FirmwareCPUDirectoryPath, dirs.msgFileDirectoryPath, dirs.ManualDirPath };
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] == null)
                        continue;
                    string name = fileName(targets[i]);
                    byte auditType = (targets[i] == dirs.FirmwareCPUDirectoryPath) ? VMCdataAudit.WriteReadFileType_WriteCPU : VMCdataAudit.WriteReadFileType_WriteGUI;
                    addUpdate(found, installed, name, Path.Combine(folder, name), targets[i], auditType);
                }
            }
            catch (Exception)
            {
                found.Clear();
            }
            return found;
        }

        /// <summary>
        /// Adds source when it is a file or a folder with files, and its fingerprint is not among
        /// installed (null: do not check). Only the first settings file starts ticked.
        /// </summary>
        private static void addUpdate(List<Update> found, List<string> installed, string text, string source, string target, byte auditType)
        {
            string fp = fingerprint(source);
            if (fp == null || (installed != null && installed.Contains(fp)))
                return;

            Update u = new Update();
            u.text = text;
            u.source = source;
            u.target = target;
            u.auditType = auditType;
            u.fingerprint = fp;
            u.ticked = !(u.isSettings && found.Exists(x => x.isSettings));
            found.Add(u);
        }

        /// <summary>
        /// Name, number of files, bytes and newest write time of a file or of a folder's files;
        /// null when there is nothing to copy.
        /// </summary>
        private static string fingerprint(string path)
        {
            string[] files;
            if (File.Exists(path))
                files = new string[] { path };
            else if (Directory.Exists(path))
                files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            else
                return null;
            if (files.Length == 0)
                return null;

            long bytes = 0;
            long newest = 0;
            foreach (string f in files)
            {
                FileInfo info = new FileInfo(f);
                bytes += info.Length;
                newest = Math.Max(newest, info.LastWriteTimeUtc.Ticks);
            }
            return string.Format("{0}|{1}|{2}|{3}", fileName(path), files.Length, bytes, newest);
        }

        /// <summary>
        /// The last part of a path, whichever separator it uses.
        /// </summary>
        private static string fileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// A settings file is loaded first to prove it valid, then replaces the *.da2 files of its
        /// folder, each kept as .old the way VMCdataFile.save keeps it. Other files overwrite their
        /// target; folders are copied over theirs.
        /// </summary>
        private static void install(Update u)
        {
            if (u.isSettings)
            {
                int err = new VMCdataFile().load(u.source, VMCdataFile.eReadOption.full);
                if (err != 0)
                    throw new InvalidDataException("it does not load [" + err + "]");
                Directory.CreateDirectory(u.target);
                foreach (string old in Directory.GetFiles(u.target, "*.da2"))
                {
                    string backup = old.Substring(0, old.Length - 4) + ".old";
                    File.Delete(backup);
                    File.Move(old, backup);
                }
                File.Copy(u.source, Path.Combine(u.target, fileName(u.source)));
            }
            else if (File.Exists(u.source))
            {
                File.Copy(u.source, u.target, true);
            }
            else
            {
                copyFolder(u.source, u.target);
            }

            writeAuditEvent(u.auditType);
            File.AppendAllText(Globals.getDirectories().EWF_FilePhase2, u.fingerprint + "\r\n");
        }

        private static void copyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, fileName(f)), true);
            foreach (string d in Directory.GetDirectories(from))
                copyFolder(d, Path.Combine(to, fileName(d)));
        }

        private static void writeAuditEvent(byte writeReadFileType)
        {
            if (getVMCDataAudit() != null)
                getVMCDataAudit().WriteEvent_WriteReadFile(writeReadFileType);
        }

        private void rescan()
        {
            updates = findUpdates();
            fillList();
            if (updates.Count > 0)
                showStatus("Tick what to install, then Install.");
            else
                showStatus("Nothing new to install.");
            if ((getVMCDataFile() == null) || (getVMCDataFile().getLastLoadErrorCode() != 0))
                showStatus(labelStatus.Text + "\nNo settings loaded: put a .da2 file in the pen drive folder.");
        }

        /// <summary>
        /// The found lines with their ticks, then the actions. The selected row is kept.
        /// </summary>
        private void fillList()
        {
            int row = Math.Max(listBoxItems.SelectedIndex, 0);
            listBoxItems.BeginUpdate();
            listBoxItems.Items.Clear();
            foreach (Update u in updates)
                listBoxItems.Items.Add((u.ticked ? "[x] " : "[ ] ") + u.text);
            listBoxItems.Items.AddRange(ACTIONS);
            listBoxItems.EndUpdate();
            listBoxItems.SelectedIndex = Math.Min(row, listBoxItems.Items.Count - 1);
        }

        /// <summary>
        /// A found line toggles its tick (one settings file at most); an action line runs.
        /// </summary>
        private void activate(int row)
        {
            if (row < 0)
                return;
            if (row < updates.Count)
            {
                Update u = updates[row];
                u.ticked = !u.ticked;
                if (u.ticked && u.isSettings)
                {
                    foreach (Update other in updates)
                        other.ticked &= (other == u) || !other.isSettings;
                }
                fillList();
                return;
            }

            eFormRetCode retCode;
            switch (row - updates.Count)
            {
                case 0:
                    retCode = installTicked();
                    break;
                case 1:
                    retCode = eFormRetCode.NONE;
                    break;
                default:
                    retCode = eFormRetCode.FORCE_QUIT;
                    break;
            }
            if (retCode == eFormRetCode.FORCE_SHOW_FORM_BOOT)
                return;
            if (retCode == eFormRetCode.FORCE_RESTART)
                showStatus("Installed. Restarting...");
            myTimer.Enabled = false;
            this.closeWithRetCode(retCode);
        }

        private void showStatus(string text)
        {
            labelStatus.Text = text;
            labelStatus.Refresh();
        }

        /// <summary>
        /// Shows the start-up exchange's progress as Form01Start does, asks for it again when it
        /// falls back to 0, and looks at the pen drive again every 2 s while it offers nothing.
        /// </summary>
        private void myTimerTick(object sender, EventArgs e)
        {
            myTimerCounter++;
            if ((updates.Count == 0) && (myTimerCounter % 8 == 0))
                rescan();

            if (getVMCCom() == null || getVMCStatus() == null)
                return;
            if (getVMCCom().RequestInitialParameter == 0)
                getVMCCom().RequestInitialParameter = 1;

            string text = string.Format("Init:{0},{1}", getVMCCom().RequestInitialParameter, getVMCStatus().VMCstate);
            if (getVMCCom().RequestInitialParameter >= 2)
            {
                if (getVMCStatus().CPUVersionModules != "")
                    text += "\n" + getVMCStatus().CPUVersionModules;
                else
                    text += "\nCPU:" + getVMCStatus().VersionModuleCPU;
            }
            labelInitStatus.Text = text;
        }

        private void listBoxItems_Click(object sender, EventArgs e)
        {
            activate(listBoxItems.SelectedIndex);
        }

        private void Form00Boot_Load(object sender, EventArgs e)
        {
            myTimer.Enabled = true;
        }

        private static VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }
        private static VMCdataAudit getVMCDataAudit()
        {
            return Globals.getVMCDataAudit();
        }
        private static VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }
        private static VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.myTimer = new System.Windows.Forms.Timer(this.components);
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelFolder = new System.Windows.Forms.Label();
            this.listBoxItems = new System.Windows.Forms.ListBox();
            this.labelKeys = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelInitStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // myTimer
            // 
            this.myTimer.Interval = 250;
            this.myTimer.Tick += new System.EventHandler(this.myTimerTick);
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(10, 5);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(220, 20);
            this.labelTitle.Text = "USB update";
            // 
            // labelFolder
            // 
            this.labelFolder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelFolder.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelFolder.Location = new System.Drawing.Point(10, 27);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.Size = new System.Drawing.Size(220, 30);
            this.labelFolder.Text = "Pen drive folder:";
            // 
            // listBoxItems
            // 
            this.listBoxItems.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listBoxItems.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.listBoxItems.IntegralHeight = false;
            this.listBoxItems.Location = new System.Drawing.Point(10, 60);
            this.listBoxItems.Name = "listBoxItems";
            this.listBoxItems.Size = new System.Drawing.Size(220, 130);
            this.listBoxItems.Click += new System.EventHandler(this.listBoxItems_Click);
            // 
            // labelKeys
            // 
            this.labelKeys.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelKeys.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelKeys.Location = new System.Drawing.Point(10, 193);
            this.labelKeys.Name = "labelKeys";
            this.labelKeys.Size = new System.Drawing.Size(220, 30);
            this.labelKeys.Text = "Keys: 6 up, 1 down, 2 tick or run the line. Or touch a line.";
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.labelStatus.ForeColor = System.Drawing.Color.Red;
            this.labelStatus.Location = new System.Drawing.Point(10, 225);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(220, 50);
            // 
            // labelInitStatus
            // 
            this.labelInitStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelInitStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelInitStatus.Location = new System.Drawing.Point(10, 277);
            this.labelInitStatus.Name = "labelInitStatus";
            this.labelInitStatus.Size = new System.Drawing.Size(220, 40);
            this.labelInitStatus.Text = "Init:";
            // 
            // Form00Boot
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelFolder);
            this.Controls.Add(this.listBoxItems);
            this.Controls.Add(this.labelKeys);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelInitStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form00Boot";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form00Boot_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
