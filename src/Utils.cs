/*
 * Static helpers shared by the forms. The class declares Windows CE coredll and wininet imports,
 * holds file and folder paths set at startup, and loads the translated messages file.
 * LoadCalvivelMessagesXML walks the XML and hands each section to ReadMsgValues, which parses each
 * entry's text with ReadItemValueInt and ReadItemValueStr. Each entry is stored under a key built
 * from the section's enum type and the entry's ID. Other helpers point a WebBrowser at a local
 * page or an inline error page, read and write text files, split strings by a regular expression,
 * size forms and paint backgrounds, show or park the cursor, and install fonts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Resources;
using Microsoft.Win32;
using System.Windows.Forms.VisualStyles;
using System.Xml.XPath;

namespace galneTra
{
	public static class Utils
	{
 # region WindowsAPI

        /// <summary>
        /// Section element names in the messages file. The top-level scan matches them exactly,
        /// while ReadMsgValues matches the closing tag case-insensitively.
        /// </summary>
        const string MsgAuditElTag = "MsgAuditList";
        const string MsgUsrElTag = "MsgUser";
        const string MsgStaElTag = "MsgStatus";
        const string MsgPrgElTag = "MsgProg";
        const string MsgSelElTag = "msgSelList";
        const string MsgExtElTag = "MsgExtra";
        const string MsgOffElTag = "MsgOffList";
		
		[DllImport("coredll.dll", SetLastError = true)]
       static extern bool SetCursorPos(int X, int Y);

		
		  [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint SetSystemMemoryDivision(uint dwStorePages);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetSystemMemoryDivision(ref uint lpdwStorePages, ref uint lpdwRamPages, ref uint lpdwPageSize);


        [DllImport("coredll.dll", EntryPoint = "GetDeviceUniqueID")]
        private static extern int GetDeviceUniqueID(
                        [In, Out] byte[] appdata, /* input */
                        int cbApplictionData,     /* size of app data */
                        int dwDeviceIDVersion,    /* must be 1 */
                        [In, Out] byte[] deviceIDOuput, /* output buffer */
                        out uint pcbDeviceIDOutput   /* size in bytes of the buffer1 */);


		[DllImport("wininet.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool InternetSetCookieEx(string lpszUrl, string lpszCookieName, string lpszCookieData, int dwFlags, ref int dwReserved);

		[DllImport("wininet.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

		
		
		
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int AddFontResource(string lpName);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		#endregion WindowsAPI


        /// <summary>
        /// Set by Form00Main's constructor from the executable's folder.
        /// </summary>
        public static string TranslationsFileName { get; set; }
        public static string ResetTranslationsFileName { get; set; }
        public static string CurrenciesFileName { get; set; }

        public static string LocalMsgFilePath { get; set; }
        public static string LocalXmlFileName { get; set; }

        /// <summary>
        /// Returns null when the root element is not quaradexVMCMessages. Returns a partial
        /// dictionary when a read error is reported by a message box partway through the file.
        /// </summary>
        public static Dictionary<string, string> LoadCalvivelMessagesXML(String xmlFile)
        {
            Dictionary<string, string> messages = new Dictionary<string, string>();
            
            // The file is parsed once as a document only to check the root name, then read again
            // with a streaming reader below. doc.Load is outside the try, so a missing or
            // malformed file throws to the caller.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTD references are not fetched.
            doc.XmlResolver = null;
            doc.Load(xmlFile);

            if (doc.DocumentElement.Name != "quaradexVMCMessages")
            {
                return null;
            }

            XmlTextReader xmlReader = null;

            try
            {
                xmlReader = new XmlTextReader(xmlFile);
                xmlReader.XmlResolver = null;

                // Only the listed section elements are handed over. ReadMsgValues consumes
                // everything up to that section's closing tag, so each entry is read while the
                // reader is inside its own section.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == MsgUsrElTag) // <MsgUser>
                        {
                            ReadMsgValues(xmlReader, MsgUsrElTag, messages);
                        }
                        else if (xmlReader.Name == MsgStaElTag)
                        {
                            ReadMsgValues(xmlReader, MsgStaElTag, messages);
                        }
                        else if (xmlReader.Name == MsgPrgElTag)
                        {
                            ReadMsgValues(xmlReader, MsgPrgElTag, messages);
                        }
                        else if (xmlReader.Name == MsgSelElTag)
                        {
                            ReadMsgValues(xmlReader, MsgSelElTag, messages);
                        }
                        else if (xmlReader.Name == MsgExtElTag)
                        {
                            ReadMsgValues(xmlReader, MsgExtElTag, messages);
                        }
                        else if (xmlReader.Name == MsgOffElTag)
                        {
                            ReadMsgValues(xmlReader, MsgOffElTag, messages);
                        }
                        else if (xmlReader.Name == MsgAuditElTag)
                        {
                            ReadMsgValues(xmlReader, MsgAuditElTag, messages);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("Error" + exp.Message);
            }

            if (xmlReader != null)
            {
                xmlReader.Close();
            }

            return messages;
        }

       /// <summary>
       /// Restituisce il valore del parametro d[tagVal] in formato intero
       /// </summary>
       /// <param name="sXML">:: file xml in input</param>
       /// <param name="tagVal">:: tag cercato</param>
       /// <param name="value">:: valore del tag</param>
       /// <returns></returns>
        private static int ReadItemValueInt(ref string sXML, string tagVal, ref int value)
        {
            // Entries look like ID=12;T="Hi";. For tag ID, ii is where ID= starts, iis is 3 and
            // iie is the next ';', so the text between gives 12. The ID=12; piece is then cut out
            // of sXML so later lookups see only the rest. A missing tag sets value to 0 and
            // returns 1.
            int ii = sXML.IndexOf(tagVal + "=");
            if (ii < 0)
            {
                value = 0;
                return 1;
            }
            int iis = tagVal.Length + 1;
            // The value must be followed by ';' and be a decimal integer; otherwise Substring or
            // Convert.ToInt32 throws, which ends the load in LoadCalvivelMessagesXML's catch.
            int iie = sXML.IndexOf(";", ii);
            value = Convert.ToInt32(sXML.Substring(ii + iis, (iie - ii - iis)));
            sXML = sXML.Substring(0, ii) + sXML.Substring(iie + 1);
            return 0;
        }

        /// <summary>
        /// Same scheme for quoted text. For T="Hi"; iis is 3 (tag, '=' and the opening quote) and
        /// iie points at the closing quote and semicolon, giving Hi. The whole piece, including
        /// those two closing characters, is removed. A missing tag gives an empty string and
        /// returns 1.
        /// </summary>
        private static int ReadItemValueStr(ref string sXML, string tagVal, ref string value)
        {
            string s;

            //!!! ATTENZIONE il contenuto del campo valore
            //!!! NON deve contenere caratteri " o ;
            //!!! in quanto non ancora gestiti nella scrittura

            int ii = sXML.IndexOf(tagVal + "=\"");
            if (ii < 0)
            {
                value = ""; ;
                return 1;
            }
            int iis = tagVal.Length + 2;
            int iie = sXML.IndexOf("\";", ii);
            s = sXML.Substring(ii + iis, (iie - ii - iis));
            value = s;
            sXML = sXML.Substring(0, ii) + sXML.Substring(iie + 2);
            return 0;
        }

        private static void ReadMsgValues(XmlTextReader xmlReader, string tagOpener, Dictionary<string, string> msgDict)
        {
            // The opener is normalised once so that the closing-tag test and the section checks
            // below compare lowercase names.
            tagOpener = tagOpener.Trim();
            tagOpener = tagOpener.ToLower();

            int v;
            int ID;
            int rv;
            string msgText;

            ID = 0;
            msgText = "";

            while (xmlReader.Read())
            {
                // </MsgUser>
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name.Trim().ToLower() == tagOpener)
                {
                    return;
                }

                // The text node of an m element is the next node read; its value is the raw entry
                // string parsed below.
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "m")
                {
                    xmlReader.Read();
                    string sXML = xmlReader.Value;

                    rv = ReadItemValueInt(ref sXML, "ID", ref ID);
                    v = ID;

                    // A missing or zero ID skips the entry.
                    if (v == 0)
                    {
                        continue;
                    }

                    rv = ReadItemValueStr(ref sXML, "T", ref msgText);

                    if (rv == 0)
                    {
                        // The key is the enum type name, a dot and the enum member for the ID,
                        // e.g. eMsgProg.PinCodeOK. An ID with no matching member yields its number
                        // after the dot. Dictionary.Add throws on a repeated key, which ends the
                        // load in the caller's catch.
                        if (tagOpener == MsgAuditElTag.ToLower())
                        {
                            eMsgAudit eMsgAudit;
                            eMsgAudit = (eMsgAudit)v;
                            string msgAudit = "eMsgAudit."  + eMsgAudit.ToString();
                            msgDict.Add(msgAudit, msgText);
                        }
                        else if (tagOpener == MsgExtElTag.ToLower())
                        {
                            eMsgExt eMsgExt;
                            eMsgExt = (eMsgExt)v;
                            string msgExt = "eMsgExt." + eMsgExt.ToString();
                            msgDict.Add(msgExt, msgText);
                        }
                        else if (tagOpener == MsgOffElTag.ToLower())
                        {
                            eMsgOFF eMsgOff;
                            eMsgOff = (eMsgOFF)v;
                            string msgOff = "eMsgOFF." + eMsgOff.ToString();
                            msgDict.Add(msgOff, msgText);
                        }
                        else if (tagOpener == MsgPrgElTag.ToLower())
                        {
                            eMsgProg eMsgProg;
                            eMsgProg = (eMsgProg)v;
                            string msgProg = "eMsgProg." + eMsgProg.ToString();
                            msgDict.Add(msgProg, msgText);
                        }
                        else if (tagOpener == MsgStaElTag.ToLower())
                        {
                            eMsgSta eMsgSta;
                            eMsgSta = (eMsgSta)v;
                            string msgSta = "eMsgSta." + eMsgSta.ToString();
                            msgDict.Add(msgSta, msgText);
                        }
                        else if (tagOpener == MsgUsrElTag.ToLower())
                        {
                            eMsgUsr eMsgUsr;
                            eMsgUsr = (eMsgUsr)v;
                            string msgUsr = "eMsgUsr." + eMsgUsr.ToString();
                            msgDict.Add(msgUsr, msgText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first byte is offset by 48, so 0 to 9 become the characters '0' to '9'; the second
        /// byte is used unchanged as a character code. Bytes 2 and 66 give "2B", and two zero bytes
        /// give an empty string.
        /// </summary>
        public static string TwoLetterVersionFromByteArray(byte[] buffer, int offset)
        {
            byte b1 = buffer[offset];
            b1 = (byte)(b1 + (byte)48); //Major
            byte b2 = buffer[offset+1];

            string sVer = "";

            if(buffer[offset] == 0&&b2==0)
            {
                return "";
            }

            sVer+= ((char)b1).ToString();
            sVer+= ((char)b2).ToString();

            return sVer;
        }


        /// <summary>
        /// bitIesimo counts from the least significant bit: for b = 5 (binary 101), bits 0 and 2
        /// are set and bit 1 is not.
        /// </summary>
        public static bool isBitSet(byte b, byte bitIesimo)
        {
            if ((b & (1 << bitIesimo)) == 0)
                return false;
            else
                return true;
        }

        public static string isBitSet_string(byte b, byte bitIesimo)
        {
            if (isBitSet(b, bitIesimo))
                return "1";
            else
                return "0";
        }

        public static void stopWebBrowser(WebBrowser myWebBrowser)
        {
            Globals.DEBUGMSG("NAV: stop");
            myWebBrowser.Stop();
        }


        /// <summary>
        /// Returns true only once Url has been assigned. A missing file or an exception shows an
        /// inline error page instead and returns false.
        /// </summary>
        public static bool mySetWebBrowser(WebBrowser myWebBrowser, string webPage, string urlParams)
        {
            try
            {

                if (!File.Exists(webPage))
                {
                    string wpAttuale = "";

                    // The error page names only the part after the last backslash, so a full path
                    // shrinks to its file name.
                    if (webPage.LastIndexOf("\\") > 0)
                    {
                        wpAttuale = webPage.Substring(webPage.LastIndexOf("\\") + 1);
                    }
                    else
                    {
                        wpAttuale = webPage;
                    }

                    Globals.DEBUGMSG("NAV: error =>" + webPage + " does not exists");

                    setErrorPageWebBrowser(myWebBrowser, "missing " + wpAttuale);

                    return false;
                }


                if (urlParams == "")
                {
                    myWebBrowser.Url = new Uri(webPage);
                    Globals.DEBUGMSG("NAV: " + webPage);
                }
                else
                {
                    // Parameters are appended after '?'. The second argument tells Uri not to
                    // escape them, so urlParams must already be in URL form.
                    myWebBrowser.Url = new Uri(webPage + "?" + urlParams, true);
                    Globals.DEBUGMSG("NAV: " + webPage + "?" + urlParams);

                }

            }
            catch (Exception exp)
            {
                setErrorPageWebBrowser(myWebBrowser, exp.Message);
                return false;
            }
            return true;

        }

        private static void setErrorPageWebBrowser(WebBrowser myWebBrowser, string sError)
        {
            Globals.DEBUGMSG("NAV: error => setErrorPageWebBrowser: "+sError);

            try
            {
                // sError is inserted into the HTML as given, and a failure while setting the
                // document is ignored.
                myWebBrowser.DocumentText = "<html><head>" +
                    "  <meta content='text/html; charset=ISO-8859-1' http-equiv='content-type'>" +
                    "</head>" +
                    "<body>" +
                    "<BR><BR>" + sError +
                    "</body></html>";
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }


        /// <summary>
        /// FileMode.Create replaces an existing file. The encoding's preamble, such as the
        /// three-byte UTF-8 byte-order mark, is written before the text when the encoding has one.
        /// </summary>
        public static void FileWriteAllText(string filePathAndName, string textToWrite, Encoding encoding)
        {
            using (FileStream fs = new FileStream(filePathAndName, FileMode.Create, FileAccess.Write))
            {
                // Write the preamble (e.g. Byte-order mark)
                byte[] preamble = encoding.GetPreamble();
                if ((preamble != null) && (preamble.Length > 0))
                    fs.Write(preamble, 0, preamble.Length);

                // Encode the test
                byte[] output = encoding.GetBytes(textToWrite);

                // Write it out
                fs.Write(output, 0, output.Length);
            }
            
        }

        /// <summary>
        /// Line terminators are stripped, and the reader is disposed in finally even if reading
        /// throws.
        /// </summary>
        public static string[] ReadAllLines(string path)
        {
            string line;
            List<string> lines = new List<string>();
            StreamReader sr = new StreamReader(path);
            try
            {
                while ((line = sr.ReadLine()) != null)
                    lines.Add(line);
            }
            finally
            {
                if (sr != null) sr.Dispose();
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Splits the specified string by the separator.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>string array.</returns>
        public static string[] Split(string input, string separator)
        {
            List<string> li = new List<string>();
            // separator is a regular expression, not literal text, so characters such as . or |
            // keep their pattern meaning. Empty pieces are dropped, so a,,b split by , gives a and
            // b.
            Regex regex = new Regex(separator);
            String[] ret = regex.Split(input);
            foreach (string s in ret)
            {
                if (!string.IsNullOrEmpty(s))
                    li.Add(s);
            }
            return li.ToArray();
        }

		/// <summary>
		/// Always sizes the form to the configured screen. A background is drawn only when the name
		/// is non-null and the file exists in the fixed backgrounds folder, and in that case e must
		/// carry the Graphics to draw with.
		/// </summary>
		public static void InitScreen(Form CurrentForm, string backgroundFileName, PaintEventArgs e)
		{

		    CurrentForm.Width = VMCConfig.getScreenW();
            CurrentForm.Height = VMCConfig.getScreenH();

            //Se il backgroundFileName e' nullo non apriamo le risorse di background
            if (backgroundFileName == null)
                return;

		    if(!File.Exists("\\Nandflash\\calvivelGUI\\images\\backgrounds\\" + backgroundFileName))
                return;

            using (Bitmap oImg = new Bitmap("\\Nandflash\\calvivelGUI\\images\\backgrounds\\" + backgroundFileName))
            {
                // The image is stretched over the whole client area. The bitmap is disposed after
                // drawing, which releases its file.
                e.Graphics.DrawImage(oImg, CurrentForm.ClientRectangle, new Rectangle(0, 0, oImg.Width, oImg.Height), GraphicsUnit.Pixel);
            }
		}


        /// <summary>
        /// Hiding first parks the pointer at the right edge of the top row. A DisplayDebug setting
        /// of 192 in the loaded data file forces the cursor visible regardless of b.
        /// </summary>
        public static void showMouse(bool b)
        {

            if (Globals.getVMCDataFile() != null)
            {
                if (Globals.getVMCDataFile().VMCxxx.DisplayDebug == 192)
                    b = true;
            }

            if (b)
            {
                Cursor.Show();
            }
            else
            {
                SetCursorPos(VMCConfig.getScreenW(), 0);
                Cursor.Hide();
            }
        }

        public static void moveMouseOut()
        {
            SetCursorPos(VMCConfig.getScreenW(), 0);
        }
		
		  /// <summary>
		  /// Each character of AppString is cut to its low byte before being passed as application
		  /// data, and the output buffer holds 20 bytes.
		  /// </summary>
		  private static byte[] GetDeviceID(string AppString)
        {
            byte[] appData = new byte[AppString.Length];
            int i;
            for (i = 0; i < AppString.Length; i++)
            {
                appData[i] = (byte)AppString[i];
            }
            int nApp = appData.Length;
            byte[] pOut = new byte[20];
            uint outsize = 20;
            GetDeviceUniqueID(appData, nApp, 1, pOut, out outsize);
            return pOut;
        }

        /// <summary>
        /// Installa i font presenti nel direttorio indicato
        /// </summary>
        /// <param name="sourceFontPath"></param>
        /// <returns>0 -  Operazione corretta</returns>
        /// <returns>1 -  Il direttorio "sourceFontPath" non esite</returns>
        /// <returns>2 -  Nessun font da installare</returns>
        public static Int32 InstallCustomFontsFromGUI(string sourceFontPath)
        {

            if (!Directory.Exists(sourceFontPath))
            {
                return 1;
            }

            string[] ff = Directory.GetFiles(sourceFontPath);

            if (ff.Length <= 0)
            {
                return 2;
            }

            // Each file in the folder is passed to AddFontResource whatever its extension, and
            // WM_FONTCHANGE is broadcast after each so open windows pick up the new font. A
            // failure is shown in a message box and the loop continues, so 0 is returned even if
            // some fonts failed.
            foreach (string f in ff)
            {
                try
                {
                    AddFontResource(f);
                    IntPtr HWND_BROADCAST = (IntPtr)0xffff;
                    IntPtr WM_FONTCHANGE = (IntPtr)0x001D;

                    SendMessage(HWND_BROADCAST, (int)WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message + " *** " + exp.InnerException);
                }
            }

            return 0;
        }

		
	}
}
