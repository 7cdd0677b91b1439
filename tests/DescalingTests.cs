/*
 * Plays the control board through a descaling run and checks the descaling screen against it.
 * Reply answers R frames with boardState and, when descaling is set, an 'S'/3 block of seven step
 * bytes. It answers X frames by recording them, refusing the first xRefusals of them and calling
 * onButton. ShowDescaling opens the screen through Form00Main's private showFormDescaling and runs
 * a script of Func<bool> steps on a 20 ms WinForms timer. Each tick first ticks VMCcom, then tries
 * the current step, which advances only when it returns true. Until, Do, Wait and Hold build those
 * steps, and Shown, TimeShown, Title, Time and Button read or build the texts checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using galneTra;
using galneTra.Prog;
using Xunit;

/// <summary>
/// The descaling screen (FormProg03Descaling) as the board drives it: VMCstatus reads state 21
/// and the R message 'S'/3, the screen shows the step and sends its buttons in X frames, and
/// closes when the board leaves state 21. The screen is shown as Form00Main.showFormDescaling
/// shows it; VMCcom runs on UserScreenTests' loopback lines, and this test plays the board.
/// </summary>
public class DescalingTests : IDisposable
{
    /// <summary>
    /// In a button slot of a step, 255 means the step offers no button there.
    /// </summary>
    private const byte NO_BUTTON = 255;

    private readonly string root = Path.Combine(Path.GetTempPath(), "desc" + Guid.NewGuid().ToString("N"));
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    private readonly VMCcom com;

    // The board's side: its state, the 'S'/3 data ([34..40] of R), the X frames it got.
    private byte boardState = 2;
    /// <summary>
    /// Null makes R replies 34 bytes with no 'S' block; set, it holds step, steps, message, seconds
    /// (high byte, low byte), button 1 and button 2.
    /// </summary>
    private byte[] descaling = null;
    private readonly List<byte[]> xFrames = new List<byte[]>();
    /// <summary>
    /// How many of the next X frames are refused.
    /// </summary>
    private int xRefusals = 0;
    /// <summary>
    /// Called with the button number of each accepted X frame whose button byte is not 0.
    /// </summary>
    private Action<byte> onButton = b => { };

    public DescalingTests()
    {
        UserScreenTests.InitMachine(root);
        com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        // Cleared so no screen from an earlier test is seen by this one.
        Globals.formDescaling = null;
    }

    public void Dispose()
    {
        Globals.formDescaling?.Dispose();
        Globals.formDescaling = null;
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    [Fact]
    public void ADescalingStartedByTheBoardShowsItsStepsTakesItsButtonAndEndsOnTheUserScreen()
    {
        Globals.getVMCStatus().InitDefaultSugar();
        using (Form40LuceX2 user = new Form40LuceX2())
        {
            Globals.pushForm(user, eFormID.user);
            // Ten answered ticks bring the machine up on the user screen before the board enters
            // state 21.
            Ticks(10);
            boardState = 21;
            descaling = Step(1, 3, 1, 0xFFFF, 0, NO_BUTTON);
            // Entering state 21 makes the user screen ask for the descaling screen.
            Assert.True(TickUntil(() => user.getRetCode() == eFormRetCode.FORCE_SHOW_DESCALING));
            Globals.popCurrentFormID();
        }
        // Accepting button 1 moves the board to step 2 of 3 with 300 s, shown as 5:00.
        onButton = b => descaling = Step(2, 3, 2, 300, NO_BUTTON, NO_BUTTON);

        string bar1 = null;
        eFormRetCode ret = ShowDescaling(false,
            Until(() => Shown("TitleText") == Title(1, 3)),
            Do(() => bar1 = Shown("ButtonBar")),
            Hold(1, 500),
            Until(() => Shown("TitleText") == Title(2, 3) && TimeShown() == Time("5:00")),
            Do(() => { boardState = 2; descaling = null; }));

        // Opened from the user screen, the descaling screen returns NONE when the board leaves
        // state 21.
        Assert.Equal(eFormRetCode.NONE, ret);
        // Step 1 offers only its first button, so the bar holds only key 1's text.
        Assert.Equal(Button(1, eMsgDescalingBtn.DESCALING_BUTTON_DONE), bar1);
        // Exactly one X frame: 35, 'X', 6, 0, button 1, 0x82, the form the key test expects for
        // button 1.
        Assert.Equal(new[] { "23 58 06 00 01 82" }, xFrames.ConvertAll(f => BitConverter.ToString(f).Replace('-', ' ')));
    }

    [Fact]
    public void FromProgrammingTheScreenGoesBackToProgrammingWhenTheBoardLeaves21()
    {
        boardState = 21;
        // A 10-second step, shown as 0:10.
        descaling = Step(1, 1, 1, 10, NO_BUTTON, NO_BUTTON);
        Ticks(10);

        eFormRetCode ret = ShowDescaling(true,
            Until(() => TimeShown() == Time("0:10")),
            Wait(600),
            Do(() => boardState = 2));

        // Opened from programming, the screen asks to return there.
        Assert.Equal(eFormRetCode.FORCE_SHOW_FORM_PROG, ret);
    }

    public static IEnumerable<object[]> Steps()
    {
        // step, steps, message, seconds, buttons; title, text, time line, button bar
        yield return new object[] { new byte[] { 2, 5, 1, 0x01, 0x2C, 0, 3 }, "2 / 5", eMsgDescaling.DESCALING001, "5:00",
            Button(1, eMsgDescalingBtn.DESCALING_BUTTON_DONE).PadRight(21) + Button(13, eMsgDescalingBtn.DESCALING_BUTTON_REPEAT) };
        // Seconds 0x003D is 61, shown as 1:01; byte 2 in slot 2 is key 13 "finish".
        yield return new object[] { new byte[] { 3, 4, 23, 0x00, 0x3D, NO_BUTTON, 2 }, "3 / 4", eMsgDescaling.DESCALING023, "1:01",
            Button(13, eMsgDescalingBtn.DESCALING_BUTTON_FINISH) };
        // Step 0, message 255, seconds 0xFFFF and no buttons: an empty title, the please-wait text
        // as body and bar, and a hidden time line.
        yield return new object[] { new byte[] { 0, 4, 255, 0xFF, 0xFF, NO_BUTTON, NO_BUTTON }, null, eMsgDescaling.DESCALING_PLEASEWAIT, null,
            Globals.getLocale().msg(eMsgDescaling.DESCALING_PLEASEWAIT) };
    }

    [Theory]
    [MemberData(nameof(Steps))]
    public void TheStepTextTimeAndButtonsComeFromTheRMessage(byte[] data, string title, eMsgDescaling text, string time, string bar)
    {
        boardState = 21;
        // A placeholder step 9 of 9, so a change of title shows the new data has been read.
        descaling = Step(9, 9, 9, 9, 9, 9);
        Ticks(10);
        string[] shown = null;

        ShowDescaling(false,
            Until(() => Shown("TitleText") == Title(9, 9)),
            Do(() => descaling = data),
            Until(() => Shown("TitleText") != Title(9, 9)),
            Do(() => shown = new[] { Shown("TitleText"), Shown("Progress"), TimeShown(), Shown("ButtonBar") }),
            Do(() => boardState = 2));

        // The expected title is the title text followed by "step / steps", or empty when title is
        // null.
        Assert.Equal(new[] { title == null ? "" : Globals.getLocale().msg(eMsgDescaling.DESCALING_TITLE) + " " + title,
            Globals.getLocale().msg(text), time == null ? null : Time(time), bar }, shown);
    }

    [Theory]
    [InlineData(1, 500, 0, NO_BUTTON, 1)]
    [InlineData(13, 500, 0, 3, 2)]
    [InlineData(1, 150, 0, 3, 0)]          // released before 400 ms
    [InlineData(13, 500, 0, NO_BUTTON, 0)] // no second button in this step
    [InlineData(2, 500, 0, 3, 0)]          // not a descaling key
    public void AKeySendsItsButtonOnlyWhenTheStepOffersItAndItIsHeld400ms(byte key, int ms, byte button1, byte button2, int sent)
    {
        boardState = 21;
        descaling = Step(1, 2, 1, 0xFFFF, button1, button2);
        Ticks(10);

        // Holds the key for ms, then allows 400 ms for any X frame before the board leaves state
        // 21.
        ShowDescaling(false,
            Until(() => Shown("TitleText") == Title(1, 2)),
            Hold(key, ms),
            Wait(400),
            Do(() => boardState = 2));

        // Nothing is sent, or one X frame whose byte 4 is the slot number: key 1 sends 1 and key
        // 13 sends 2.
        Assert.Equal(sent == 0 ? new byte[0][] : new[] { new byte[] { 35, (byte)'X', 6, 0, (byte)sent, (byte)(0x81 + sent) } }, xFrames);
    }

    [Fact]
    public void AButtonTheBoardRefusesIsSentAgainUntilItSucceeds()
    {
        boardState = 21;
        descaling = Step(1, 2, 1, 0xFFFF, 0, NO_BUTTON);
        // The first two X frames are refused, so the third is the one accepted.
        xRefusals = 2;
        Ticks(10);

        // The button is taken, and VMCcom sends it until the board accepts it.
        Assert.True(com.DescalingCommandSet((byte)1));
        Assert.True(TickUntil(() => !com.DescalingCommandIsSet()));
        Assert.Equal(3, xFrames.Count);
        // In this step 3 is not taken.
        Assert.False(com.DescalingCommandSet((byte)3));
    }

    [Fact]
    public void AReplyStartingFourBytesBeforeTheBufferEndIsNotRead()
    {
        using (FormProg03Descaling form = new FormProg03Descaling())
        {
            byte[] r = new byte[42];
            // The reply is said to start 4 bytes before the end of a 42-byte buffer; the test
            // passes when this returns without throwing.
            form.ReceiveBufferProcess(r, r.Length - 4);
        }
    }

    [Fact]
    public void AskedToCloseTheScreenClosesEvenIfAChangedReplyComesBeforeItsNextTick()
    {
        boardState = 21;
        descaling = Step(1, 2, 1, 0xFFFF, 0, NO_BUTTON);
        Ticks(10);

        eFormRetCode ret = ShowDescaling(false,
            Until(() => Shown("TitleText") == Title(1, 2)),
            Do(() =>
            {
                // The close request and a changed reply both arrive before the clock's next tick.
                Globals.formDescaling.CloseDialog();
                Globals.formDescaling.ReceiveBufferProcess(Step(2, 2, 1, 0xFFFF, 0, NO_BUTTON), 0);
            }));

        Assert.Equal(eFormRetCode.NONE, ret);
    }

    // ---- the screen, shown as Form00Main shows it, with a script run on a 20 ms clock ----

    private eFormRetCode ShowDescaling(bool fromProg, params Func<bool>[] script)
    {
        // Form00Main is made without running its constructor, since only its private
        // showFormDescaling is called.
        Form00Main main = (Form00Main)FormatterServices.GetUninitializedObject(typeof(Form00Main));
        // The object was never constructed, so its finalizer is kept from running.
        GC.SuppressFinalize(main);
        int next = 0;
        Exception failure = null;
        bool forced = false;
        // After 15 s the screen is closed by force, so a stuck script ends the test instead of
        // hanging it.
        DateTime deadline = DateTime.Now.AddSeconds(15);
        eFormRetCode ret;
        using (Timer clock = new Timer { Interval = 20 })
        {
            clock.Tick += (s, e) =>
            {
                try
                {
                    // Each tick first runs one VMCcom exchange, then tries the current script
                    // step.
                    Tick();
                    if (next < script.Length && script[next]())
                    {
                        next++;
                    }
                }
                catch (Exception ex)
                {
                    // An exception is kept and asserted after the screen closes, rather than
                    // thrown inside the timer handler.
                    failure = ex;
                }
                if ((failure != null || DateTime.Now > deadline) && Globals.formDescaling.Visible)
                {
                    // A forced close is recorded, so the test fails even though the screen did
                    // close.
                    forced = true;
                    Globals.formDescaling.Close();
                }
            };
            clock.Start();
            // The call returns only when the screen closes; until then the clock's ticks run the
            // script.
            ret = (eFormRetCode)typeof(Form00Main).GetMethod("showFormDescaling", UserScreenTests.ANY).Invoke(main, new object[] { fromProg });
            clock.Stop();
        }
        Assert.Null(failure);
        // Every script step must have completed, and the message shows what the screen held where
        // the script stopped.
        Assert.True(next == script.Length, "script stopped at step " + next + ": " + Shown("TitleText") + " | " + TimeShown() + " | " + Shown("ButtonBar"));
        Assert.False(forced, "the screen did not close when the board left state 21");
        return ret;
    }

    private static Func<bool> Until(Func<bool> condition)
    {
        return condition;
    }

    private static Func<bool> Do(Action action)
    {
        return () => { action(); return true; };
    }

    private static Func<bool> Wait(int ms)
    {
        DateTime? end = null;
        // The end time is fixed on the first call, so the wait counts from when this step becomes
        // current.
        return () => (end ?? (end = DateTime.Now.AddMilliseconds(ms))) <= DateTime.Now;
    }

    /// <summary>
    /// The keyboard board's key frames for key 1-24, every tick for ms, then the release.
    /// </summary>
    private Func<bool> Hold(byte key, int ms)
    {
        // keyOfBit[b] is the key number carried by bit b within each group of eight keys.
        byte[] keyOfBit = { 1, 2, 3, 4, 8, 7, 6, 5 };
        byte[] frame = { 35, (byte)'K', 8, 0, 0, 0, 0, 0 };
        // Key 13 goes into byte 4, and key 5 of its group is at index 7 of keyOfBit, giving 0x80.
        // Key 1 goes into byte 3 as 0x01.
        frame[3 + (key - 1) / 8] = (byte)(1 << Array.IndexOf(keyOfBit, (byte)((key - 1) % 8 + 1)));
        DateTime? end = null;
        return () =>
        {
            bool released = (end ?? (end = DateTime.Now.AddMilliseconds(ms))) <= DateTime.Now;
            // Sends the pressed frame on every tick until ms have passed, then one all-zero
            // release frame, and the step ends.
            touchLine.Send(UserScreenTests.WithChecksum(released ? new byte[] { 35, (byte)'K', 8, 0, 0, 0, 0, 0 } : (byte[])frame.Clone()));
            return released;
        };
    }

    private static string Shown(string control)
    {
        return Globals.formDescaling.Controls[control].Text;
    }

    private static string TimeShown()
    {
        Control time = Globals.formDescaling.Controls["TimeRemain"];
        // Null when the time line is hidden, as for a step with seconds 0xFFFF.
        return time.Visible ? time.Text : null;
    }

    private static string Title(int step, int steps)
    {
        return Globals.getLocale().msg(eMsgDescaling.DESCALING_TITLE) + " " + step + " / " + steps;
    }

    private static string Time(string mss)
    {
        return Globals.getLocale().msg(eMsgDescaling.DESCALING_TIME_REMAIN) + " " + mss;
    }

    private static string Button(int key, eMsgDescalingBtn what)
    {
        return Globals.getLocale().msg(eMsgDescalingBtn.DESCALING_BUTTON_PRESS) + " " + key + ": " + Globals.getLocale().msg(what);
    }

    // ---- the board ----

    private static byte[] Step(byte step, byte steps, byte message, int seconds, byte button1, byte button2)
    {
        // Seconds go in high byte first: 300 becomes 0x01, 0x2C.
        return new byte[] { step, steps, message, (byte)(seconds >> 8), (byte)seconds, button1, button2 };
    }

    private void Ticks(int n)
    {
        TestMachine.Ticks(n, Tick);
    }

    private bool TickUntil(Func<bool> done)
    {
        return TestMachine.TickUntil(done, 100, Tick);
    }

    private void Tick()
    {
        UserScreenTests.TickCom(com, cpuLine, touchLine, Reply);
    }

    private byte[] Reply(byte[] frame)
    {
        // With no descaling data, X replies carry seven zero bytes.
        byte[] data = descaling ?? new byte[7];
        switch ((char)frame[1])
        {
            case 'R':
                {
                    // 42 bytes with the 'S' block, 34 without it.
                    byte[] r = new byte[descaling == null ? 34 : 42];
                    r[0] = 42;
                    r[1] = (byte)r.Length;
                    r[2] = boardState;
                    r[9] = 1;
                    r[12] = 100;
                    r[13] = 100;
                    if (descaling != null)
                    {
                        // The marker 'S' with 3 in bytes 32..33, then the seven step bytes in
                        // 34..40.
                        r[32] = (byte)'S';
                        r[33] = 3;
                        Array.Copy(descaling, 0, r, 34, 7);
                    }
                    return UserScreenTests.WithChecksum(r);
                }
            case 'X':
                {
                    xFrames.Add(frame);
                    bool refused = xRefusals > 0;
                    // Each refusal uses up one of the count.
                    xRefusals -= refused ? 1 : 0;
                    // Byte 4 of the X frame is the button; 0 and refused frames do not reach
                    // onButton.
                    if (!refused && frame[4] != 0)
                    {
                        onButton(frame[4]);
                    }
                    byte[] x = new byte[12];
                    x[0] = 42;
                    x[1] = 12;
                    x[2] = (byte)'X';
                    // Byte 3 holds 0 for a refusal or Globals.SUCCESS for an accepted button.
                    x[3] = refused ? (byte)0 : Globals.SUCCESS;
                    // The current step data is echoed in bytes 4..10.
                    Array.Copy(data, 0, x, 4, 7);
                    return UserScreenTests.WithChecksum(x);
                }
            default:
                // Any other frame gets a 6-byte 'Y' reply echoing its byte 3.
                return UserScreenTests.WithChecksum(new byte[] { 42, 6, (byte)'Y', frame[3], 0, 0 });
        }
    }
}
