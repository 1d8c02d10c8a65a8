using System;
using System.Linq;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.StandIn;

// Runs DASLib's commands against the rack stand-in and prints what each returns.
class Program
{
    static void Main()
    {
        // The constructor names the modules TDAS-0042-M0 and TDAS-0042-M1 and gives each one eight
        // sensor IDs.
        var rack = new TdasRackStandIn("TDAS-0042", 2);

        var serial = new QuerySerialNumber(rack);
        // SyncExecute throws TimeoutException when no complete reply arrives within the command's
        // timeout, and nothing here catches it.
        serial.SyncExecute();
        Console.WriteLine("Rack serial: " + serial.SerialNumber);

        var modules = new QueryModules(rack);
        modules.SyncExecute();
        // The module results are parallel arrays, all read with the same index i.
        for (int i = 0; i < modules.ModuleIndices.Length; i++)
        {
            Console.WriteLine("Module {0}: serial {1}, {2}, input power {3} V, firmware {4}", modules.ModuleIndices[i],
                modules.SerialNumbers[i], modules.DownloadData[i], modules.ModuleInputPowers[i], modules.FirmwareVersions[i]);
        }

        var memory = new QueryMemoryCommand(rack) { ModuleIndex = 0 };
        memory.SyncExecute();
        Console.WriteLine("Module 0 memory: {0} bytes, {1} available", memory.TotalRamBytes, memory.AvailableRamBytes);

        var aaf = new QueryAAFMax(rack) { ModuleIndex = 0 };
        aaf.SyncExecute();
        Console.WriteLine("Module 0 AAF maximum: {0} Hz", aaf.AAFMax);

        new SetupClear(rack) { ModuleIndex = 0 }.SyncExecute();
        new SetupDASLoad(rack)
        {
            ModuleIndex = 0, ArmMode = SetupDASLoad.ARMMode.TAPE, SampleRate = 10000, HardwareAAFilter = 3000,
            PreTriggerSeconds = 0.05, PostTriggerSeconds = 0.2, TriggerType = SetupDASLoad.TriggerTypes.LV,
            TriggerChannel = 1, TriggerLevelADC = 500, TestId = "DEMO 1", TestConfig = "example sled test"
        }.SyncExecute();
        var setup = new SetupDASRead(rack) { ModuleIndex = 0 };
        setup.SyncExecute();
        Console.WriteLine("Module 0 DAS setup: {0} at {1} Hz, AAF {2} Hz, {3} s pre, {4} s post, {5} trigger on channel {6} at {7}, test {8} ({9})",
            setup.ArmMode, setup.ActualSampleRate, setup.HardwareFilter, setup.PreTriggerTimeInSeconds, setup.PostTriggerTimeInSeconds,
            setup.TriggerType, setup.TriggerChannel, setup.TriggerLevelADC, setup.TestID, setup.TestConfig);

        new RackArm(rack) { ArmState = RackArm.ArmStates.NOW }.SyncExecute();
        // The status is printed once after arming and again after the trigger, so the two states
        // can be compared.
        PrintArmStatus(rack);
        new RackTriggerCommand(rack).SyncExecute();
        PrintArmStatus(rack);

        var available = new QueryDataAvailable(rack) { ModuleIndex = 0 };
        available.SyncExecute();
        Console.WriteLine("Module 0 data: event {0}, {1} pre-trigger and {2} post-trigger samples, downloaded: {3}",
            available.eventCodes[0], available.PreTriggerSamples, available.PostTriggerSamples, available.IsDownloaded);

        // Points are zero-based and inclusive, so the last point is one less than the total; 10000
        // Hz over 0.05 s and 0.2 s would give 500 and 2000 samples, making it 2499.
        var download = new Download(rack) { ModuleIndex = 0, ChannelIndex = 1, FirstPoint = 0, LastPoint = available.PreTriggerSamples + available.PostTriggerSamples - 1 };
        download.SyncExecute();
        short[] samples = download.GetData();
        // Each short sample is two bytes, so 2 * samples.Length compares directly with
        // GetExpectedBytes.
        Console.WriteLine("Channel 1: {0} of {1} bytes, first samples {2}", 2 * samples.Length, download.GetExpectedBytes(), string.Join(" ", samples.Take(5)));

        new ClearDataAvailable(rack) { ModuleIndex = 0 }.SyncExecute();
        // A fresh query object reads the state after the clear instead of reusing the earlier
        // results in available.
        var cleared = new QueryDataAvailable(rack) { ModuleIndex = 0 };
        cleared.SyncExecute();
        Console.WriteLine("Module 0 downloaded: " + cleared.IsDownloaded);
    }

    static void PrintArmStatus(TdasRackStandIn rack)
    {
        var status = new QueryArmStatus(rack);
        status.SyncExecute();
        Console.WriteLine("Arm status: {0}, start record {1}, trigger {2}", status.Status, status.StartRecord, status.HardwareTrigger);
    }
}
