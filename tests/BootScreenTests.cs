using System;
using System.Collections.Generic;
using System.IO;
using galneTra;
using Xunit;

/// <summary>
/// The boot screen against a machine and a pen drive made in a temporary folder.
/// </summary>
public class BootScreenTests : IDisposable
{
    /// <summary>
    /// A one-selection settings file, used both as pen-drive content and to compare against the
    /// installed copy byte for byte.
    /// </summary>
    private const string SETTINGS =
        "<?xml version=\"1.0\"?>\r\n<quaradexVMCSettings>\r\n<VMCGen>NumSelections=1;</VMCGen>\r\n" +
        "<VMCSel>ST=1;FN=\"Espresso\";</VMCSel>\r\n</quaradexVMCSettings>\r\n";

    /// <summary>
    /// Each test instance gets its own folder under the temp path, so tests never share a machine;
    /// Dispose removes it through TearDown.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "boot" + Guid.NewGuid().ToString("N"));
    private readonly string usb;
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    private VMCcom com;

    public BootScreenTests()
    {
        usb = Path.Combine(root, "USB");
        Directory.CreateDirectory(usb);
        // The folders live in shared Globals state, so each test points them into its own root
        // before anything loads.
        Directories dirs = Globals.getDirectories();
        dirs.parentRoot = root;
        dirs.dataFileDirectoryPath = Path.Combine(root, "calvivelData");
        dirs.dataAuditDirectoryPath = Path.Combine(root, "calvivelDataAudit");
        dirs.EWF_FilePhase2 = Path.Combine(root, "EWF02.txt");
        // Set in every constructor, because a test may move the pen drive elsewhere (see the
        // absent folder below).
        Form00Boot.FolderPenDrive = usb;
    }

    public void Dispose()
    {
        TestMachine.TearDown(com, cpuLine, touchLine, root);
    }

    [Fact]
    public void CheckUSBForUpdatesCountsWhatThereIsToInstall()
    {
        Directory.CreateDirectory(Path.Combine(usb, "calvivelGUI"));
        // A GUI folder with no files in it counts as nothing to install.
        Assert.Equal(0, Form00Boot.CheckUSBForUpdates());

        File.WriteAllText(Path.Combine(usb, "calvivelGUI", "pageStandby01.html"), "<html></html>");
        File.WriteAllText(Path.Combine(usb, "machine.da2"), SETTINGS);
        // One GUI page and one settings file together count 2.
        Assert.Equal(2, Form00Boot.CheckUSBForUpdates());

        Form00Boot.FolderPenDrive = Path.Combine(root, "absent");
        // A pen-drive folder that does not exist gives 0, not an exception.
        Assert.Equal(0, Form00Boot.CheckUSBForUpdates());
    }

    [Fact]
    public void BootScreenInstallsASettingsFileAndLoadsIt()
    {
        File.WriteAllText(Path.Combine(usb, "machine.da2"), SETTINGS);
        Globals.init();
        // Nothing is installed yet, so the load has failed.
        Assert.NotEqual(0, Globals.getVMCDataFile().getLastLoadErrorCode());

        using (Form00Boot boot = new Form00Boot())
        {
            Assert.Equal(eFormRetCode.NONE, boot.installTicked());
        }

        Assert.Equal(0, Globals.getVMCDataFile().getLastLoadErrorCode());
        Assert.Equal(SETTINGS, File.ReadAllText(Globals.getVMCDataFile().getCurrentDa2FilePathAndName()));
        // After the install the same pen drive counts nothing left to install.
        Assert.Equal(0, Form00Boot.CheckUSBForUpdates());

        // Audit records of code 19 (WriteReadFile): the file written, then read.
        byte[] log = File.ReadAllBytes(Globals.getVMCDataAudit().FileNameDAEventLog1);
        List<byte> types = new List<byte>();
        // Records are 16 bytes long, with the code in byte 0 and the file type in byte 7; `i + 16
        // <= Length` skips a trailing partial record.
        for (int i = 0; i + 16 <= log.Length; i += 16)
        {
            if (log[i] == 19)
                types.Add(log[i + 7]);
        }
        Assert.Equal(new byte[] { VMCdataAudit.WriteReadFileType_WriteConfigurationFile, VMCdataAudit.WriteReadFileType_ReadConfigurationfile }, types);
    }

    [Fact]
    public void ASettingsFileInstalledOverLoadedOnesReachesTheBoardThroughTheStartScreen()
    {
        UserScreenTests.InitMachine(root, TestMachine.Shipped());
        com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        List<byte[]> sent = new List<byte[]>();
        Action tick = () => UserScreenTests.TickCom(com, cpuLine, touchLine, f =>
        {
            sent.Add(f);
            return StartupTests.Board(f, (byte)eVMCState.Disponibile);
        });
        // As Form00Main shows the boot screen: the exchange runs with the old settings.
        com.RequestInitialParameter = 1;
        Assert.True(TestMachine.TickUntil(() => com.RequestInitialParameter == 7 && Globals.getVMCStatus().isVMCReady(), 40, tick));

        File.WriteAllText(Path.Combine(usb, "NEW.da2"), TestMachine.Shipped("FN=\"Coffee\";DN=\"Coffee\";P1=50;", "FN=\"Espresso\";DN=\"Espresso\";P1=75;"));
        using (Form00Boot boot = new Form00Boot())
        {
            Assert.Equal(eFormRetCode.NONE, boot.installTicked());
        }
        // Only frames sent after the install count towards the checks below.
        sent.Clear();

        using (Form01Start start = new Form01Start(0))
        {
            System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)TestMachine.Field(start, "myTimer");
            // Runs up to 80 rounds until the start screen disables its own timer, giving com 3
            // ticks per screen tick to exchange frames.
            Assert.True(TestMachine.TickUntil(() => !timer.Enabled, 80, () =>
            {
                TestMachine.Call(start, "myTimerTick", null, null);
                TestMachine.Ticks(3, tick);
            }));
        }

        // 75 is Espresso's new P1. It proves the newly installed settings reached the board rather
        // than the loaded ones.
        Assert.Contains(sent, f => f[1] == 'p' && BitConverter.ToUInt16(f, 62) == 75);
        Assert.Contains(sent, f => f[1] == 'N' && System.Text.Encoding.ASCII.GetString(f).Contains("Espresso"));
    }
}
