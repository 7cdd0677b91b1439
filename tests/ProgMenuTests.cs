using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using galneTra;
using galneTra.Prog;
using Xunit;

/// <summary>
/// The programming menu FormProg01(0) and its PIN screen as the program joins them: keys come from
/// the keyboard board (frames on UserScreenTests' loopback touch line, dispatched by VMCcom) or go
/// to the menu's KeyHandler, nodes are selected in the menu's tree, its controls' change handlers,
/// button, Save and timer run, VMCcom exchanges the frames with the controller board this test
/// plays, and results are read from the menu and from the settings file saved on disk.
/// </summary>
public class ProgMenuTests : IDisposable
{
    private const byte PROG = 1;        // R byte 21: the Prog key (Kpressed 9)

    private readonly string root = Path.Combine(Path.GetTempPath(), "prog" + Guid.NewGuid().ToString("N"));
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    private readonly List<Form> forms = new List<Form>();
    private VMCcom com;
    private FormProg01 prog;

    // The board's side.
    private readonly List<byte[]> frames = new List<byte[]>();
    private byte keypadOnce = 0;        // R byte 21, in the next reply only
    private byte keypadHeld = 0;        // R byte 21, in every reply

    private void Start(string settings = null)
    {
        UserScreenTests.InitMachine(root, settings ?? TestMachine.Shipped());
        com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        Globals.getVMCStatus().InitDefaultSugar();
        Push(new Form40LuceX2(), eFormID.user);
        Ticks(15);
    }

    /// <summary>The menu as Form00Main.showFormProg opens it, in place of the user screen.</summary>
    private void OpenProg()
    {
        Pop();
        prog = new FormProg01(0);
        Push(prog, eFormID.prog);
        // As on the screen: the tree raises its selection events once it has a window.
        Assert.NotEqual(IntPtr.Zero, Tree.Handle);
        // The board's status is polled once before the menu's first tick.
        frames.Clear();
        for (int i = 0; i < 20 && !frames.Any(f => f[1] == 'R'); i++)
        {
            Tick();
        }
        Tick();
        ProgTicks(8);
        frames.Clear();
    }

    public void Dispose()
    {
        if (com != null)
        {
            TestMachine.CloseMenu(prog);
            while (forms.Count > 0)
            {
                Pop();
            }
        }
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    // ---- the jobs ----

    [Fact]
    public void ThePinScreenFromTheProgKeyTakesThreeKeysAndOpensProgramming()
    {
        Start(TestMachine.Shipped(";PC=0;", ";PC=258;"));

        keypadOnce = PROG;
        Ticks(8);
        Assert.Equal(eFormRetCode.FORCE_SHOW_PIN, ((Form40LuceX2)forms[0]).getRetCode());

        Pop();
        FormProg00PinCode pin = new FormProg00PinCode();
        Push(pin, eFormID.pinCode);
        EnterPin(2, 5);
        Assert.Equal(eFormRetCode.NONE, pin.getRetCode());
        EnterPin(8);

        Assert.Equal(eFormRetCode.FORCE_SHOW_FORM_PROG, pin.getRetCode());
    }

    [Fact]
    public void EditedParametersAndANewIgnitionAreInTheSettingsFileAfterARestart()
    {
        Start();
        OpenProg();

        Edit(El("VMCSelections_Prices", 1, 0), 75);                     // numeric
        Edit(El("VMCAdv_TemperatureSoluble"), 90);
        Edit(El("VMCPwr.VMC_OnHour"), 7);                              // time table, Monday
        Edit(El("DecounterLimit", 0, 3), 500);
        Choose(El("VMCSelections_FlagCupSize", 2), 2);                  // combo
        Select(El("VMCxxx_MachineUniqueStringIdentifier"));             // string
        Prog<TextBox>("paramString").Text = "VM-0042";

        Select(El("VMCSelections_AddAccensione", 4));                   // "Hot Water" has 1
        Prog<NumericUpDown>("paramNumeric").Value = 2;
        TestMachine.Click(prog);
        Assert.Same(El("VMCSelections_DeviceID", 4, 1).pNode, Tree.SelectedNode);
        Choose(El("VMCSelections_DeviceID", 4, 1), 62);
        Edit(El("VMCSelections_DelayTime", 4, 1), 5);
        TestMachine.Save(prog);

        VMCdataFile back = TestMachine.Reloaded();
        Assert.Equal(75, back.VMCSelections[0].Prices[0]);
        Assert.Equal(90, back.VMCAdv.TemperatureSoluble);
        Assert.Equal(7, back.VMCPwr.VMC_OnHour[0]);
        Assert.Equal(500, back.VMCAdv.Decounter[3]);
        Assert.Equal(2, back.VMCSelections[1].FlagCupSize);
        Assert.Equal("VM-0042", back.VMCxxx.MachineUniqueStringIdentifier);
        Assert.Equal(2, back.VMCSelections[3].NumAccensioni);
        Assert.Equal(new byte[] { 32, 62 }, back.VMCSelections[3].DeviceID.Take(2));
        Assert.Equal(5, back.VMCSelections[3].DelayTime[1]);
        // Untouched values after the edited ones of their sections keep their places.
        Assert.Equal(1, back.VMCAdv.ID_A);
        Assert.Equal(30, back.VMCAdv.FanTime);
        Assert.Equal(1, back.VMCAdv.InstallationFlag);
    }

    [Fact]
    public void DateTimeSaveSetsTheClockAndTheBoardAnswersTheCFrame()
    {
        Start();
        OpenProg();

        Select(El("DateTime_Save"));
        Assert.True(Globals.getVMCStatus().LastSetDateFlag);
        Assert.True(ProgTickUntil(() => TestMachine.Task(prog) == "None"));

        byte[] c = frames.Single(f => f[1] == 'C');
        Assert.Equal(14, c.Length);
        Assert.Equal(DateTime.Now.Year - 2000, c[3]);
        Assert.StartsWith(Globals.getLocale().msg(eMsgProg.DateTimeFinished), TestMachine.Desc(prog));
    }

    [Fact]
    public void TheKeyboardBoardsArrowsMoveInTheTreeThroughKeybdEvent()
    {
        Start();
        OpenProg();
        prog.Show();
        Select(El("VMCAdv_LanguageCode"));

        PressKey(1);                        // down: the next root node
        Assert.True(DoEventsUntil(() => Tree.SelectedNode == Tree.Nodes[1]), "selected: " + Tree.SelectedNode.Text);
        PressKey(2);                        // right: opens it
        Assert.True(DoEventsUntil(() => Tree.Nodes[1].IsExpanded));
        PressKey(2);                        // right again: its first child
        Assert.True(DoEventsUntil(() => Tree.SelectedNode == Tree.Nodes[1].Nodes[0]));
        PressKey(6);                        // up
        Assert.True(DoEventsUntil(() => Tree.SelectedNode == Tree.Nodes[1]));
    }

    [Fact]
    public void TheProgKeySavesSendsUAndEndsWithARestart()
    {
        Start();
        OpenProg();
        Edit(El("VMCSelections_Prices", 1, 0), 80);
        bool closed = false;
        prog.FormClosed += (s, e) => closed = true;
        prog.Show();

        keypadOnce = PROG;
        Assert.True(ProgTickUntil(() => closed), TestMachine.Task(prog));

        Assert.Equal(eFormRetCode.FORCE_RESTART, prog.getRetCode());
        Assert.Contains(frames, f => f[1] == 'U');
        Assert.Equal(80, TestMachine.Reloaded().VMCSelections[0].Prices[0]);
    }

    // ---- the rules they rest on ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SavingWithoutEditsWritesTheFileTheDataFileItselfWrites(bool espressoMachine)
    {
        string[] values = { "UID=\"\"", "UID=\"VM-7\"", "TA=0;", "TA=12;" };
        string[] espresso = { "TY=0;MC=52;", "TY=1;MC=" + VMCdataFile.VMCModelCode_LuceZeroIH + ";", ";E=0;F=0;G=0;H=0;", ";E=0;F=1;G=0;H=0;",
                              "ET=0;", "ET=" + (int)calvivelCommonLib.EsprCoffeType.Varigrind_SyntheticDosing_Q_Finely_Groups3_v2 + ";" };
        Start(TestMachine.Shipped(espressoMachine ? values.Concat(espresso).ToArray() : values));
        Assert.Equal(0, Globals.getVMCDataFile().save());
        string before = File.ReadAllText(DataFile());
        OpenProg();

        TestMachine.Save(prog);

        Assert.Equal(before, File.ReadAllText(DataFile()));
    }

    [Fact]
    public void IgnitionsAreAddedAtTheClampedPositionAndOneKeyRemovesOne()
    {
        Start();
        OpenProg();
        prog.Show();

        // Add beyond the last position appends: "Coffee" 1, 31, 61 gets its 4th.
        Select(El("VMCSelections_AddAccensione", 1));
        Prog<NumericUpDown>("paramNumeric").Maximum = 20;
        Prog<NumericUpDown>("paramNumeric").Value = 9;
        TestMachine.Click(prog);
        Assert.Same(El("VMCSelections_DeviceID", 1, 3).pNode, Tree.SelectedNode);
        Assert.Equal(4, Globals.getVMCDataFile().VMCSelections[0].NumAccensioni);

        // Key 7 on "remove" with position 1: one press removes the first ignition only, though the
        // key is still seen until the board's next status.
        Select(El("VMCSelections_RemoveAccensione", 1));
        Prog<NumericUpDown>("paramNumeric").Value = 1;
        prog.KeyHandler(7);
        for (int i = 0; i < 3; i++)
        {
            TestMachine.Call(prog, "myTimerTick", null, null);
        }

        VMCdataFile.VMCSelectionType coffee = Globals.getVMCDataFile().VMCSelections[0];
        Assert.Equal(3, coffee.NumAccensioni);
        Assert.Equal(new byte[] { 31, 61, 0 }, coffee.DeviceID.Take(3));
        Assert.Equal(3, El("VMCSelections_NumAccensioni", 1).value);
    }

    [Fact]
    public void ChangingTheIgnitionCountKeepsTheOtherEditsOfTheMenu()
    {
        Start();
        OpenProg();
        Edit(El("VMCSelections_Prices", 1, 0), 77);

        Edit(El("VMCSelections_NumAccensioni", 2), 2);     // "Milk" 2, 31, 61: the last goes
        TestMachine.Save(prog);

        VMCdataFile back = TestMachine.Reloaded();
        Assert.Equal(77, back.VMCSelections[0].Prices[0]);
        Assert.Equal(2, back.VMCSelections[1].NumAccensioni);
        Assert.Equal(new byte[] { 2, 31 }, back.VMCSelections[1].DeviceID.Take(2));
    }

    [Fact]
    public void AWarmupTestWithNoDurationLeavesTheButtonsWorking()
    {
        Start();
        OpenProg();

        Edit(El("VMCAdv_SelEvHotWarmupDuration"), 0);
        Select(El("VMCAdv_SelEvHotWarmupTest"));
        TestMachine.Click(prog);            // nothing to warm up
        Edit(El("VMCPay_MassSetPrice", 0, 1), 33);
        TestMachine.Click(prog);
        TestMachine.Save(prog);
        Assert.Equal(33, TestMachine.Reloaded().VMCSelections[0].Prices[1]);
    }

    [Fact]
    public void MassPriceAndCupDiscountSetEverySelectionButPreselections()
    {
        Start(TestMachine.Shipped("<VMCSel>ST=0;FN=\"Chocolate\"", "<VMCSel>ST=2;FN=\"Chocolate\""));
        OpenProg();

        Edit(El("VMCPay_MassSetPrice", 0, 1), 33);
        TestMachine.Click(prog);
        Edit(El("VMCPay_MassSetCupDiscount", 0, 0), 2);
        TestMachine.Click(prog);
        TestMachine.Save(prog);

        VMCdataFile back = TestMachine.Reloaded();
        Assert.Equal(new ushort[] { 33, 33, 65, 33 }, back.VMCSelections.Take(4).Select(s => s.Prices[1]));
        Assert.Equal(new ushort[] { 2, 2, 0, 2 }, back.VMCSelections.Take(4).Select(s => s.Discounts[0]));
    }

    [Fact]
    public void AWrongPinIsCountedAndTheThirdLocksTheScreen()
    {
        Start(TestMachine.Shipped(";PC=0;", ";PC=258;"));
        Pop();
        FormProg00PinCode pin = new FormProg00PinCode();
        Push(pin, eFormID.pinCode);
        Label status = (Label)pin.Controls["labelStatus"];

        EnterPin(1, 2, 3);
        Assert.Equal(Globals.getLocale().msg(eMsgProg.PinCodeWrong) + " 1", status.Text);
        EnterPin(4, 5, 6);
        EnterPin(7, 8, 9);
        Assert.Equal(Globals.getLocale().msg(eMsgProg.PinCodeWrongRestart), status.Text);
        EnterPin(2, 5, 8);

        Assert.Equal(eFormRetCode.NONE, pin.getRetCode());
    }

    [Fact]
    public void AnImpossibleDateIsRefusedAndNotSent()
    {
        Start();
        OpenProg();
        Edit(El("DateTime_Month"), 2);
        Edit(El("DateTime_Day"), 30);

        Select(El("DateTime_Save"));
        ProgTicks(10);

        Assert.Equal(Globals.getLocale().msg(eMsgProg.DateTimeError1), TestMachine.Desc(prog));
        Assert.DoesNotContain(frames, f => f[1] == 'C');
    }

    [Fact]
    public void PlusAndMinusKeysStepByTheirPowerOfTenWithinTheLimits()
    {
        Start();
        OpenProg();
        NumericUpDown numeric = Prog<NumericUpDown>("paramNumeric");

        Select(El("DecounterLimit", 0, 0));
        prog.KeyHandler(4);                 // +1
        prog.KeyHandler(19);                // +1,000,000
        prog.KeyHandler(12);                // -100
        Assert.Equal(999901m, El("DecounterLimit", 0, 0).value);
        prog.KeyHandler(20);
        prog.KeyHandler(20);                // below the minimum: 0
        Assert.Equal(0m, numeric.Value);

        Select(El("VMCGen_NumProducts"));   // read-only
        prog.KeyHandler(9);
        Assert.Equal(4m, numeric.Value);

        Select(El("VMCSelections_DurationTime", 1, 0));   // Coffee 3.0 g (2.0 s): tenths of a gram
        prog.KeyHandler(9);                 // +10 tenths: 4.0 g asked, 2.6 s give 3.9 g
        Assert.Equal(26, Globals.getVMCDataFile().VMCSelections[0].getIgnitionDuration(0).viewAs_dsec());
        Assert.Equal(3.9m, El("VMCSelections_DurationTime", 1, 0).value);

        Select(El("VMCSelections_FlagCupSize", 1));       // combo: the next entry
        prog.KeyHandler(4);
        Assert.Equal(1m, El("VMCSelections_FlagCupSize", 1).value);
        prog.KeyHandler(10);                // -10: the first entry
        Assert.Equal(0m, El("VMCSelections_FlagCupSize", 1).value);
    }

    [Fact]
    public void TheProgKeyHeldSinceOpeningDoesNotLeave()
    {
        Start();
        keypadHeld = PROG;
        OpenProg();
        ProgTicks(10);
        Assert.Equal(eFormRetCode.NONE, prog.getRetCode());
        Assert.DoesNotContain(frames, f => f[1] == 'U');

        keypadHeld = 0;
        ProgTicks(4);
        keypadOnce = PROG;
        Assert.True(ProgTickUntil(() => prog.getRetCode() == eFormRetCode.FORCE_RESTART));
    }

    [Fact]
    public void TheLanguageNodeReloadsTheTextsAndSaveOnlyWhenTheLanguageChanged()
    {
        Start();
        OpenProg();
        VMClocale texts = Globals.getLocale();
        TestMachine.Save(prog);
        Assert.Same(texts, Globals.getLocale());

        Choose(El("VMCAdv_LanguageCode"), 1);
        TestMachine.Click(prog);

        Assert.NotSame(texts, Globals.getLocale());
        Assert.Equal(Globals.getLocale().msg(eMsgProg.Language_Desc), TestMachine.Desc(prog));
        Assert.Same(El("VMCAdv_LanguageCode").pNode, Tree.Nodes[0]);   // the tree was built again
    }

    // ---- the menu ----

    private T Prog<T>(string field)
    {
        return (T)TestMachine.Field(prog, field);
    }

    private TreeView Tree => Prog<TreeView>("treeViewProg");

    /// <summary>The menu's element (its internal ProgEl) of a ParamKey, selection and index.</summary>
    private TestMachine.Element El(string key, int selNum = 0, int arrayIndex = 0)
    {
        return TestMachine.Elements(prog).First(e => e.ParamKey == key && e.SelNum == selNum && e.ArrayIndex == arrayIndex);
    }

    private void Select(TestMachine.Element e)
    {
        Tree.SelectedNode = e.pNode;
    }

    /// <summary>A numeric parameter set as its up/down control does.</summary>
    private void Edit(TestMachine.Element e, decimal value)
    {
        Select(e);
        Prog<NumericUpDown>("paramNumeric").Value = value;
        Assert.Equal(value, e.value);
    }

    /// <summary>A combo parameter set to the entry of value.</summary>
    private void Choose(TestMachine.Element e, decimal value)
    {
        Select(e);
        Prog<ComboBox>("paramCombo").SelectedIndex = Array.IndexOf(e.ComboValues, value);
        Assert.Equal(value, e.value);
    }

    private string DataFile()
    {
        return Path.Combine(Globals.getDirectories().dataFileDirectoryPath, "VMC.da2");
    }

    private void Push(Form form, eFormID id)
    {
        forms.Add(form);
        Globals.pushForm(form, id);
    }

    private void Pop()
    {
        Globals.popCurrentFormID();
        forms[forms.Count - 1].Dispose();
        forms.RemoveAt(forms.Count - 1);
    }

    // ---- the keyboard board ----

    /// <summary>
    /// Selection keys as the keyboard board sends them, one frame each, at a person's pace (the PIN
    /// screen drops a key within 400 ms of the one before).
    /// </summary>
    private void EnterPin(params byte[] keys)
    {
        foreach (byte key in keys)
        {
            Thread.Sleep(420);
            PressKey(key);
        }
    }

    /// <summary>
    /// Key k (1-24) in the keyboard board's frame: byte 3 + (k-1)/8, at the bit whose key is the
    /// position in its group of 8 (bits 0-7 are keys 1, 2, 3, 4, 8, 7, 6, 5); 0 is a frame with no
    /// key. VMCcom reads it on its next tick and hands the key to the current screen.
    /// </summary>
    private void PressKey(byte key)
    {
        byte[] frame = { 35, (byte)'K', 8, 0, 0, 0, 0, 0 };
        if (key != 0)
        {
            int bit = Array.IndexOf(new[] { 1, 2, 3, 4, 8, 7, 6, 5 }, (key - 1) % 8 + 1);
            frame[3 + (key - 1) / 8] = (byte)(1 << bit);
        }
        touchLine.Send(UserScreenTests.WithChecksum(frame));
        Tick();
    }

    private bool DoEventsUntil(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return done();
    }

    // ---- the clock: the menu's 250 ms timer and VMCcom's 100 ms one, one tick each ----

    private void ProgTick()
    {
        TestMachine.ProgTick(prog, Tick);
    }

    private void ProgTicks(int n)
    {
        TestMachine.Ticks(n, ProgTick);
    }

    /// <summary>
    /// As TestMachine.TickUntil, but with no tick when done holds already.
    /// </summary>
    private bool ProgTickUntil(Func<bool> done, int max = 60)
    {
        return done() || TestMachine.TickUntil(done, max, ProgTick);
    }

    private void Ticks(int n)
    {
        TestMachine.Ticks(n, Tick);
    }

    private void Tick()
    {
        UserScreenTests.TickCom(com, cpuLine, touchLine, Board);
    }

    // ---- the controller board ----

    private byte[] Board(byte[] frame)
    {
        frames.Add(frame);
        if (frame[1] != 'R')
        {
            return UserScreenTests.WithChecksum(new byte[] { 42, 6, (byte)'Y', frame[3], 0, 0 });
        }
        byte[] r = new byte[34];
        r[0] = 42;
        r[1] = 34;
        r[2] = (byte)eVMCState.Disponibile;
        r[9] = 1;                           // change can be given
        r[12] = 100;                        // cup cover OK
        r[13] = 100;                        // tea bag OK
        r[21] = (byte)(keypadOnce | keypadHeld);
        keypadOnce = 0;
        return UserScreenTests.WithChecksum(r);
    }
}
