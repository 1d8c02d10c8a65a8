/*
 * Walks a TdasRackStandIn through setup, arming, start, trigger and download, and checks the
 * QueryArmStatus state and flags after each step. LoadSetup writes one module's recording setup at
 * 4000 samples per second, with 0.1 s before the trigger and 0.5 s after it. ArmStatus queries the
 * rack and asserts the expected state. The tests rely on the order of commands: after ARMOFF a
 * trigger is refused, recorded data appears only after a trigger, and a download before any
 * recording times out.
 */
using System;
using System.Linq;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.StandIn;
using Xunit;

namespace DASLib.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// 4000 × 0.1 = 400 pre-trigger samples and 4000 × 0.5 = 2000 post-trigger samples, 2400
        /// per channel in all.
        /// </summary>
        static void LoadSetup(TdasRackStandIn rack, int module, SetupDASLoad.TriggerTypes trigger)
        {
            new SetupDASLoad(rack)
            {
                ModuleIndex = module, SampleRate = 4000, PreTriggerSeconds = 0.1, PostTriggerSeconds = 0.5, TriggerType = trigger,
                TestId = "RUN 9", TestConfig = "download"
            }.SyncExecute();
        }

        /// <summary>
        /// Returns the status so callers can check flags beyond the state.
        /// </summary>
        static QueryArmStatus ArmStatus(TdasRackStandIn rack, QueryArmStatus.ARMStatus expected)
        {
            var status = new QueryArmStatus(rack);
            status.SyncExecute();
            Assert.Equal(expected, status.Status);
            return status;
        }

        [Fact]
        public void ArmsStartsAndTriggersTheRack()
        {
            using var culture = CommaCulture.Use();
            var rack = new TdasRackStandIn("RK-7", 2);
            LoadSetup(rack, 0, SetupDASLoad.TriggerTypes.LV);
            LoadSetup(rack, 1, SetupDASLoad.TriggerTypes.HW);
            var idle = ArmStatus(rack, QueryArmStatus.ARMStatus.OFF);
            // Module 0 has a level trigger, so LevelTrigger is already set while idle and every
            // other flag is clear.
            Assert.False(idle.StartRecord || idle.HardwareTrigger || idle.LowPower || idle.ModuleFault || idle.RackFault);
            Assert.True(idle.LevelTrigger);

            var armSetup = new ArmSetupLoad(rack)
            {
                ArmMode = ArmSetupLoad.ArmModes.WAIT, RackArmMode = ArmSetupLoad.RackArmModes.SYS, SampleRate = 4000, PostTriggerSeconds = 0.5, PostADWait = 2
            };
            armSetup.SyncExecute();
            Assert.Equal("SETUP LOAD WAIT SYS 4000 0.5 2", armSetup.ResponseData);

            // RecordingTime 0.6 is the 0.1 s pre-trigger time plus the 0.5 s post-trigger time.
            new RackFlashClear(rack) { SampleRate = 4000, RecordingTime = 0.6 }.SyncExecute();
            var flash = new QueryFlashClear(rack);
            flash.SyncExecute();
            Assert.True(flash.Done);

            new RackArm(rack) { ArmState = RackArm.ArmStates.NOW }.SyncExecute();
            ArmStatus(rack, QueryArmStatus.ARMStatus.ARMED);
            new RackArm(rack) { ArmState = RackArm.ArmStates.OFF }.SyncExecute();
            ArmStatus(rack, QueryArmStatus.ARMStatus.OFF);
            // Arming a single module is enough to bring the rack status back to ARMED.
            new ModuleArm(rack) { ModuleIndex = 1 }.SyncExecute();
            ArmStatus(rack, QueryArmStatus.ARMStatus.ARMED);

            new RackStartCommand(rack).SyncExecute();
            Assert.True(ArmStatus(rack, QueryArmStatus.ARMStatus.REC).StartRecord);
            // Lowering module 0's power, faulting module 1 and faulting the rack before the
            // trigger leaves every status flag set in the DONE state.
            rack.Modules[0].InputPower = 9.5;
            rack.Modules[1].Fault = true;
            rack.RackFault = true;
            new RackTriggerCommand(rack).SyncExecute();
            var done = ArmStatus(rack, QueryArmStatus.ARMStatus.DONE);
            Assert.True(done.StartRecord && done.HardwareTrigger && done.LowPower && done.ModuleFault && done.RackFault && done.LevelTrigger);

            // The RF arm state clears only the rack fault, and the state stays DONE.
            new RackArm(rack) { ArmState = RackArm.ArmStates.RF }.SyncExecute();
            Assert.False(ArmStatus(rack, QueryArmStatus.ARMStatus.DONE).RackFault);
            new ARMOFF(rack).SyncExecute();
            ArmStatus(rack, QueryArmStatus.ARMStatus.OFF);

            // After ARMOFF, module 0 reports N for data available, and a trigger is refused.
            var unarmed = new QueryDataAvailable(rack) { ModuleIndex = 0 };
            unarmed.SyncExecute();
            Assert.Equal("N", unarmed.ResponseData);
            Assert.ThrowsAny<Exception>(() => new RackTriggerCommand(rack).SyncExecute());
        }

        [Fact]
        public void DownloadsTheRecordedSamples()
        {
            var rack = new TdasRackStandIn("RK-8", 2);
            LoadSetup(rack, 0, SetupDASLoad.TriggerTypes.HW);
            // Arming with the default ArmState and then triggering at once records module 0's
            // setup.
            new RackArm(rack).SyncExecute();
            new RackTriggerCommand(rack).SyncExecute();

            var available = new QueryDataAvailable(rack) { ModuleIndex = 0 };
            available.SyncExecute();
            Assert.False(available.IsDownloaded);
            Assert.Equal(new[] { "RUN 9" }, available.eventCodes);
            Assert.Equal(400, available.PreTriggerSamples);
            Assert.Equal(2000, available.PostTriggerSamples);
            var memory = new QueryMemoryCommand(rack) { ModuleIndex = 0 };
            memory.SyncExecute();
            // Worked: 2 × 8 × 2400 = 38,400 bytes are taken, and 0.9 × (67,108,864 − 38,400) =
            // 60,363,417.6 rounds to 60,363,418.
            Assert.Equal((ulong)Math.Round(0.9 * (64 * 1024 * 1024 - 2 * 8 * 2400)), memory.AvailableRamBytes);

            // Points 100 to 1299 include both ends, so 1200 samples at two bytes each give the
            // 2400 expected bytes.
            var download = new Download(rack) { ModuleIndex = 0, ChannelIndex = 5, FirstPoint = 100, LastPoint = 1299 };
            download.SyncExecute();
            Assert.Equal(2400, download.GetExpectedBytes());
            Assert.Equal(Enumerable.Range(100, 1200).Select(p => TdasRackStandIn.Signal(0, 5, p)), download.GetData());

            var modules = new QueryModules(rack);
            modules.SyncExecute();
            // Recorded data stays DATA_NOT_DOWNLOADED until ClearDataAvailable marks it; module 1
            // never had a setup and reports NO_DATA.
            Assert.Equal(QueryModules.DownloadStatus.DATA_NOT_DOWNLOADED, modules.DownloadData[0]);
            new ClearDataAvailable(rack) { ModuleIndex = 0 }.SyncExecute();
            var cleared = new QueryDataAvailable(rack) { ModuleIndex = 0 };
            cleared.SyncExecute();
            Assert.True(cleared.IsDownloaded);
            var after = new QueryModules(rack);
            after.SyncExecute();
            Assert.Equal(new[] { QueryModules.DownloadStatus.DATA_ALREADY_DOWNLOADED, QueryModules.DownloadStatus.NO_DATA }, after.DownloadData);
        }

        [Fact]
        public void DownloadBeforeRecordingTimesOut()
        {
            // Nothing has been recorded, so the download ends in TimeoutException; 300 is passed
            // as the constructor's second argument.
            var download = new Download(new TdasRackStandIn("RK-9", 1), 300) { ModuleIndex = 0, ChannelIndex = 0, FirstPoint = 0, LastPoint = 9 };
            Assert.Throws<TimeoutException>(() => download.SyncExecute());
        }
    }
}
