using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using galneTra;
using galneTra.Prog;
using Xunit;

/// <summary>
/// The selection frames between the program and the board beyond the plain vend that
/// UserScreenTests covers: a washing started in programming (the S test frame and the washing
/// task), a vend the board makes wait, a warm-up before a selection, a selection the board never
/// starts, and the door code asked for by the board. VMCcom runs on UserScreenTests' loopback
/// lines; this test plays the board.
/// </summary>
public class VendTests : IDisposable
{
    private const BindingFlags ANY = UserScreenTests.ANY;
    private const byte READY = (byte)eVMCState.Disponibile;
    private const byte PREPARATION = (byte)eVMCState.PreparazioneBevanda;
    private const byte WARMUP = (byte)eVMCState.SelWarmupInProgress;

    private readonly string root = Path.Combine(Path.GetTempPath(), "vend" + Guid.NewGuid().ToString("N"));
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    private VMCcom com;
    private Form40LuceX2 user;

    // The board's side.
    private readonly List<byte[]> frames = new List<byte[]>();
    private byte boardState = READY;
    private uint boardCredit = 0;
    private int busyPolls = 0;         // R replies left in state 3 / 25
    private int boardPolls = 2;        // R replies a selection or warm-up lasts
    private bool boardStarts = true;   // the S frame starts the selection
    private int waits = 0;             // V/v answers 'W' before 'Y'
    private byte[] message = null;     // R [32..] once
    private byte stateAtS = 0;         // the board's state when the S frame came

    private void Start(string settings)
    {
        UserScreenTests.InitMachine(root, settings);
        com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        Globals.getVMCStatus().InitDefaultSugar();
        user = new Form40LuceX2();
        Globals.pushForm(user, eFormID.user);
        Ticks(8);
    }

    public void Dispose()
    {
        Globals.popCurrentFormID();
        user?.Dispose();
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    /// <summary>
    /// The shipped settings with one bag-in-box (after the two mixers) and the given changes.
    /// </summary>
    private static string Shipped(params string[] replacements)
    {
        return TestMachine.Shipped(replacements).Replace("NB=0;", "NB=1;");
    }

    [Fact]
    public void ABagInBoxWashingFromProgrammingRunsItsDeviceUntilTheBoardIsReady()
    {
        Start(Shipped());
        using (FormProg01 prog = new FormProg01(0))
        {
            Globals.pushForm(prog, eFormID.prog);
            Assert.True(TickUntil(() => Globals.getVMCStatus().isVMCReady()));
            foreach (TestMachine.Element el in TestMachine.Elements(prog))
            {
                if (el.ParamKey == "Washing")
                {
                    // As a touch on the node: the tree selects it and raises AfterSelect.
                    ((TreeView)TestMachine.Field(prog, "treeViewProg")).SelectedNode = el.pNode;
                    TestMachine.Call(prog, "treeViewProg_AfterSelect", null, null);
                    break;
                }
            }
            frames.Clear();
            boardPolls = 12;

            TestMachine.Call(prog, "paramButton_Click", null, EventArgs.Empty);
            List<string> texts = new List<string>();
            for (int i = 0; i < 60 && prog.OperationActive; i++)
            {
                Ticks(3);
                TestMachine.Call(prog, "myTimerTick", null, EventArgs.Empty);
                string text = ((Label)TestMachine.Field(prog, "labelParamDesc")).Text;
                if (!texts.Contains(text))
                {
                    texts.Add(text);
                }
            }
            Globals.popCurrentFormID();
            ((Timer)TestMachine.Field(prog, "myTimer")).Enabled = false;

            // Bag-in-box 1 is device 0x5B, tested for NUM_EVENTS_TO_DISPLAY (50) tenths of a second.
            byte[] s = frames.Find(f => f[1] == 'S');
            Assert.Equal(new byte[] { VMCstatus.SelectionTypeDeviceTest, 0x10, 1, 0x5B, 0, 0, 50 },
                new[] { s[3], s[4], s[9], s[10], s[11], s[12], s[13] });
            Assert.Equal(new[] { Globals.getLocale().msg(eMsgProg.DeviceTestInitializing),
                Globals.getLocale().msg(eMsgProg.WashingInProgress), Globals.getLocale().msg(eMsgProg.WashingFinished) }, texts);
            Assert.False(prog.OperationActive);
            Assert.Equal(VMCstatus.SelectionStatusNoSel, Globals.getVMCStatus().SelectionStatus);
        }
    }

    [Fact]
    public void ASelectionTheBoardMakesWaitGoesOnWhenItsCheckSaysYes()
    {
        boardCredit = 100;
        waits = 3;
        Start(Shipped());

        PressKey(1);
        Assert.True(TickUntil(() => Globals.getVMCStatus().isSelectionActive()));

        Assert.Equal("VvvvS", Commands("VvS"));
        Assert.Equal(75u, Globals.getVMCStatus().VMCcredit);   // the last v reply's credit
    }

    [Fact]
    public void AWarmUpDueBeforeASelectionIsSentFirstAndTheSelectionFollowsIt()
    {
        boardCredit = 100;
        Start(Shipped("SWHT=0;SWHD=0;", "SWHT=1;SWHD=30;"));

        PressKey(1);
        Assert.True(TickUntil(() => Globals.getVMCStatus().isSelectionActive()));

        Assert.Equal("VKS", Commands("VKS"));
        byte[] k = frames.Find(f => f[1] == 'K');
        Assert.Equal(new byte[] { 0x30, 0, 30 }, new[] { k[3], k[4], k[5] });   // hot valve 1 (Coffee's 31), 3.0 s
        Assert.Equal(READY, stateAtS);   // the S came once the board had left the warm-up
    }

    [Fact]
    public void ASelectionTheBoardNeverStartsEndsAsNotReadyWithoutASale()
    {
        boardCredit = 100;
        boardStarts = false;
        Start(Shipped());

        PressKey(1);
        Assert.True(TickUntil(() => Globals.getVMCStatus().isSelectionActive()));
        Assert.True(TickUntil(() => Globals.getVMCStatus().SelectionStatus == VMCstatus.SelectionStatusNoSel, 400));

        string reason = Globals.getVMCStatus().translateSelectionAvailError(eVMCSelectionAvailError.VMCNotReady);
        Assert.Equal("Coffee: " + reason, user.Controls["labelMessage"].Text);
        Assert.Equal(100u, Globals.getVMCStatus().VMCcredit);
        string sales = (string)typeof(VMCdataAudit).GetField("FileNameDASel1", ANY).GetValue(Globals.getVMCDataAudit());
        Assert.False(File.Exists(sales) && new FileInfo(sales).Length > 0);
    }

    [Theory]
    [InlineData(new byte[] { 1, 2, 3, 4 }, 1)]
    [InlineData(new byte[] { 1, 2, 3, 5 }, 0)]
    public void TheDoorOpensOnlyWithTheCodeTheBoardSent(byte[] keys, int unlocks)
    {
        Start(Shipped());

        message = new byte[12];
        message[0] = (byte)'E';
        message[1] = 10;
        message[10] = 1234 % 256;
        message[11] = 1234 / 256;
        Assert.True(TickUntil(() => user.DoorOpenMagnet_Status == Form40LuceX2.DOOR_STATUS_CODE));
        foreach (byte key in keys)
        {
            PressKey(key);
            Ticks(6);
        }
        Ticks(12);

        Assert.Equal(unlocks, frames.FindAll(f => f[1] == 'R' && (f[3] & 0x01) != 0).Count);
        Assert.Equal(VMCstatus.SelectionStatusNoSel, Globals.getVMCStatus().SelectionStatus);
    }

    private string Commands(string letters)
    {
        string s = "";
        foreach (byte[] f in frames)
        {
            if (letters.IndexOf((char)f[1]) >= 0)
            {
                s += (char)f[1];
            }
        }
        return s;
    }

    private void Ticks(int n)
    {
        TestMachine.Ticks(n, Tick);
    }

    private bool TickUntil(Func<bool> done, int max = 100)
    {
        return TestMachine.TickUntil(done, max, Tick);
    }

    private void Tick()
    {
        UserScreenTests.TickCom(com, cpuLine, touchLine, Board);
    }

    /// <summary>
    /// A key frame of the keyboard board: keys 1-4 are bits 0-3 of byte 3, key 5 is bit 7.
    /// </summary>
    private void PressKey(byte key)
    {
        byte bits = (byte)(key == 5 ? 0x80 : 1 << (key - 1));
        touchLine.Send(UserScreenTests.WithChecksum(new byte[] { 35, (byte)'K', 8, bits, 0, 0, 0, 0 }));
    }

    private byte[] Board(byte[] frame)
    {
        frames.Add(frame);
        switch ((char)frame[1])
        {
            case 'R':
                return Status();
            case 'V':
            case 'v':
                byte answer = (byte)(waits-- > 0 ? 'W' : 'Y');
                return UserScreenTests.WithChecksum(new byte[] { 42, 12, answer, frame[4], frame[5], boardState, 75, 0, 0, 0, 0, 0 });
            case 'S':
                stateAtS = boardState;
                if (boardStarts)
                {
                    boardState = PREPARATION;
                    busyPolls = boardPolls;
                }
                return UserScreenTests.WithChecksum(new byte[] { 42, 4, boardState, 0 });
            case 'K':
                boardState = WARMUP;
                busyPolls = boardPolls;
                return UserScreenTests.WithChecksum(new byte[] { 42, 6, (byte)'K', 0x30, 0, 0 });
            default:
                return UserScreenTests.WithChecksum(new byte[] { 42, 4, (byte)'Y', 0 });
        }
    }

    private byte[] Status()
    {
        if ((boardState == PREPARATION || boardState == WARMUP) && busyPolls-- <= 0)
        {
            boardState = READY;
        }
        byte[] r = new byte[34 + (message == null ? 0 : message.Length - 1)];
        r[0] = 42;
        r[1] = (byte)r.Length;
        r[2] = boardState;
        r[5] = (byte)boardCredit;
        r[8] = (byte)(boardCredit > 0 ? 1 : 0);   // coins
        r[9] = 1;                                  // change can be given
        r[12] = 100;                               // cup cover OK
        r[13] = 100;                               // tea bag OK
        if (message != null)
        {
            Array.Copy(message, 0, r, 32, message.Length);
            message = null;
        }
        return UserScreenTests.WithChecksum(r);
    }
}
