/*
 * Feeds FormDebugCOM the byte frames a serial exchange would pass to add_COMM_Msg, then checks the
 * text its boxes show. Each test sends a '#' request and then the '*' reply, and the reply is
 * decoded by that request's command. Status replies to 'R' go to textBox2, and the other frames go
 * to textBox1. The constructor builds a throwaway machine from SETTINGS before creating the form,
 * and Dispose deletes it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using galneTra;
using Xunit;

/// <summary>
/// FormDebugCOM decoding frames as VMCcom hands them over (add_COMM_Msg): the GPU's '#' frame,
/// then the board's '*' reply, which is decoded by the command that went before it.
/// </summary>
public class DebugWindowTests : IDisposable
{
    private const string SETTINGS =
        "<?xml version=\"1.0\"?>\r\n<quaradexVMCSettings>\r\n" +
        "<VMCGen>FV=2;NP=1;NS=1;PN1=\"Coffee\";</VMCGen>\r\n" +
        "<VMCSel>ST=0;FN=\"Coffee\";NI=1;<I>X=1;D=0;T=20;V=0;Y=0;Z=0;</I></VMCSel>\r\n" +
        "</quaradexVMCSettings>\r\n";

    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own folder and no two
    /// tests share settings.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "dbg" + Guid.NewGuid().ToString("N"));
    private readonly FormDebugCOM form;

    public DebugWindowTests()
    {
        // The machine must exist before the form is built, so anything the form reads then comes
        // from SETTINGS.
        UserScreenTests.InitMachine(root, SETTINGS);
        form = new FormDebugCOM();
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(root, true);
    }

    private string Shown(string control)
    {
        return form.Controls[control].Text;
    }

    /// <summary>
    /// Appends a one-byte sum of every byte, wrapping modulo 256. Frame(35, 'R', 5, 0) gives 35 82
    /// 5 0 122, and the third byte is the total length, 5.
    /// </summary>
    private static byte[] Frame(params byte[] bytes)
    {
        byte sum = 0;
        byte[] frame = new byte[bytes.Length + 1];
        for (int i = 0; i < bytes.Length; i++)
        {
            frame[i] = bytes[i];
            sum += bytes[i];
        }
        frame[bytes.Length] = sum;
        return frame;
    }

    [Fact]
    public void AStatusReplyGoesToTheStatusHistoryOnceUntilR()
    {
        byte[] request = Frame(35, (byte)'R', 5, 0);
        byte[] reply = new byte[35];
        reply[0] = 42;
        reply[1] = 35;
        reply[2] = (byte)eVMCState.Disponibile;
        reply[3] = 0x12;            // error code
        reply[4] = (byte)'A';       // error type
        reply[5] = 0x10;            // credit 10000, LE
        reply[6] = 0x27;
        reply[14] = 5;              // espresso error
        Globals.getVMCStatus().VMCstate = eVMCState.Disponibile;

        // With the 'R' request first, the reply is read as status and nothing is written to
        // textBox1.
        form.add_COMM_Msg(request, 0, request.Length);
        form.add_COMM_Msg(reply, 0, reply.Length);
        Assert.Equal("DISP 12A cred:10000 esp:5 Key:0\r\n", Shown("textBox2"));
        Assert.Equal("", Shown("textBox1"));

        // The same status again is not repeated; after R it is.
        form.add_COMM_Msg(request, 0, request.Length);
        form.add_COMM_Msg(reply, 0, reply.Length);
        Assert.Equal("DISP 12A cred:10000 esp:5 Key:0\r\n", Shown("textBox2"));

        // PerformClick does nothing on a button whose form was never shown, so Show comes first.
        form.Show();
        ((Button)form.Controls["btnForceStateRefresh"]).PerformClick();
        form.add_COMM_Msg(request, 0, request.Length);
        form.add_COMM_Msg(reply, 0, reply.Length);
        Assert.Equal("DISP 12A cred:10000 esp:5 Key:0\r\nDISP 12A cred:10000 esp:5 Key:0\r\n", Shown("textBox2"));
    }

    [Fact]
    public void AVendFrameShowsItsModeAndIgnitions()
    {
        // S, free vend (VMCstatus.SelectionType 10), flags 0x81, one ignition of product 1:
        // delay 7 + 1*256, duration 5 + 2*256, param1 3, param2 4; then the 5 trailing bytes.
        byte[] vend = Frame(35, (byte)'S', 22, VMCstatus.SelectionTypeFreeVend, 0x81, 0, 0, 1, 0, 1,
                            1, 7, 0x21, 5, 3, 4,
                            0, 0, 0, 0, 0);
        // Five bytes including the checksum, which is the "05" in the expected line.
        byte[] reply = Frame(42, 5, (byte)eVMCState.PreparazioneBevanda, 0);

        form.add_COMM_Msg(vend, 0, vend.Length);
        string text = Shown("textBox1");
        // 16 is the frame's 22 bytes in hex. The byte 0x21 holds the high parts, 1 for the delay
        // and 2 for the duration, giving 263 and 517.
        Assert.StartsWith("GPU: # S 16      0A 81 00 00 01 00 num_acc:01, [mode=freevend][flags:1 00 00 00 1]\r\n" +
                          "    [" + Globals.getVMCDataFile().fromDeviceToProductName(1) + "][dly:263][dur:517][p1:3][p2:4]\r\n", text);

        form.add_COMM_Msg(reply, 0, reply.Length);
        // The checksum is read from the frame, so the expected line follows whatever sum Frame
        // computed.
        Assert.EndsWith("CPU: * 05      03 00 " + reply[4].ToString("X2") + " \r\n", Shown("textBox1"));

        form.Show();
        ((Button)form.Controls["btnCLEAR"]).PerformClick();
        Assert.Equal("", Shown("textBox1"));
    }
}
