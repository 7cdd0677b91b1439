/*
 * Drives the program's background work against a loopback controller board and checks what it
 * produces. Each test builds a machine from settings text under a temporary root, starts VMCcom,
 * then ticks it while Board answers every frame the program sends and records it in frames.
 * Board's replies are shaped by xtraStatus, tmonRequest, tmonSel, snackBits and moduleXml, which a
 * test sets before ticking. Board also clears tmonRequest once a G16 or G18 exchange has taken the
 * request. Assertions read the recorded frames, the reloaded settings, VMCstatus or the web .js
 * files written under root, and Dispose puts the global GUI directory back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using galneTra;
using Xunit;

/// <summary>
/// The work VMCcom's timer and Globals.init do with no screen asking: status polling and
/// ComError, snack availability (Z 0x01) and the keyboard LEDs, the TMON XML exchange
/// (G16/G17/G18), the web menu .js files and the happy-hour / year-discount price lists. The
/// machine is the shipped settings file; VMCcom runs on UserScreenTests' loopback lines and this
/// test plays the controller board, and behind it the monitoring module.
/// </summary>
public class BackgroundTests : IDisposable
{
    /// <summary>
    /// Closing tag of the settings root: used to build module XML and as the fixed tail AssertCrc
    /// expects after the CRC element.
    /// </summary>
    private const string ROOT_END = "</quaradexVMCSettings>";

    /// <summary>
    /// A fresh folder for each test instance, so settings and web files never carry over from one
    /// test to another.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "bg" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Globals is process-wide, so the GUI directory Start overwrites is saved here and restored in
    /// Dispose.
    /// </summary>
    private readonly string guiDirBefore = Globals.getDirectories().GUIdirPath;
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    /// <summary>
    /// Null until Start runs.
    /// </summary>
    private VMCcom com;
    /// <summary>
    /// Set only by OnUserScreen; Dispose pops and disposes it only when it was set.
    /// </summary>
    private Form40LuceX2 screen;

    // The board's side: what it reports in R, the frames it got, the module's XML for G16.
    private readonly List<byte[]> frames = new List<byte[]>();
    /// <summary>
    /// Sent in byte 26 of each R reply; the snack test sets it to XtraStatus_Ready before ticking.
    /// </summary>
    private byte xtraStatus = 0;
    /// <summary>
    /// Sent in byte 29 of each R reply; a test sets it to start a TMON exchange, and Board clears
    /// it when the exchange is taken or the last G16 chunk goes out.
    /// </summary>
    private byte tmonRequest = 0;
    /// <summary>
    /// Sent in byte 30 of each R reply: the selection asked for by a single-selection read.
    /// </summary>
    private byte tmonSel = 0;
    /// <summary>
    /// Copied as is into bytes 5..20 of each Z reply.
    /// </summary>
    private byte[] snackBits = new byte[16];
    /// <summary>
    /// The module's XML, served to the program in slices of MODULE_CHUNK bytes on G16 requests.
    /// </summary>
    private byte[] moduleXml = new byte[0];
    /// <summary>
    /// A 127-byte module XML goes out as chunks 0..3 of 40, 40, 40 and 7 bytes, with only chunk 3
    /// flagged last.
    /// </summary>
    private const int MODULE_CHUNK = 40;

    public void Dispose()
    {
        if (screen != null)
        {
            // The form is popped from the global form stack before it is disposed, matching the
            // push in OnUserScreen.
            Globals.popCurrentFormID();
            screen.Dispose();
        }
        Globals.getDirectories().GUIdirPath = guiDirBefore;
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    /// <summary>
    /// Globals.init on settings (its web folder under root), then VMCcom on the loopback lines.
    /// </summary>
    private void Start(string settings)
    {
        // Points the GUI directory into root, so the web menu .js files land where WebFile reads
        // them.
        Globals.getDirectories().GUIdirPath = Path.Combine(root, "calvivelGUI");
        // The web folder is created before init, because init writes the .js files into it.
        Directory.CreateDirectory(Path.Combine(root, "calvivelGUI", "web"));
        UserScreenTests.InitMachine(root, settings);
        com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        com.RequestInitialParameter = 7;   // the start-up exchange is over
    }

    private void OnUserScreen()
    {
        Globals.getVMCStatus().InitDefaultSugar();
        screen = new Form40LuceX2();
        Globals.pushForm(screen, eFormID.user);
    }

    private void Ticks(int n)
    {
        TestMachine.Ticks(n, Tick);
    }

    private void TickUntil(Func<bool> done)
    {
        // Wall-clock bound of 10 s. done is checked before each tick, so a condition that already
        // holds costs no tick.
        for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; )
        {
            Tick();
        }
        // On timeout the message lists the command letter of every frame sent, for example
        // "RRRZG".
        Assert.True(done(), "frames: " + Sent());
    }

    private void Tick()
    {
        UserScreenTests.TickCom(com, cpuLine, touchLine, Board);
    }

    /// <summary>
    /// A tick with the board switched off: what the program sends is never answered.
    /// </summary>
    private void SilentTick()
    {
        // Runs the private timer handler once by reflection, with a null sender and null args, so
        // it acts as one timer tick with no board reply.
        typeof(VMCcom).GetMethod("myInterruptTimerTick", UserScreenTests.ANY).Invoke(com, new object[] { null, null });
        // Whatever the program wrote is discarded unanswered, so its pending request can only time
        // out.
        cpuLine.Drain();
    }

    private string Sent()
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte[] f in frames)
        {
            // Byte 1 of a program frame is its command letter, the same byte Board switches on.
            sb.Append((char)f[1]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Replies to one program frame as the board would and records the frame. Every reply gets 42
    /// in byte 0, its length in byte 1 and a checksum from WithChecksum. Z and G replies echo the
    /// request type from byte 3 in byte 2.
    /// </summary>
    private byte[] Board(byte[] f)
    {
        frames.Add(f);
        byte[] r;
        switch ((char)f[1])
        {
            case 'R':
                // A 34-byte status reply reporting Disponibile in byte 2; the other fixed bytes
                // are the same in every test.
                r = new byte[34];
                r[2] = (byte)eVMCState.Disponibile;
                r[9] = 1;
                r[12] = 100;
                r[13] = 100;
                // Bytes 26, 29 and 30 carry the fields a test changes to steer the program.
                r[26] = xtraStatus;
                r[29] = tmonRequest;
                r[30] = tmonSel;
                break;
            case 'Z':
                r = new byte[22];
                // Echoes the Z request type, so Frames('Z', 0x01) and the program's parser agree
                // on which report this is.
                r[2] = f[3];
                r[4] = 1;   // a full report
                Array.Copy(snackBits, 0, r, 5, 16);
                break;
            case 'G':
                // G16 (write): the program fetches the module XML one chunk at a time.
                if (f[3] == VMCcom.CommandCPUGettType_TMON_WRITE_XML)
                {
                    // Chunk number, little-endian in bytes 5..6: f[5]=1, f[6]=0 asks for chunk 1,
                    // bytes 40..79.
                    int seq = f[5] + 256 * f[6];
                    // Both Min calls keep the copy in range. For a 127-byte XML, chunk 3 gives
                    // from=120 and n=7, and a chunk past the end gives n=0 and still counts as
                    // last.
                    int from = Math.Min(seq * MODULE_CHUNK, moduleXml.Length);
                    int n = Math.Min(MODULE_CHUNK, moduleXml.Length - from);
                    bool last = from + n == moduleXml.Length;
                    // Five header bytes, the n text bytes and one more byte, with the last flag in
                    // byte 4 and the text from byte 5.
                    r = new byte[6 + n];
                    r[2] = f[3];
                    r[4] = (byte)(last ? 1 : 0);
                    Array.Copy(moduleXml, from, r, 5, n);
                    if (last)
                    {
                        // Once the last chunk is out, later R replies no longer ask for a write.
                        tmonRequest = 0;
                    }
                    break;
                }
                // A G18 with chunk number 0 takes a read request. A pending write request is not
                // cleared here; only the last G16 chunk clears it.
                if (f[3] == VMCcom.CommandCPUGettType_TMON_READ_XML && f[5] + f[6] == 0 && tmonRequest != VMCstatus.TMON_CPU_request_WRITE_XML)
                {
                    tmonRequest = 0;   // the request is taken
                }
                // Every other G frame, including G17 and later G18 chunks, gets a bare 6-byte
                // reply echoing its type.
                r = new byte[6];
                r[2] = f[3];
                break;
            default:
                r = new byte[6];
                r[2] = (byte)'Y';
                break;
        }
        // Header bytes are filled after the switch, so each branch only sizes its reply and sets
        // its data.
        r[0] = 42;
        r[1] = (byte)r.Length;
        return UserScreenTests.WithChecksum(r);
    }

    private List<byte[]> Frames(char command, byte type)
    {
        // Matches on the command letter in byte 1 and the type in byte 3.
        return frames.FindAll(f => f[1] == command && f[3] == type);
    }

    /// <summary>
    /// The program's XML from its G18 frames: [5..6] sequence, [7] last, text [8..] up to the
    /// checksum.
    /// </summary>
    private string XmlFromG18()
    {
        StringBuilder xml = new StringBuilder();
        List<byte[]> g18 = Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML);
        for (int i = 0; i < g18.Count; i++)
        {
            byte[] f = g18[i];
            // Skips the 8 header bytes and the final checksum byte: a 50-byte frame holds 41
            // characters.
            string text = Encoding.ASCII.GetString(f, 8, f.Length - 9);
            // Chunk numbers must run 0, 1, 2, ... with no gap or repeat.
            Assert.Equal(i, f[5] + 256 * f[6]);
            // Only the final chunk carries the last flag.
            Assert.Equal(i == g18.Count - 1 ? 1 : 0, f[7]);
            // Each chunk holds at least one character and no more than TMON_MAX_TX_BUFFER_SIZE.
            Assert.InRange(text.Length, 1, VMCcom.TMON_MAX_TX_BUFFER_SIZE);
            if (i < g18.Count - 1)
            {
                // Every chunk but the last must end with ';', '>' or CR, so chunks are only cut
                // after an item, a tag or a line.
                Assert.Contains(text.Substring(text.Length - 1), ";>\r");
            }
            xml.Append(text);
        }
        return xml.ToString();
    }

    /// <summary>
    /// The CRC the XML carries, and CRC-16/CCITT-FALSE over its text from start up to &lt;CRC&gt;.
    /// </summary>
    private static void AssertCrc(string xml, int start)
    {
        int end = xml.IndexOf("<CRC>c=");
        // CRC-16/CCITT-FALSE: initial value 0xFFFF, polynomial 0x1021, most significant bit first,
        // no reflection and no final XOR.
        ushort crc = 0xFFFF;
        for (int i = start; i < end; i++)
        {
            // The cast to ushort keeps only each character's low byte, shifted into the top half
            // of the register.
            crc ^= (ushort)(xml[i] << 8);
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
        }
        // Everything from <CRC> on must be exactly the tag with four upper-case hex digits, CR,
        // the root's closing tag and a final CR.
        Assert.Equal("<CRC>c=" + crc.ToString("X4") + ";</CRC>\r" + ROOT_END + "\r", xml.Substring(end));
    }

    [Fact]
    public void TheModuleReadsTheSettingsInChunksWithTheirCrc()
    {
        Start(TestMachine.Shipped());
        // A read of all selections, started by the next R reply.
        tmonRequest = VMCstatus.TMON_CPU_request_READ_XML_ALL_SEL;
        TickUntil(() => Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML).Exists(f => f[7] == 1));
        // Extra ticks after the last chunk, so any frame sent after the exchange ends would show
        // up below.
        Ticks(10);

        string xml = XmlFromG18();
        // More than 10 chunks shows the whole settings file was split to fit the buffer size.
        Assert.True(Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML).Count > 10);
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r<quaradexVMCSettings>\r  <VMCGen>FV=2;", xml);
        // The CRC covers the text from just after the root's opening tag, so the XML declaration
        // and that tag lie outside it.
        AssertCrc(xml, xml.IndexOf("<quaradexVMCSettings>") + "<quaradexVMCSettings>".Length);
        // Every section whole: VMCAdv past its "24H" key, every selection with its ignitions.
        Assert.Contains("CT=0;24H=0;BM=0;", xml);
        Assert.Contains("SWHT=0;SWHD=0;</VMCAdv>", xml);
        Assert.Contains("<VMCSel S=\"4\">ST=0;FN=\"Hot Water\";", xml);
        Assert.Contains("<I>X=32;D=0;T=100;V=0;Y=11;Z=0;</I></VMCSel>\r<CRC>", xml);
        // The program's TMON state is back to 0 once the exchange is over.
        Assert.Equal(0, com.TMON_status);
    }

    [Fact]
    public void TheModuleReadsOneSelection()
    {
        Start(TestMachine.Shipped());
        tmonRequest = VMCstatus.TMON_CPU_request_READ_XML_SINGLE_SEL;
        // Selection 2 is asked for, the one written as S="2".
        tmonSel = 2;
        TickUntil(() => Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML).Exists(f => f[7] == 1));

        string xml = XmlFromG18();
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r<quaradexVMCSettings>\r  <VMCSel S=\"2\">ST=0;FN=\"Milk\";DN=\"Milk\";P1=60;", xml);
        // Splitting on "<VMCSel" gives one more piece than there are tags, so this requires
        // exactly one selection.
        Assert.Equal(1, xml.Split(new[] { "<VMCSel" }, StringSplitOptions.None).Length - 1);
        // Here the CRC starts at the selection tag itself, not after the root's opening tag.
        AssertCrc(xml, xml.IndexOf("<VMCSel S="));
    }

    [Fact]
    public void TheModulesXmlIsMergedIntoTheSettingsFileWhichIsReloaded()
    {
        Start(TestMachine.Shipped());
        // The settings object is kept so the test can tell it was replaced by a reload.
        VMCdataFile before = Globals.getVMCDataFile();
        // Selection 2 gets P1=80 and asks DN=?, and selection 3 is just "?". The text is 127
        // bytes: 22 + 22 + 35 + 25 + 23.
        moduleXml = Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?>\r<quaradexVMCSettings>\r<VMCSel S=\"2\">P1=80;DN=?;</VMCSel>\r<VMCSel S=\"3\">?</VMCSel>\r" + ROOT_END + "\r");
        tmonRequest = VMCstatus.TMON_CPU_request_WRITE_XML;
        TickUntil(() => Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML).Exists(f => f[7] == 1));

        // 127 bytes in 40-byte chunks gives 4 G16 requests.
        Assert.Equal(4, Frames('G', VMCcom.CommandCPUGettType_TMON_WRITE_XML).Count);
        // A good write gets no G17 result frame.
        Assert.Empty(Frames('G', VMCcom.CommandCPUGettType_TMON_SEND_RESULT_CPU));
        VMCdataFile after = Globals.getVMCDataFile();
        // A different object shows the settings file was loaded again.
        Assert.NotSame(before, after);
        // Index 1 is S="2": its P1 becomes 80 while its P2 stays 55, and selection 1 keeps its 50.
        Assert.Equal(80, after.VMCSelections[1].Prices[0]);
        Assert.Equal(55, after.VMCSelections[1].Prices[1]);
        Assert.Equal(50, after.VMCSelections[0].Prices[0]);
        Assert.Equal(4, after.VMCGen.NumSelections);
        Assert.Equal(1, after.VMCAdv.InstallationFlag);   // written after "24H" in VMCAdv
        // A selection the module did not write keeps its ignitions.
        Assert.Equal(3, after.VMCSelections[2].NumAccensioni);

        // The questions are answered in G18 chunks: that selection's display name, all of another.
        string answer = XmlFromG18();
        Assert.True(Frames('G', VMCcom.CommandCPUGettType_TMON_READ_XML).Count > 1);
        // DN=? comes back with the stored display name filled in.
        Assert.Contains("<VMCSel S=\"2\">P1=80;DN=\"Milk\";</VMCSel>", answer);
        Assert.Contains("<VMCSel S=\"3\">ST=0;FN=\"Chocolate\";DN=\"Chocolate\";P1=70;", answer);
        // The answer is a full document with the same CRC rule as a read of all selections.
        AssertCrc(answer, answer.IndexOf("<quaradexVMCSettings>") + "<quaradexVMCSettings>".Length);
    }

    [Theory]
    [InlineData("Milk &amp; Sugar", "Milk &")]
    [InlineData("-1.5", "-1.5")]   // a name that reads as a signed or decimal number stays quoted
    public void AModulesNameIsWrittenSoTheSettingsFileLoadsAgain(string name, string loaded)
    {
        Start(TestMachine.Shipped());
        VMCdataFile before = Globals.getVMCDataFile();
        // The name goes into DN exactly as given, so the first case carries an XML entity.
        moduleXml = Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?>\r<quaradexVMCSettings>\r<VMCSel S=\"2\">DN=\"" + name + "\";</VMCSel>\r" + ROOT_END + "\r");
        tmonRequest = VMCstatus.TMON_CPU_request_WRITE_XML;
        // Waits for the reload by watching for a new settings object.
        TickUntil(() => Globals.getVMCDataFile() != before);

        // The rewritten file must load again with no error.
        Assert.Equal(0, Globals.getVMCDataFile().getLastLoadErrorCode());
        // StartsWith checks only the start of the loaded name.
        Assert.StartsWith(loaded, Globals.getVMCDataFile().VMCSelections[1].SelDisplayName);
    }

    [Fact]
    public void ABrokenModuleXmlIsReportedWithG17AndChangesNothing()
    {
        Start(TestMachine.Shipped());
        // The settings file's bytes are kept, to show the failed write never touched it.
        string file = Globals.getVMCDataFile().getCurrentDa2FilePathAndName();
        byte[] settings = File.ReadAllBytes(file);
        // The module XML stops before the root's closing tag.
        moduleXml = Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?>\r<quaradexVMCSettings>\r<VMCSel S=\"2\">P1=80;</VMCSel>\r");
        tmonRequest = VMCstatus.TMON_CPU_request_WRITE_XML;
        // A broken write is answered with exactly one G17 result frame.
        TickUntil(() => Frames('G', VMCcom.CommandCPUGettType_TMON_SEND_RESULT_CPU).Count == 1);

        // Byte 5 of the G17 frame carries VMC_Err_In_AP.
        Assert.Equal(NeoVMCDim.VMC_Err_In_AP, Frames('G', VMCcom.CommandCPUGettType_TMON_SEND_RESULT_CPU)[0][5]);
        // The file is byte for byte the same and the loaded price is still the shipped 60.
        Assert.Equal(settings, File.ReadAllBytes(file));
        Assert.Equal(60, Globals.getVMCDataFile().VMCSelections[1].Prices[0]);
    }

    [Fact]
    public void NoStatusReplyMeansComErrorUntilTheBoardAnswersAgain()
    {
        Start(TestMachine.Shipped());
        // Six answered ticks bring the machine to Disponibile.
        Ticks(6);
        Assert.Equal(eVMCState.Disponibile, Globals.getVMCStatus().VMCstate);

        // Until the last request sent has timed out too.
        for (int i = 0; i < 40 && (i < 12 || !com.IsCommunicationIdle()); i++)
        {
            // At least 12 silent ticks, then more until the program has no request pending, with
            // 40 as the upper bound.
            SilentTick();
        }
        Assert.Equal(eVMCState.ComError, Globals.getVMCStatus().VMCstate);
        // The error text starts with a space before TimeoutResponse.
        Assert.StartsWith(" TimeoutResponse", com.ComErrorString);

        Ticks(6);
        // Six answered ticks are enough to leave ComError.
        Assert.Equal(eVMCState.Disponibile, Globals.getVMCStatus().VMCstate);
    }

    [Fact]
    public void ATimeoutInTheStartUpExchangeSkipsToItsEnd()
    {
        Start(TestMachine.Shipped());
        Ticks(6);
        // Steps the start-up exchange back to 4 after the machine is up.
        com.RequestInitialParameter = 4;

        // Up to 12 unanswered ticks; a timeout must move the exchange straight to 7.
        for (int i = 0; i < 12 && com.RequestInitialParameter != 7; i++)
        {
            SilentTick();
        }
        Assert.Equal(7, com.RequestInitialParameter);
        // The timeout in the start-up exchange does not turn into ComError.
        Assert.Equal(eVMCState.Disponibile, Globals.getVMCStatus().VMCstate);
    }

    [Fact]
    public void SnackAvailabilityFromTheBoardEnablesTheSelectionAndItsLed()
    {
        // "Hot Water" also hands out snack A of the Xtra unit.
        Start(TestMachine.Shipped("FN=\"Hot Water\";DN=\"Hot Water\";P1=20;P2=20;P3=0;P4=0;P5=0;P6=0;CD1=0;CD2=0;CD3=0;CD4=0;CD5=0;CD6=0;NI=1;AD=0;S1=0;",
                                  "FN=\"Hot Water\";DN=\"Hot Water\";P1=20;P2=20;P3=0;P4=0;P5=0;P6=0;CD1=0;CD2=0;CD3=0;CD4=0;CD5=0;CD6=0;NI=1;AD=0;S1=65;"));
        // The user screen is current while availability is worked out.
        OnUserScreen();
        // A ready Xtra unit in the R replies makes the program ask for the Z 0x01 report.
        xtraStatus = VMCstatus.XtraStatus_Ready;
        snackBits[0] = 0x3F;   // A sold out
        TickUntil(() => Frames('Z', 0x01).Count == 1);
        // Two more ticks let the report take effect before the flags are read.
        Ticks(2);
        Assert.True(Globals.getVMCStatus().SelectionsAvailabilityFlags[0]);
        // Index 0 is Coffee, still available; index 3 is Hot Water, unavailable while its snack is
        // out.
        Assert.False(Globals.getVMCStatus().SelectionsAvailabilityFlags[3]);

        // The board's next report, 4 s later: A is there again.
        snackBits[0] = 0xFF;
        TickUntil(() => Frames('Z', 0x01).Count == 2);
        Ticks(2);
        Assert.True(Globals.getVMCStatus().SelectionsAvailabilityFlags[3]);
        // The LED state last sent is read from VMCcom's private field by reflection.
        Assert.Equal((byte)0x0F, typeof(VMCcom).GetField("PCAP_Led_status_A_sent", UserScreenTests.ANY).GetValue(com));
        // The web availability file no longer marks selection 4 unavailable.
        Assert.DoesNotContain("SelUnavailable[4]=1;", File.ReadAllText(WebFile("pageMenuSelAvailable.js")));
    }

    private string WebFile(string name)
    {
        return Path.Combine(root, "calvivelGUI", "web", name);
    }

    [Fact]
    public void TheWebMenuFilesHoldTheSettingsAndTheSales()
    {
        Start(TestMachine.Shipped());
        string selInfo = File.ReadAllText(WebFile("pageMenuSelInfo.js"));
        // The settings file starts with per-product arrays of 40 entries; product 1 is filled from
        // index 1.
        Assert.StartsWith("function InitData_Rheaction()\r\n{\r\nNut_T_P[1]=new Array(40); Nut_T_stP[1]=new Array(40); Nut_T_V[1]=new Array(40); Nut_T_P[1][1]=20; Nut_T_stP[1][1]=0; Nut_T_V[1][1]=60; Nut_T_P[1][2]=0;", selInfo);
        Assert.Contains("Nut_T_P[3]=new Array(40); Nut_T_stP[3]=new Array(40); Nut_T_P[3][1]=0;", selInfo);
        Assert.Contains("Nut_T_P[3][3]=40; ", selInfo);
        Assert.Contains("Nut_T_V[2][4]=100; ", selInfo);
        // Totals follow the per-product arrays.
        Assert.Contains("\r\nNut_NumProducts=4; Nut_NumValvesHot=2; Nut_NumContainerCof=1; ", selInfo);
        Assert.EndsWith("Nut_P_name[3]='Chocolate';\r\nNut_P_name[4]='Sugar';\r\n}", selInfo);
        // Before any sale the sales file holds zero totals and a zero count for each selection.
        Assert.Contains("TCup=0;\r\nTValueSales=0;\r\nSelNameMachine[1]='Coffee';\r\nSelTCup[1]=0;\r\n", File.ReadAllText(WebFile("pageMenuStatisticSales.js")));

        // A sale of "Coffee" at 0.50.
        VMCstatus st = Globals.getVMCStatus();
        // One coin sale of selection 1 at 50; UpdateDataAudit rewrites the sales file at once.
        st.SelectionPressed = 1;
        st.SelPriceCPU = 50;
        st.paymentTypeUsed = eVMCPaymentType.Coin;
        Globals.getVMCDataAudit().UpdateDataAudit();
        // With 4 selections indexed from 1 the arrays have 5 entries. The single sale gives
        // TCup=1, TValueSales=50 and Coffee's count 1.
        Assert.Equal("var SelNameMachine = new Array(5);\r\nvar SelTCup = new Array(5);\r\nvar TCup;\r\nvar TValueSales;\r\n" +
                     "function InitData_StatisticSales()\r\n{\r\nTCup=1;\r\nTValueSales=50;\r\n" +
                     "SelNameMachine[1]='Coffee';\r\nSelTCup[1]=1;\r\nSelNameMachine[2]='Milk';\r\nSelTCup[2]=0;\r\n" +
                     "SelNameMachine[3]='Chocolate';\r\nSelTCup[3]=0;\r\nSelNameMachine[4]='Hot Water';\r\nSelTCup[4]=0;\r\n}",
                     File.ReadAllText(WebFile("pageMenuStatisticSales.js")));

        // Availability: all four while ready, none without the board.
        st.SelectionPressed = 0;
        // Ticking while the board reports ready rewrites the file with no selection marked
        // unavailable.
        Ticks(6);
        Assert.Equal("function InitData_SelAvailability()\r\n{\r\nfor (var m=0; m<=Nsel; m++) SelUnavailable[m]=0;\r\n}", File.ReadAllText(WebFile("pageMenuSelAvailable.js")));
        st.VMCstate = eVMCState.ComError;
        // Under ComError each of the 4 selections is written as unavailable, after the reset line.
        st.CheckAllSelectionAvailability("test");
        Assert.EndsWith("SelUnavailable[m]=0;\r\nSelUnavailable[1]=1;\r\nSelUnavailable[2]=1;\r\nSelUnavailable[3]=1;\r\nSelUnavailable[4]=1;\r\n}", File.ReadAllText(WebFile("pageMenuSelAvailable.js")));
    }

    [Theory]
    [InlineData(0, true)]     // the band is this hour
    [InlineData(2, false)]    // the band is two hours on
    public void ThePriceListFollowsTheHappyHourBand(int hoursOn, bool inside)
    {
        // All three bands (on and off as hhmm) the whole of that hour.
        int hour = (DateTime.Now.Hour + hoursOn) % 24;
        // At 14:xx with hoursOn 0, each band reads C1=1400;D1=1459; and so on. At 23:xx with
        // hoursOn 2 the hour wraps to 1, giving C1=100;D1=159.
        string bands = "";
        for (int i = 1; i <= 3; i++)
        {
            bands += "C" + i + "=" + hour * 100 + ";D" + i + "=" + (hour * 100 + 59) + ";";
        }
        // PL5 changes from 0 to 2 and the three bands go in at the start of VMCPwr.
        Start(TestMachine.Shipped("PL5=0;", "PL5=2;", "<VMCPwr>F=0;", "<VMCPwr>" + bands + "F=0;"));
        Assert.Equal(hour, Globals.getVMCDataFile().VMCPwr.Happy_OnHour[0]);
        // The band's off time is read back as minute 59 for the third band.
        Assert.Equal(59, Globals.getVMCDataFile().VMCPwr.Happy_OffMinute[2]);
        Globals.getVMCStatus().CreditType = 1;   // coins

        // As the user screen does once a minute.
        Globals.getVMCStatus().DT_minute_old = -1;
        // With DT_minute_old at -1 the minute is handled as a new one.
        Globals.getVMCStatus().SaveCurrentStateForErrorLog();

        byte list = Globals.getVMCDataFile().GetPriceListInUse();
        // List 2 inside the band, list 1 outside it; selection 1 costs 45 on list 2 and 50 on list
        // 1.
        Assert.Equal(inside ? 2 : 1, list);
        Assert.Equal(inside ? 45 : 50, Globals.getVMCDataFile().GetSelectionPrice(1, list));
    }

    [Theory]
    [InlineData(-2, -1, false)]   // the band is over
    [InlineData(-1, 1, true)]     // now is in the band
    [InlineData(1, 2, false)]     // the band is to come
    public void ThePriceListFollowsTheYearDiscountBand(int startDays, int endDays, bool inside)
    {
        // Start and end are written as yyMMddHHmm, from two days ago up to two days on.
        string start = DateTime.Now.AddDays(startDays).ToString("yyMMddHHmm");
        string end = DateTime.Now.AddDays(endDays).ToString("yyMMddHHmm");
        Start(TestMachine.Shipped("PL5=0;", "PL5=2;", "<VMCPwr>F=0;", "<VMCPwr>F=1;G=\"" + start + "\";G=\"" + end + "\";"));
        Globals.getVMCStatus().CreditType = 1;

        // Only the case where now lies between start and end is inside.
        Assert.Equal(inside, Globals.getVMCDataFile().isNowWithingHappyHourFunction());
        Assert.Equal(inside ? 2 : 1, Globals.getVMCDataFile().GetPriceListInUse());
    }

    [Fact]
    public void InitReadsTheCustomizationFileWhenPresent()
    {
        Directory.CreateDirectory(Path.Combine(root, "rheaCustomization"));
        // totcount is given as 1 with spaces around it.
        File.WriteAllText(Path.Combine(root, "rheaCustomization", "customization.xml"),
                          "<?xml version=\"1.0\"?>\r\n<customization><totcount> 1 </totcount></customization>\r\n");
        Start(TestMachine.Shipped());
        Assert.Equal(GPUCustomization.eTOTCOUNT.onlyTotals, Globals.getGPUCustomization().getCustomization_TotCount());
        // An element the file leaves out stays standard.
        Assert.Equal(GPUCustomization.eFREEVEND.standard, Globals.getGPUCustomization().getCustomization_Freevend());

        File.Delete(Path.Combine(root, "rheaCustomization", "customization.xml"));
        // After the file is gone, a second init goes back to standard rather than keeping the
        // earlier value.
        Globals.init();
        Assert.Equal(GPUCustomization.eTOTCOUNT.standard, Globals.getGPUCustomization().getCustomization_TotCount());
    }
}
