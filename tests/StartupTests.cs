using System;
using System.Collections.Generic;
using System.IO;
using galneTra;
using Xunit;

/// <summary>
/// The start-up exchange (P, p, a, B, Z 0x03, N per selection, then R) through VMCcom and
/// VMCstatus on the board's replies; VMCcom runs on UserScreenTests' loopback lines.
/// </summary>
public class StartupTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "startup" + Guid.NewGuid().ToString("N"));
    private readonly UserScreenTests.Line cpuLine = new UserScreenTests.Line();
    private readonly UserScreenTests.Line touchLine = new UserScreenTests.Line();
    private readonly List<char> commands = new List<char>();
    private readonly List<byte> selNames = new List<byte>();   // N frames' [3]
    private byte boardState = (byte)eVMCState.Disponibile;

    public void Dispose()
    {
        TestMachine.TearDown(Globals.getVMCCom(), cpuLine, touchLine, root);
    }

    [Fact]
    public void TheStartupExchangeReachesSevenWithTheBoardsDateAndVersions()
    {
        UserScreenTests.InitMachine(root);
        VMCcom com = UserScreenTests.NewComOnLines(cpuLine, touchLine);
        com.RequestInitialParameter = 1;

        for (int i = 0; i < 40 && com.RequestInitialParameter != 7; i++)
        {
            UserScreenTests.TickCom(com, cpuLine, touchLine, Record);
        }

        Assert.Equal(7, com.RequestInitialParameter);
        Assert.Equal("PpaBZNN", new string(commands.FindAll(c => c != 'R' && c != 'F').ToArray()));
        Assert.True(Globals.getVMCStatus().LastSetDateFlag);
        Assert.Equal("1A", Globals.getVMCStatus().VersionModuleCPU);
        Assert.Equal("2B", Globals.getVMCStatus().VersionModulePow);
        Assert.Equal("CPU 7", Globals.getVMCStatus().CPUVersionModules);

        boardState = (byte)eVMCState.EnergySaving;
        for (int i = 0; i < 12 && Globals.getVMCStatus().VMCstate != eVMCState.EnergySaving; i++)
        {
            UserScreenTests.TickCom(com, cpuLine, touchLine, Record);
        }
        Assert.Equal(eVMCState.EnergySaving, Globals.getVMCStatus().VMCstate);
        // The N frames: each selection's name, then 0, the end of the list.
        Assert.Equal(new byte[] { 1, 2, 0 }, selNames);
    }

    private byte[] Record(byte[] frame)
    {
        commands.Add((char)frame[1]);
        if (frame[1] == 'N')
        {
            selNames.Add(frame[3]);
        }
        return Board(frame, boardState);
    }

    /// <summary>
    /// The board's reply to frame, reporting the state boardState.
    /// </summary>
    internal static byte[] Board(byte[] frame, byte boardState)
    {
        switch ((char)frame[1])
        {
            case 'P':
                // 'Y', the board's clock (26-12-14 10:20:30), then the CPU and power versions.
                return UserScreenTests.WithChecksum(new byte[] { 42, 22, (byte)'Y', 26, 12, 14, 10, 20, 30, 0, 0, 0, 0, 1, (byte)'A', 2, (byte)'B', 0, 0, 0, 0, 0 });
            case 'B':
                return UserScreenTests.WithChecksum(new byte[] { 42, 10, (byte)'Y', 0, (byte)'C', (byte)'P', (byte)'U', (byte)' ', (byte)'7', 0 });
            case 'Z':
                return new byte[0];   // its reply is not waited for
            case 'R':
                byte[] r = new byte[34];
                r[0] = 42;
                r[1] = 34;
                r[2] = boardState;
                r[12] = 100;
                r[13] = 100;
                return UserScreenTests.WithChecksum(r);
            default:
                return UserScreenTests.WithChecksum(new byte[] { 42, 4, (byte)'Y', 0 });
        }
    }
}
