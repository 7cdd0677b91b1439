/*
 * Builds absolute paths to the GUI's HTML pages, data folders and marker text files from the
 * folder one level above the executing assembly. It then fills public layout fields for a progress
 * bar, a sugar bar, a credit label and a price label by scanning meta lines in the head of those
 * pages, and reads the GUI screen size from a JavaScript file. The constructor must run before any
 * Get method, because every path they open comes from GUIdirPath or Web01Standby. Each reader
 * works on one line string that ReadItemValueInt and ReadItemValueStr consume from the front.
 * getTrueImgPath turns the relative image references found there into absolute paths and checks
 * that the files exist.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;

namespace galneTra
{
    public class Directories
    {
        /// <summary>
        /// Each tag is matched with IndexOf anywhere in a line. The closing quote after the name
        /// keeps a Custom tag from also matching the plain tag: "calvivelProgressBarCustom\"" does
        /// not contain "calvivelProgressBar\"".
        /// </summary>
        public const string sTagProgressBar             = "<meta name=\"calvivelProgressBar\"";
        public const string sTagProgressBarCustom       = "<meta name=\"calvivelProgressBarCustom\"";
        public const string sTagSugarBar                = "<meta name=\"calvivelSugarBar\"";
        public const string sTagSugarBarCustom          = "<meta name=\"calvivelSugarBarCustom\"";
        public const string sTagCreditLabel             = "<meta name=\"calvivelCreditLabel\"";
        public const string sTagPriceLabel              = "<meta name=\"calvivelPriceLabel\"";


        /// <summary>
        /// The constructor fills these paths. Web03Credit and Web21SelNotAvailable are the only
        /// ones it checks on disk, and it leaves them empty when the page is missing.
        /// </summary>
        public string WorkingDir = "";
        public string dataFileDirectoryPath = "";
        public string msgFileDirectoryPath = "";
        public string FirmwareCPUDirectoryPath = "";
        public string dataAuditDirectoryPath = "";
        public string GUIdirPath = "";
        public string ManualDirPath = "";
        public string parentRoot = "";
        public string Web01Standby = "";
        public string Web01Standby_NoRest = "";
        public string Web01Standby_NoCoinMech = "";
        public string Web02InsertCoin = "";
        public string Web02InsertCoin_NoRest = "";
        public string Web02InsertCoin_NoCoinMech = "";
        public string Web03Credit = "";
        public string Web20OutOfOrder = "";
        public string Web21SelNotAvailable = "";
        public string Browser2_Web01Standby = "";
        public string Web25Ticket = "";
        public string Web32ProgResetBB = "";
        public string EWF_FilePhase1 = "";
        public string EWF_FilePhase1b = "";
        public string EWF_FilePhase2 = "";



        /// <summary>
        /// GetProgressBarInfo writes these values. The custom flag is set only when the custom meta
        /// tag appears in the head before any plain progress-bar tag.
        /// </summary>
        public bool isProgressBarCustomGUIPresent = false;
        public string PB_img_background = "";
        public string PB_img_foreground = "";
        public string PB_img_overlay = "";
        public int PB_dimX = 0;
        public int PB_dimY = 0;
        public int PB_posX = 0;
        public int PB_posY = 0;
        public int PB_draw_background = 0;  //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int PB_leading_background = 0;
        public int PB_trailing_background = 0;
        public int PB_draw_foreground = 0;  //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int PB_leading_foreground = 0;
        public int PB_trailing_foreground = 0;
        public int PB_draw_overlay = 0;     //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int PB_leading_overlay = 0;
        public int PB_trailing_overlay = 0;
        /// <summary>
        /// These three are read in this order from the semicolon-separated mode attribute, for
        /// example mode="1;0;40".
        /// </summary>
        public int PB_mode = 0;
        public int PB_marquee_mode = 0;
        public int PB_marquee_width = 0;


        public bool isSugarBarCustomGUIPresent = false;
        public string SB_img_background = "";
        public string SB_img_foreground = "";
        public string SB_img_overlay = "";
        /// <summary>
        /// Unlike the progress bar, the sugar bar has a non-zero default size of 200x20 at
        /// (20,262). These values stay in use when GetSugarBarInfo finds no tag or fails before
        /// reaching pos and dim.
        /// </summary>
        public int SB_dimX = 200;
        public int SB_dimY = 20;
        public int SB_posX = 20;
        public int SB_posY = 262;
        public int SB_draw_background = 0;  //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int SB_leading_background = 0;
        public int SB_trailing_background = 0;
        public int SB_draw_foreground = 0;  //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int SB_leading_foreground = 0;
        public int SB_trailing_foreground = 0;
        public int SB_draw_overlay = 0;     //drawing code: 0-->do not draw, 1-->linear, 2-->scaled
        public int SB_leading_overlay = 0;
        public int SB_trailing_overlay = 0;
        public int SB_mode = 0;
        public int SB_marquee_mode = 0;
        public int SB_marquee_width = 0;




        //  SUGARBAR as ColorBar
        public Color SB_CMB = Color.Blue;
        /// <summary>
        /// SB_CMB and these three colours are replaced only when the sugar-bar meta line carries a
        /// CMB attribute. Otherwise they keep the blue, white and dark-blue defaults.
        /// </summary>
        public Color SB_CMF = Color.White;
        public Color SB_CPB = Color.DarkBlue;
        public Color SB_CPF = Color.White;

        //  SUGARBAR as in NOT ColorBar anymore
        public bool SB_isThereImagePlusMinus = false;
        /// <summary>
        /// GetSugarBarInfo sets SB_isThereImagePlusMinus only when both the minus and plus images
        /// resolve to existing files. If either is missing, it sets the hidden flag instead.
        /// </summary>
        public bool SB_isImagePlusMinusHidden = false;
        public int SB_PicMinus_posX = 0;
        public int SB_PicMinus_posY = 0;
        public string SB_PicMinus = "";
        public int SB_PicPlus_posX = 0;
        public int SB_PicPlus_posY = 0;
        public string SB_PicPlus = "";

        /// <summary>
        /// These stay 0 until GetGUIResolutionInfo succeeds. A failed read can leave the width set
        /// and the height still 0.
        /// </summary>
        public int GUI_ScreenW = 0;
        public int GUI_ScreenH = 0;

        public int CL_posX = 30;
        /// <summary>
        /// These defaults are computed when the object is created, from whatever VMCConfig reports
        /// then. For a 1024x768 screen this gives CL_posY 384+30=414 and CL_dimX 341 (integer
        /// division), so the credit label sits 30 pixels below the price label.
        /// </summary>
        public int CL_posY = VMCConfig.getScreenH() / 2 + 30;
        public int CL_dimX = VMCConfig.getScreenW() / 3;
        public int CL_dimY = 30;
        public int CL_fontDim = 18;
        public Color CL_CB = Color.LightGray;
        public Color CL_CF = Color.Black;

        private const int labelCredit_Height = 30;



        public int PL_posX = 30;
        public int PL_posY = VMCConfig.getScreenH() / 2;
        public int PL_dimX = VMCConfig.getScreenW() / 3;
        public int PL_dimY = 30;
        public int PL_fontDim = 18;
        public Color PL_CB = Color.LightGray;
        public Color PL_CF = Color.Black;





        /// <summary>
        /// The base is the folder of the executing assembly's first module, and GUIdirPath sits
        /// next to that folder. For a module at D:\M\bin\a.exe, WorkingDir is D:\M\bin, parentRoot
        /// is D:\M and GUIdirPath is D:\M\calvivelGUI.
        /// </summary>
        public Directories()
        {
            WorkingDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            parentRoot = System.IO.Path.GetDirectoryName(WorkingDir);
            GUIdirPath = parentRoot + "\\calvivelGUI";


            Web01Standby = GUIdirPath + "\\web\\pageStandby01.html";
            Web01Standby_NoRest = GUIdirPath + "\\web\\pageStandby01_NoRest.html";
            Web01Standby_NoCoinMech = GUIdirPath + "\\web\\pageStandby01_NoCoinMech.html";
            Web02InsertCoin = GUIdirPath + "\\web\\pageInsertCoin01.html";
            Web02InsertCoin_NoRest = GUIdirPath + "\\web\\pageInsertCoin01_NoRest.html";
            Web02InsertCoin_NoCoinMech = GUIdirPath + "\\web\\pageInsertCoin01_NoCoinMech.html";

            Web03Credit = GUIdirPath + "\\web\\pageCredit01.html";
            // An empty value means the page was not found. Most other page paths are built without
            // checking that the file exists.
            if (!File.Exists(Web03Credit))
            {
                Web03Credit = "";
            }

            Web20OutOfOrder = GUIdirPath + "\\web\\pageOutOfOrder01.html";

            Web21SelNotAvailable = GUIdirPath + "\\web\\pageSelNotAvailable.html";
            if (!File.Exists(Web21SelNotAvailable))
            {
                Web21SelNotAvailable = "";
            }

            Web25Ticket = GUIdirPath + "\\web\\pageSelTicket.html";
            Web32ProgResetBB = GUIdirPath + "\\web\\pageProg02ResetBB.html";
            Browser2_Web01Standby = GUIdirPath + "\\web\\Web2_pageStandby01.html";

            // The EWF text files live directly in parentRoot, not under the GUI folder.
            EWF_FilePhase1 = parentRoot + "\\EWF01.txt";
            EWF_FilePhase1b = parentRoot + "\\EWF01b.txt";
            EWF_FilePhase2 = parentRoot + "\\EWF02.txt";

            dataFileDirectoryPath = parentRoot + "\\calvivelData";
            msgFileDirectoryPath = parentRoot + "\\calvivelMessages";
            FirmwareCPUDirectoryPath = parentRoot + "\\calvivelFirmwareCPU01";
            dataAuditDirectoryPath = parentRoot + "\\calvivelDataAudit";
            ManualDirPath = parentRoot + "\\calvivelManual";
        }

        /// <summary>
        /// Get file name with selection page:
        /// GetSelWebPage(3) > ...\web\pageSel03.html
        /// </summary>
        /// <returns></returns>
        public string GetSelWebPage(byte SelNum)
        {
            // The number is padded to at least two digits, so 3 gives pageSel03.html and 123 gives
            // pageSel123.html. If that page is missing, the method falls back to pageSel01.html
            // without checking that it exists either.
            if (!File.Exists(GUIdirPath + "\\web\\pageSel" + SelNum.ToString().PadLeft(2, '0') + ".html"))
            {
                SelNum = 1;
            }
            return GUIdirPath + "\\web\\pageSel" + SelNum.ToString().PadLeft(2, '0') + ".html";
        }

        public string GetSelEndWebPage(byte SelNum)
        {
            // Same fallback rule as GetSelWebPage, applied to pageSelEndNN.html: a missing page
            // yields the path of pageSelEnd01.html.
            if (!File.Exists(GUIdirPath + "\\web\\pageSelEnd" + SelNum.ToString().PadLeft(2, '0') + ".html"))
            {
                SelNum = 1;
            }
            return GUIdirPath + "\\web\\pageSelEnd" + SelNum.ToString().PadLeft(2, '0') + ".html";
        }


        public string GetSelFinalWebPage(byte SelNum)
        {
            // Same fallback rule applied to pageSelFinalNN.html.
            if (!File.Exists(GUIdirPath + "\\web\\pageSelFinal" + SelNum.ToString().PadLeft(2, '0') + ".html"))
            {
                SelNum = 1;
            }
            return GUIdirPath + "\\web\\pageSelFinal" + SelNum.ToString().PadLeft(2, '0') + ".html";
        }


        /// <summary>
        /// Unlike the other selection-page getters, this one does not fall back to 01. A missing
        /// info page yields an empty string.
        /// </summary>
        public string GetSelInfo_WebPage(byte SelNum)
        {
            string filename = GUIdirPath + "\\web\\pageSel_Info_" + SelNum.ToString().PadLeft(2, '0') + ".html";
            if (File.Exists(filename))
                return filename;
            return "";
        }



        

        /// <summary>
        /// Reads pageSelNN.html for exactly the given number, with no fallback to 01. It returns
        /// true only when a plain progress-bar tag is found and every non-empty image reference
        /// points to an existing file. A custom tag sets isProgressBarCustomGUIPresent and returns
        /// false. Any exception, such as a non-numeric value, returns false. Fields parsed before a
        /// failure keep their new values.
        /// </summary>
        public bool GetProgressBarInfo(byte SelNum)
        {
            bool ret = false;

            try
            {
                StreamReader reader;
                string filename = GUIdirPath + "\\web\\pageSel" + SelNum.ToString().PadLeft(2, '0') + ".html";
                if (!File.Exists(filename))
                {
                    return false;
                }

                reader = File.OpenText(filename);
                string line = null, neddle;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the head is scanned, so tags placed in the body are ignored. The first
                    // matching tag ends the loop.
                    if (line.IndexOf("</head>") >= 0)
                    {
                        break;
                    }
                    if (line.IndexOf(sTagProgressBar) >= 0)
                    {
                        neddle = "";
                        neddle = "pos=\"";
                        // Each Substring drops everything up to the opening quote of the
                        // attribute. Attributes must therefore appear in the line in the order
                        // they are read here: pos, dim, mode, backgroundPic, foregroundPic,
                        // overlayPic.
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        // Trace: for pos="120;40" dim=..., the first call reads 120 (ended by ';')
                        // and the second reads 40 (ended by the quote). That leaves " dim=..." for
                        // the next search.
                        ReadItemValueInt(ref line, ref PB_posX);
                        ReadItemValueInt(ref line, ref PB_posY);

                        neddle = "dim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PB_dimX);
                        ReadItemValueInt(ref line, ref PB_dimY);

                        neddle = "mode=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PB_mode);
                        ReadItemValueInt(ref line, ref PB_marquee_mode);
                        ReadItemValueInt(ref line, ref PB_marquee_width);
                        neddle = "backgroundPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        // Each picture attribute holds four fields: draw code, leading, trailing
                        // and image path, as in backgroundPic="2;5;5;img/bg.png".
                        ReadItemValueInt(ref line, ref PB_draw_background);
                        ReadItemValueInt(ref line, ref PB_leading_background);
                        ReadItemValueInt(ref line, ref PB_trailing_background);
                        ReadItemValueStr(ref line, ref PB_img_background);
                        // An empty image path counts as success. The read aborts only when a
                        // non-empty path does not exist, and then the path field has already been
                        // cleared to "".
                        if (!getTrueImgPath(ref PB_img_background))
                        {
                            reader.Close();     //  la progressBar non c'e'...usa quella di default
                            return false;
                        }

                        neddle = "foregroundPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PB_draw_foreground);
                        ReadItemValueInt(ref line, ref PB_leading_foreground);
                        ReadItemValueInt(ref line, ref PB_trailing_foreground);
                        ReadItemValueStr(ref line, ref PB_img_foreground);
                        if (!getTrueImgPath(ref PB_img_foreground))
                        {
                            reader.Close();     //  la progressBar non c'e'...usa quella di default
                            return false;
                        }

                        neddle = "overlayPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PB_draw_overlay);
                        ReadItemValueInt(ref line, ref PB_leading_overlay);
                        ReadItemValueInt(ref line, ref PB_trailing_overlay);
                        ReadItemValueStr(ref line, ref PB_img_overlay);
                        if (!getTrueImgPath(ref PB_img_overlay))
                        {
                            reader.Close();     //  la progressBar non c'e'...usa quella di default
                            return false;
                        }

                        ret = true;
                        break;
                    }
                    // The plain tag is tested first on each line. Whichever of the two tags
                    // appears first in the head decides the outcome.
                    if (line.IndexOf(sTagProgressBarCustom) >= 0)
                    {
                        isProgressBarCustomGUIPresent = true;
                        break;
                    }
                }
                reader.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// An empty reference is left empty and accepted. A reference without "../" is placed under
        /// GUIdirPath/web/, so "img/bg.png" becomes GUIdirPath\web\img\bg.png. A reference with
        /// "../" loses its first two characters and is placed directly under GUIdirPath, so
        /// "../img/bg.png" becomes GUIdirPath\img\bg.png. Forward slashes are then turned into
        /// backslashes. When the file is missing, the reference is cleared and false is returned.
        /// </summary>
        private bool getTrueImgPath(ref string partialHtmlPath)
        {
            string path = GUIdirPath;
            if (partialHtmlPath == "")
            {
                return true;
            }

            if (partialHtmlPath.IndexOf("../") < 0)
            {
                path += "/web/";
            }
            else
            {
                partialHtmlPath = partialHtmlPath.Substring(2);
            }
            partialHtmlPath = path + partialHtmlPath;
            partialHtmlPath = partialHtmlPath.Replace("/", "\\");
            if (File.Exists(partialHtmlPath))
            {
                return true;
            }
            partialHtmlPath = "";
            return false;
        }

        /// <summary>
        /// The token ends at whichever of ';' or '"' comes first. It is converted with
        /// Convert.ToInt32, and the token and its terminator are removed from line. If neither
        /// terminator exists, value becomes 0, line is left unchanged and 1 is returned. An empty
        /// or non-numeric token makes Convert.ToInt32 throw FormatException, which the calling Get
        /// method catches. Callers ignore the return code.
        /// </summary>
        private int ReadItemValueInt(ref string line, ref int value)
        {
            //Terminazione stringa
            int valColumn = line.IndexOf(";");
            int valBracket = line.IndexOf("\"");
            int importantCharIndex = 0;

            if (valColumn < 0 && valBracket < 0)
            {
                value = 0;
                return 1;
            }

            if (valColumn < 0)
            {
                importantCharIndex = valBracket;
            }
            else if (valBracket < 0) 
            {
                importantCharIndex = valColumn;
            }
            else if (valColumn < valBracket)
            {
                importantCharIndex = valColumn;
            }
            else
            {
                importantCharIndex = valBracket;
            }

            value = Convert.ToInt32(line.Substring(0, importantCharIndex));
            
            line = line.Substring(importantCharIndex + 1);
            return 0;
        }


        /// <summary>
        /// Same tokenising as ReadItemValueInt, but the text is kept as is. An empty token gives
        /// "", which getTrueImgPath then treats as no image.
        /// </summary>
        private int ReadItemValueStr(ref string line, ref string value)
        {
            //Terminazione stringa
            int valColumn = line.IndexOf(";");
            int valBracket = line.IndexOf("\"");
            int importantCharIndex = 0;

            if (valColumn < 0 && valBracket < 0)
            {
                value = "";
                return 1;
            }

            if (valColumn < 0)
            {
                importantCharIndex = valBracket;
            }
            else if (valBracket < 0)
            {
                importantCharIndex = valColumn;
            }
            else if (valColumn < valBracket)
            {
                importantCharIndex = valColumn;
            }
            else
            {
                importantCharIndex = valBracket;
            }
            
            value = line.Substring(0, importantCharIndex);
            
            line = line.Substring(importantCharIndex + 1);

            return 0;
        }

        /// <summary>
        /// Always reads the standby page, not a selection page. The tag follows the progress-bar
        /// format, except that mode is optional. After the three pictures it may carry either a CMB
        /// colour block or a MinusPic/PlusPic block. It returns true even when the plus or minus
        /// images are missing, since those only switch the flags.
        /// </summary>
        public bool GetSugarBarInfo()
        {
            bool ret = false;
            int R = 0, G = 0, B = 0;

            try
            {
                StreamReader reader;
                string filename = Web01Standby;
                if (!File.Exists(filename))
                {
                    return false;
                }

                reader = File.OpenText(filename);
                string line = null, neddle;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.IndexOf("</head>") >= 0)
                    {
                        break;
                    }
                    if (line.IndexOf(sTagSugarBar) >= 0)
                    {
                        neddle = "";
                        neddle = "pos=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref SB_posX);
                        ReadItemValueInt(ref line, ref SB_posY);

                        neddle = "dim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref SB_dimX);
                        ReadItemValueInt(ref line, ref SB_dimY);

                        
                        neddle = "mode=\"";
                        // When mode is absent, SB_mode and the marquee values keep whatever they
                        // held before.
                        if (line.IndexOf(neddle) > 0)
                        {
                            //Mode 
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref SB_mode);
                            ReadItemValueInt(ref line, ref SB_marquee_mode);
                            ReadItemValueInt(ref line, ref SB_marquee_width);
                        }


                        neddle = "backgroundPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref SB_draw_background);
                        ReadItemValueInt(ref line, ref SB_leading_background);
                        ReadItemValueInt(ref line, ref SB_trailing_background);
                        ReadItemValueStr(ref line, ref SB_img_background);
                        if (!getTrueImgPath(ref SB_img_background))
                        {
                            reader.Close();     //  la sugarBar non c'e'...usa quella di default
                            return false;
                        }

                        neddle = "foregroundPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref SB_draw_foreground);
                        ReadItemValueInt(ref line, ref SB_leading_foreground);
                        ReadItemValueInt(ref line, ref SB_trailing_foreground);
                        ReadItemValueStr(ref line, ref SB_img_foreground);
                        if (!getTrueImgPath(ref SB_img_foreground))
                        {
                            reader.Close();     //  la sugarBar non c'e'...usa quella di default
                            return false;
                        }

                        neddle = "overlayPic=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref SB_draw_overlay);
                        ReadItemValueInt(ref line, ref SB_leading_overlay);
                        ReadItemValueInt(ref line, ref SB_trailing_overlay);
                        ReadItemValueStr(ref line, ref SB_img_overlay);
                        if (!getTrueImgPath(ref SB_img_overlay))
                        {
                            reader.Close();     //  la sugarBar non c'e'...usa quella di default
                            return false;
                        }

                        //  SUGAR BAR as a ColorBar
                        if (line.IndexOf("CMB=\"") >= 0)
                        {
                            neddle = "CMB=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref R);
                            ReadItemValueInt(ref line, ref G);
                            ReadItemValueInt(ref line, ref B);
                            SB_CMB = Color.FromArgb(R, G, B);

                            neddle = "CMF=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref R);
                            ReadItemValueInt(ref line, ref G);
                            ReadItemValueInt(ref line, ref B);
                            SB_CMF = Color.FromArgb(R, G, B);

                            neddle = "CPB=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref R);
                            ReadItemValueInt(ref line, ref G);
                            ReadItemValueInt(ref line, ref B);
                            SB_CPB = Color.FromArgb(R, G, B);

                            neddle = "CPF=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref R);
                            ReadItemValueInt(ref line, ref G);
                            ReadItemValueInt(ref line, ref B);
                            SB_CPF = Color.FromArgb(R, G, B);
                        }

                        //   SUGAR BAR as in NOT ColorBar anymore
                        else if (line.IndexOf("MinusPic=\"") >= 0)
                        {
                            neddle = "MinusPic=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref SB_PicMinus_posX);
                            ReadItemValueInt(ref line, ref SB_PicMinus_posY);
                            ReadItemValueStr(ref line, ref SB_PicMinus);
                            // The result is not checked here. A missing file leaves SB_PicMinus
                            // empty, which the test below turns into the hidden state.
                            getTrueImgPath(ref SB_PicMinus);

                            neddle = "PlusPic=\"";
                            line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                            ReadItemValueInt(ref line, ref SB_PicPlus_posX);
                            ReadItemValueInt(ref line, ref SB_PicPlus_posY);
                            ReadItemValueStr(ref line, ref SB_PicPlus);
                            getTrueImgPath(ref SB_PicPlus);

                            SB_isThereImagePlusMinus = true;

                            // If either image is missing, both images count as absent and the
                            // hidden flag is raised. Only when both exist does
                            // SB_isThereImagePlusMinus stay true.
                            if (SB_PicPlus == "" || SB_PicMinus == "")
                            {
                                SB_isImagePlusMinusHidden = true;
                                SB_isThereImagePlusMinus = false;
                            }
                        }

                        ret = true;
                        break;
                    }
                    if (line.IndexOf(sTagSugarBarCustom) >= 0)
                    {
                        isSugarBarCustomGUIPresent = true;
                        break;
                    }
                }

                reader.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// There is no break after a match, so one head can supply both the credit and the price
        /// tag. A repeated tag overwrites the earlier values. The method returns true if at least
        /// one tag was parsed. The search is case-sensitive, so "fontDim=" is not mistaken for
        /// "dim=".
        /// </summary>
        public bool GetCreditLabelPriceLabelInfo()
        {
            bool ret = false;
            int R = 0, G = 0, B = 0;
            try
            {
                StreamReader reader;
                string filename = Web01Standby;
                if (!File.Exists(filename))
                {
                    return false;
                }
                reader = File.OpenText(filename);
                string line = null, neddle;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.IndexOf("</head>") >= 0)
                    {
                        break;
                    }

                    if (line.IndexOf(sTagCreditLabel) >= 0)
                    {
                        neddle = "";
                        neddle = "pos=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref CL_posX);
                        ReadItemValueInt(ref line, ref CL_posY);

                        neddle = "dim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref CL_dimX);
                        ReadItemValueInt(ref line, ref CL_dimY);

                        neddle = "fontDim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref CL_fontDim);

                        // CB must come before CF in the line, because the line is cut forward
                        // after each search.
                        neddle = "CB=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref R);
                        ReadItemValueInt(ref line, ref G);
                        ReadItemValueInt(ref line, ref B);
                        CL_CB = Color.FromArgb(R, G, B);

                        neddle = "CF=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref R);
                        ReadItemValueInt(ref line, ref G);
                        ReadItemValueInt(ref line, ref B);
                        CL_CF = Color.FromArgb(R, G, B);

                        // The loop keeps reading after a match, so a price-label tag on a later
                        // line is still picked up.
                        ret = true;
                    }

                    else if (line.IndexOf(sTagPriceLabel) >= 0)
                    {

                        neddle = "";
                        neddle = "pos=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PL_posX);
                        ReadItemValueInt(ref line, ref PL_posY);

                        neddle = "dim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PL_dimX);
                        ReadItemValueInt(ref line, ref PL_dimY);

                        neddle = "fontDim=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref PL_fontDim);

                        neddle = "CB=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref R);
                        ReadItemValueInt(ref line, ref G);
                        ReadItemValueInt(ref line, ref B);
                        PL_CB = Color.FromArgb(R, G, B);

                        neddle = "CF=\"";
                        line = line.Substring(line.IndexOf(neddle) + neddle.Length);
                        ReadItemValueInt(ref line, ref R);
                        ReadItemValueInt(ref line, ref G);
                        ReadItemValueInt(ref line, ref B);
                        PL_CF = Color.FromArgb(R, G, B);

                        ret = true;
                    }
                        
                }

                reader.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Reads all of pageMenu.js and looks for the literal "var ScreenW = " with single spaces,
        /// taking the text up to the next ';'. For "var ScreenW = 1280;", desRelIndex is 18 and the
        /// parsed length is 18-14=4, giving "1280". A missing ';' or a non-integer value throws and
        /// returns false. If ScreenH is missing, the width has already been stored when false is
        /// returned.
        /// </summary>
        public bool GetGUIResolutionInfo()
        {
            try
            {
                StreamReader reader;

                string filename = GUIdirPath + "\\web\\pageMenu.js";
                if (!File.Exists(filename))
                {
                    return false;
                }
                reader = File.OpenText(filename);
                string content = reader.ReadToEnd();

                reader.Close();

                string neddle = "var ScreenW = ";

                int resultIndex = content.IndexOf(neddle);

                if (resultIndex < 0)
                {
                    return false;
                }

                int desRelIndex = content.Substring(resultIndex).IndexOf(";");

                GUI_ScreenW = int.Parse(content.Substring(resultIndex + neddle.Length, desRelIndex - neddle.Length));

                neddle = "var ScreenH = ";

                resultIndex = content.IndexOf(neddle);

                if (resultIndex < 0)
                {
                    return false;
                }
                desRelIndex = content.Substring(resultIndex).IndexOf(";");

                GUI_ScreenH = int.Parse(content.Substring(resultIndex + neddle.Length, desRelIndex - neddle.Length));


            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


    }
}
