/*
 * Loads, edits and saves the settings file through VMCdataFile, then reloads it to check what
 * survives. It also checks the unit arithmetic of durations, ignition parameters and conversion
 * factors. The constructor points the shared Directories into a per-test folder and builds a
 * machine from the shipped file, and the tests work on the data file Globals then holds. Globals
 * is shared by the whole program, which is why the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using galneTra;
using Xunit;

// Globals holds the program's one settings file and folders, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The settings file (src/calvivelData/VMC.da2) through the program's own load and save, in a
/// machine laid out in a temporary folder, and the unit rules of its data model.
/// </summary>
public class SettingsFileTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "da2" + Guid.NewGuid().ToString("N"));
    private readonly VMCdataFile df;

    public SettingsFileTests()
    {
        // These paths are set on the one Directories object before InitMachine, so the machine's
        // files land under root.
        Directories dirs = Globals.getDirectories();
        dirs.msgFileDirectoryPath = Path.Combine(root, "calvivelMessages");
        dirs.EWF_FilePhase2 = Path.Combine(root, "EWF02.txt");
        UserScreenTests.InitMachine(root, TestMachine.Shipped());
        df = Globals.getVMCDataFile();
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    internal static string priv_shippedSettingsFile([CallerFilePath] string thisFile = "")
    {
        // CallerFilePath gives this source file's path at compile time. The shipped file is
        // therefore found relative to the source tree, which must be present when the tests run.
        return Path.Combine(Path.GetDirectoryName(thisFile), "..", "src", "calvivelData", "VMC.da2");
    }

    [Fact]
    public void EditedSettingsSurviveSaveAndLoad()
    {
        // These checks confirm the shipped file loaded as expected before anything is edited.
        Assert.Equal(4, df.VMCGen.NumSelections);
        Assert.Equal("Chocolate", df.VMCSelections[2].SelFriendlyName);
        Assert.Equal(1, df.VMCAdv.InstallationFlag);

        // As the programming menu does: a price, a general value, an ignition added to "Hot Water".
        df.VMCSelections[0].Prices[0] = 55;
        df.VMCAdv.TemperatureSoluble = 90;
        VMCdataFile.VMCSelectionType water = df.VMCSelections[3];
        // Passing the current count as the position appends the new ignition after the last one.
        water.addIgnitionAtPos(water.NumAccensioni);
        water.DeviceID[1] = 62;
        VMCdataFile.SelDuration duration = new VMCdataFile.SelDuration();
        duration.setTimeSec(4.5m);
        water.internal_setIgnitionDuration(1, duration);
        water.getIgnitionParam1(1).setRaw(15);
        // save returns 0 on success. A fresh VMCdataFile then reads the file back from disk,
        // independent of df.
        Assert.Equal(0, df.save());

        VMCdataFile back = new VMCdataFile();
        Assert.Equal(0, back.loadFirstDA2FromCalvivelDataFolder(VMCdataFile.eReadOption.full));
        // After a save, the former file is also present as VMC.old.
        Assert.True(File.Exists(Path.Combine(Globals.getDirectories().dataFileDirectoryPath, "VMC.old")));
        Assert.Equal(55, back.VMCSelections[0].Prices[0]);
        Assert.Equal(90, back.VMCAdv.TemperatureSoluble);
        Assert.Equal(2, back.VMCSelections[3].NumAccensioni);
        Assert.Equal(new byte[] { 32, 62 }, new[] { back.VMCSelections[3].DeviceID[0], back.VMCSelections[3].DeviceID[1] });
        Assert.Equal(45, back.VMCSelections[3].getIgnitionDuration(1).viewAs_dsec());
        Assert.Equal(15, back.VMCSelections[3].getIgnitionParam1(1).viewAs_raw());

        // Untouched values come back as the shipped file has them.
        Assert.Equal(70, back.VMCSelections[2].Prices[0]);
        // Product factors are stored in tenths of a gram per 10 s, so 150 means 15.0 g.
        Assert.Equal(150, back.VMCGen.getConversionFactorP(0).internal_get());
        Assert.Equal(130, back.VMCGen.getSingleConversionFactorVH(eValveSpeed.fast, 1).internal_get_ml_sec_per_10());
        Assert.Equal(978, back.VMCPay.CurrencySymbol);
        Assert.Equal(2, back.ProductMixerCombination[2]);
    }

    [Fact]
    public void AColdValveFactorIsLoadedAndSaved()
    {
        UserScreenTests.InitMachine(root, TestMachine.Shipped("NC=0;", "NC=1;", "H2_slow=75;", "H2_slow=75;C1=50;"));
        Assert.Equal(50, Globals.getVMCDataFile().VMCGen.ConvFactor_ValveC[0]);

        Assert.Equal(0, Globals.getVMCDataFile().save());
        Assert.Equal(50, TestMachine.Reloaded().VMCGen.ConvFactor_ValveC[0]);
    }

    [Fact]
    public void ProductFactorIsGramsIn10SecondsAndKeepsRecipeGrams()
    {
        // Coffee: 15.0 g in 10 s, its ignition in "Coffee" runs 2.0 s, so 3.0 g.
        Assert.Equal(15.0m, df.VMCGen.getConversionFactorP(0).calcQuantitaInGrammiProdotta_time_sec(10m));
        // 20 tenths of a second is 2 s, and 15.0 g per 10 s over 2 s gives 3.0 g.
        Assert.Equal(3.0m, df.VMCGen.getConversionFactorP(0).calcQuantitaInGrammiProdotta_time_dsec(20));

        // Calibrated at 30.0 g in 10 s, the same 3.0 g take 1.0 s.
        VMCdataFile.ConvFactorP[] factors = df.getListaFattoriDiConversioneProd();
        factors[0] = df.VMCGen.calcConversionFactorProd(30m, 10m);
        // 30.0 g in 10 s is stored as 300 tenths.
        Assert.Equal(300, factors[0].internal_get());
        // Applying the factors recalculates every recipe time so the grams stay the same. Coffee's
        // 3.0 g at 30.0 g per 10 s now takes 1.0 s, which is 10 tenths.
        df.impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(factors, df.getListaFattoriDiConversioneValveH());

        // The factor object in the array becomes the live one itself.
        Assert.Same(factors[0], df.VMCGen.getConversionFactorP(0));
        Assert.Equal(10, df.VMCSelections[0].getIgnitionDuration(0).viewAs_dsec());
        Assert.Equal(10, df.calcTimeNeededToEmitGrammi(factors[0], 3.0m));
    }

    [Fact]
    public void ValveFactorIsMillilitresIn10SecondsPerSpeed()
    {
        // Hot valve 1 at normal speed (param1 11): 100 ml in 10 s; "Coffee" runs it 6.0 s.
        Assert.Equal(eValveSpeed.normal, df.VMCSelections[0].getIgnitionParam1(1).viewAs_valveSpeed());
        Assert.Equal(60m, df.VMCGen.getSingleConversionFactorVH(eValveSpeed.normal, 0).calcQuantitaInMlProdotta_time_dsec(60));

        // Only the normal-speed factor of valve 1 changes, to 200 ml in 10 s: 60 ml take 3.0 s.
        VMCdataFile.ConvFactorVH[] valves = df.getListaFattoriDiConversioneValveH();
        valves[0].setSingleFactor(eValveSpeed.normal, df.VMCGen.calcSingleConversionFactorVH(200m, 10m));
        // Changing the listed valve factor leaves VMCGen at 100 until the list is applied.
        Assert.Equal(100, df.VMCGen.getSingleConversionFactorVH(eValveSpeed.normal, 0).internal_get_ml_sec_per_10());
        df.impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(df.getListaFattoriDiConversioneProd(), valves);

        Assert.Equal(200, df.VMCGen.getSingleConversionFactorVH(eValveSpeed.normal, 0).internal_get_ml_sec_per_10());
        // Only the normal-speed factor of valve 1 was changed, so the slow factor stays at 75.
        Assert.Equal(75, df.VMCGen.getSingleConversionFactorVH(eValveSpeed.slow, 0).internal_get_ml_sec_per_10());
        // 60 ml at 200 ml per 10 s takes 3.0 s, which is 30 tenths.
        Assert.Equal(30, df.VMCSelections[0].getIgnitionDuration(1).viewAs_dsec());
        Assert.Equal(80, df.VMCSelections[2].getIgnitionDuration(1).viewAs_dsec());
    }

    [Fact]
    public void DurationsAndParam1AreTenthsOfASecond()
    {
        VMCdataFile.SelDuration duration = new VMCdataFile.SelDuration();
        // 12.34 s becomes 123 tenths, so the value is reported as 12.3 s.
        duration.setTimeSec(12.34m);
        Assert.Equal(123, duration.viewAs_dsec());
        Assert.Equal(12.3m, duration.viewAs_sec());

        VMCdataFile.SelParam1 param1 = new VMCdataFile.SelParam1();
        param1.setTimeSec(2.5m);
        Assert.Equal(25, param1.viewAs_raw());
        param1.setTimeDSec(400);
        // 400 tenths saturates at 255, the largest byte value, instead of wrapping to 144.
        Assert.Equal(255, param1.viewAs_dsec());
        param1.setRaw(8);
        // Raw 8 reads as slow speed and raw 15 as fast.
        Assert.Equal(eValveSpeed.slow, param1.viewAs_valveSpeed());
        param1.setRaw(15);
        Assert.Equal(eValveSpeed.fast, param1.viewAs_valveSpeed());
    }

    [Fact]
    public void IgnitionsAreAddedAndRemovedWithinTheLimit()
    {
        VMCdataFile.VMCSelectionType coffee = df.VMCSelections[0];
        // Inserting at position 0 shifts the existing ignitions up one place. Devices 1, 31, 61
        // move to 1 to 3, and Coffee's former first duration, 2.0 s, is now at index 1.
        coffee.addIgnitionAtPos(0);
        Assert.Equal(4, coffee.NumAccensioni);
        Assert.Equal(new byte[] { 0, 1, 31, 61 }, new[] { coffee.DeviceID[0], coffee.DeviceID[1], coffee.DeviceID[2], coffee.DeviceID[3] });
        Assert.Equal(20, coffee.getIgnitionDuration(1).viewAs_dsec());

        for (int i = 0; i < 20; i++)
            coffee.addIgnitionAtPos(99);
        // Positions past the end append, and the count stops at 13, so only 9 of these 20
        // additions are kept.
        Assert.Equal(13, coffee.NumAccensioni);

        coffee.removeIgnitionAtPos(0);
        Assert.Equal(12, coffee.NumAccensioni);
        // Removing the first ignition shifts the others down one place.
        Assert.Equal(1, coffee.DeviceID[0]);
        // A position equal to the count still removes one ignition.
        coffee.removeIgnitionAtPos(coffee.NumAccensioni);
        Assert.Equal(11, coffee.NumAccensioni);

        for (int i = 0; i < 20; i++)
            coffee.removeIgnitionAtPos(0);
        // Removing from an empty list stays at zero.
        Assert.Equal(0, coffee.NumAccensioni);
    }
}
