using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using galneTra;
using Xunit;

/// <summary>
/// The user screen vending through VMCstatus and VMCcom as the program joins them. VMCcom's own
/// 100 ms tick is driven here; its two serial lines are loopback sockets whose far ends this test
/// plays: the controller board (R/V/v/S/J replies) and the keyboard board (key frames).
/// </summary>
public class UserScreenTests : IDisposable
{
    private const string SETTINGS =
        "<?xml version=\"1.0\"?>\r\n<quaradexVMCSettings>\r\n" +
        "<VMCGen>FV=2;NP=1;NS=2;PN1=\"Coffee\";</VMCGen>\r\n" +
        "<VMCAdv>IF=1;SD=3;</VMCAdv>\r\n" +
        "<VMCPay>PayType=4;NDec=2;PL1=1;</VMCPay>\r\n" +
        "<VMCSel>ST=0;FN=\"Coffee\";DN=\"Coffee\";P1=50;NI=1;<I>X=1;D=0;T=20;V=0;Y=0;Z=0;</I></VMCSel>\r\n" +
        "<VMCSel>ST=0;FN=\"Milk\";DN=\"Milk\";P1=60;NI=1;<I>X=1;D=0;T=30;V=0;Y=0;Z=0;</I></VMCSel>\r\n" +
        "</quaradexVMCSettings>\r\n";

    internal const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private const byte COMM_CPU_RX = 2;

    private readonly string root = Path.Combine(Path.GetTempPath(), "user" + Guid.NewGuid().ToString("N"));
    private readonly Line cpuLine = new Line();
    private readonly Line touchLine = new Line();
    private readonly VMCcom com;
    private readonly Form40LuceX2 screen;

    // The board's side.
    private readonly List<char> commands = new List<char>();
    private eVMCState boardState = eVMCState.Disponibile;
    private uint boardCredit = 100;
    private byte vAnswer = (byte)'Y';
    private int preparationPolls = -1;
    private ushort vendPrice = 0;

    public UserScreenTests()
    {
        InitMachine(root);
        com = NewComOnLines(cpuLine, touchLine);

        Globals.getVMCStatus().InitDefaultSugar();
        screen = new Form40LuceX2();
        Globals.pushForm(screen, eFormID.user);
    }

    /// <summary>
    /// A machine in the folder root with the settings SETTINGS (or settings), loaded by Globals.init.
    /// </summary>
    internal static void InitMachine(string root, string settings = SETTINGS)
    {
        Directories dirs = Globals.getDirectories();
        dirs.parentRoot = root;
        dirs.dataFileDirectoryPath = Path.Combine(root, "calvivelData");
        dirs.dataAuditDirectoryPath = Path.Combine(root, "calvivelDataAudit");
        Directory.CreateDirectory(dirs.dataFileDirectoryPath);
        File.WriteAllText(Path.Combine(dirs.dataFileDirectoryPath, "VMC.da2"), settings);

        // VMCcom cannot open COM2/COM4 here, so init leaves it out; it is built below on the
        // loopback lines instead.
        Globals.init();
        Assert.Equal(0, Globals.getVMCDataFile().getLastLoadErrorCode());
    }

    /// <summary>
    /// The program's VMCcom on the two loopback lines, made Globals' own.
    /// </summary>
    internal static VMCcom NewComOnLines(Line cpuLine, Line touchLine)
    {
        VMCcom com = (VMCcom)FormatterServices.GetUninitializedObject(typeof(VMCcom));
        try
        {
            // Runs the field initialisers; InitCom then fails to open COM4.
            typeof(VMCcom).GetConstructor(Type.EmptyTypes).Invoke(com, null);
        }
        catch (TargetInvocationException)
        {
        }
        com.serialCPU = cpuLine.Port;
        com.serialTouch = touchLine.Port;
        com.myInterruptTimer = new System.Windows.Forms.Timer();
        com.CommCPUEnableFlag = 1;
        com.CommTouchEnableFlag = 1;
        typeof(Globals).GetField("vmcCom", ANY).SetValue(null, com);
        return com;
    }

    public void Dispose()
    {
        Globals.popCurrentFormID();
        screen.Dispose();
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    [Fact]
    public void ASelectionIsVendedAndRecorded()
    {
        Ticks(12);
        Assert.Equal(Money(100), Shown("labelCredit"));
        Assert.Equal(Globals.getLocale().msg(eMsgSta.Ready), Shown("labelState"));
        byte[] countersBefore = ReadAudit("FileNameDACounter1");

        PressKey(1);
        Assert.True(TickUntil(() => Globals.getVMCStatus().isSelectionActive()), Diag());
        Assert.Equal(new[] { 'V', 'S' }, commands.FindAll(c => c == 'V' || c == 'S'));
        Assert.Equal(Money(50), Shown("labelPrice"));
        Assert.Equal("Coffee", Shown("labelMessage"));
        Assert.Equal(Globals.getLocale().msg(eMsgSta.PrepDrinkStatus), Shown("labelState"));

        Assert.True(TickUntil(() => Globals.getVMCStatus().SelectionStatus == VMCstatus.SelectionStatusNoSel), Diag());
        ProgressBar progress = (ProgressBar)screen.Controls["progressBarSelection"];
        Assert.Equal(progress.Maximum, progress.Value);
        byte[] sales = ReadAudit("FileNameDASel1");
        Assert.Equal(16, sales.Length);
        Assert.Equal(1, sales[0]);   // a sale
        Assert.Equal(1, sales[7]);   // selection 1
        Assert.Equal(50, sales[8] + 256 * sales[9]);
        Assert.NotEqual(countersBefore, ReadAudit("FileNameDACounter1"));

        Ticks(12);
        Assert.Equal(Money(50), Shown("labelCredit"));
        Assert.Equal(Globals.getLocale().msg(eMsgSta.Ready), Shown("labelState"));
    }

    [Theory]
    [InlineData(20u, 'Y', true)]
    [InlineData(100u, 'N', false)]
    public void ARefusedSelectionShowsWhyAndVendsNothing(uint credit, char answer, bool tooLittleCredit)
    {
        boardCredit = credit;
        vAnswer = (byte)answer;
        Ticks(12);

        PressKey(1);
        Ticks(4);
        string reason = tooLittleCredit ? "Insufficient credit, price " + Money(50) : "Selection not available";
        Assert.Equal("Coffee: " + reason, Shown("labelMessage"));
        Assert.Equal(VMCstatus.SelectionStatusNoSel, Globals.getVMCStatus().SelectionStatus);

        Ticks(15);
        Assert.Equal(tooLittleCredit ? "" : "V", new string(commands.FindAll(c => c == 'V' || c == 'v' || c == 'S').ToArray()));
        Assert.Empty(ReadAudit("FileNameDASel1"));
    }

    private string Diag()
    {
        VMCstatus st = Globals.getVMCStatus();
        return "cmds=" + new string(commands.ToArray()) + " sel=" + st.SelectionStatus + " com=" + com.ComStatus + " state=" + st.VMCstate + " msg=" + Shown("labelMessage") + " err=" + com.ComErrorString + " avail=" + st.SelectionsAvailabilityFlags[0] + " credit=" + st.VMCcredit;
    }

    private string Shown(string control)
    {
        return screen.Controls[control].Text;
    }

    private static string Money(uint value)
    {
        return Globals.getVMCDataFile().GetMoneyWithDecimalString(value);
    }

    private byte[] ReadAudit(string field)
    {
        string path = (string)typeof(VMCdataAudit).GetField(field, ANY).GetValue(Globals.getVMCDataAudit());
        return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
    }

    private void Ticks(int n)
    {
        TestMachine.Ticks(n, Tick);
    }

    private bool TickUntil(Func<bool> done)
    {
        return TestMachine.TickUntil(done, 100, Tick);
    }

    /// <summary>
    /// One 100 ms tick of VMCcom. A frame it has just sent is answered before the next tick.
    /// </summary>
    private void Tick()
    {
        TickCom(com, cpuLine, touchLine, frame =>
        {
            commands.Add((char)frame[1]);
            return Reply(frame);
        });
    }

    /// <summary>
    /// One 100 ms tick of com; a frame it has just sent on cpuLine gets board's reply.
    /// </summary>
    internal static void TickCom(VMCcom com, Line cpuLine, Line touchLine, Func<byte[], byte[]> board)
    {
        typeof(VMCcom).GetMethod("myInterruptTimerTick", ANY).Invoke(com, new object[] { null, null });
        touchLine.Drain();
        if ((byte)typeof(VMCcom).GetField("CommunicationCPUStatus", ANY).GetValue(com) == COMM_CPU_RX)
        {
            cpuLine.Send(board(cpuLine.ReadFrame()));
        }
    }

    /// <summary>
    /// A key frame of the keyboard board: key k is bit (k-1) of byte 3 for keys 1-4.
    /// </summary>
    private void PressKey(byte key)
    {
        byte[] frame = { 35, (byte)'K', 8, (byte)(1 << (key - 1)), 0, 0, 0, 0 };
        touchLine.Send(WithChecksum(frame));
    }

    private byte[] Reply(byte[] frame)
    {
        switch ((char)frame[1])
        {
            case 'R':
                return StatusReply();
            case 'V':
            case 'v':
                vendPrice = (ushort)(frame[4] + 256 * frame[5]);
                return WithChecksum(new byte[] { 42, 7, vAnswer, frame[4], frame[5], (byte)boardState, 0 });
            case 'S':
                boardState = eVMCState.PreparazioneBevanda;
                preparationPolls = 0;
                return WithChecksum(new byte[] { 42, 4, (byte)boardState, 0 });
            default:
                return WithChecksum(new byte[] { 42, 6, (byte)'Y', frame[3], 0, 0 });
        }
    }

    private byte[] StatusReply()
    {
        if (boardState == eVMCState.PreparazioneBevanda && ++preparationPolls > 2)
        {
            boardState = eVMCState.Disponibile;
            boardCredit -= vendPrice;
        }
        byte[] r = new byte[34];
        r[0] = 42;
        r[1] = 34;
        r[2] = (byte)boardState;
        r[5] = (byte)boardCredit;
        r[6] = (byte)(boardCredit >> 8);
        r[7] = (byte)(boardCredit >> 16);
        r[8] = 1;      // coins
        r[9] = 1;      // change can be given
        r[12] = 100;   // cup cover OK
        r[13] = 100;   // tea bag OK
        return WithChecksum(r);
    }

    internal static byte[] WithChecksum(byte[] frame)
    {
        byte sum = 0;
        for (int i = 0; i < frame.Length - 1; i++)
        {
            sum += frame[i];
        }
        frame[frame.Length - 1] = sum;
        return frame;
    }

    /// <summary>
    /// A serial line: a connected pair of loopback sockets. Port is a System.IO.Ports.SerialPort
    /// made open on the program's end, so that VMCcom's own reads and writes go through it.
    /// </summary>
    internal sealed class Line : IDisposable
    {
        public readonly SerialPort Port;
        private readonly Socket program;
        private readonly Socket board;

        public Line()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            program = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            program.Connect((IPEndPoint)listener.LocalEndpoint);
            board = listener.AcceptSocket();
            listener.Stop();
            program.NoDelay = true;
            board.NoDelay = true;
            board.ReceiveTimeout = 2000;

            // Mono's SerialPort reads and writes a file descriptor through its SerialPortStream.
            Type streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
            object stream = FormatterServices.GetUninitializedObject(streamType);
            streamType.GetField("fd", ANY).SetValue(stream, (int)program.Handle);
            streamType.GetField("read_timeout", ANY).SetValue(stream, 1);
            streamType.GetField("write_timeout", ANY).SetValue(stream, -1);
            Port = new SerialPort("loopback");
            typeof(SerialPort).GetField("stream", ANY).SetValue(Port, stream);
            typeof(SerialPort).GetField("is_open", ANY).SetValue(Port, true);
        }

        public void Send(byte[] bytes)
        {
            board.Send(bytes);
            for (int i = 0; i < 200 && program.Available < bytes.Length; i++)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A frame from the program: '#', command, total length, ...
        /// </summary>
        public byte[] ReadFrame()
        {
            byte[] head = Receive(3);
            byte[] frame = new byte[head[2]];
            Array.Copy(head, frame, 3);
            Array.Copy(Receive(head[2] - 3), 0, frame, 3, head[2] - 3);
            return frame;
        }

        public void Drain()
        {
            if (board.Available > 0)
            {
                Receive(board.Available);
            }
        }

        private byte[] Receive(int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                got += board.Receive(buf, got, n - got, SocketFlags.None);
            }
            return buf;
        }

        public void Dispose()
        {
            // The stream must not close the descriptor again when it is finalized: by then the
            // number may belong to another line.
            object stream = typeof(SerialPort).GetField("stream", ANY).GetValue(Port);
            stream.GetType().GetField("disposed", ANY).SetValue(stream, true);
            GC.SuppressFinalize(stream);
            typeof(SerialPort).GetField("is_open", ANY).SetValue(Port, false);
            program.Close();
            board.Close();
        }
    }
}
