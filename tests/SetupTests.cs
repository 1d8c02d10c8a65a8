/*
 * Loads DAS, TOM, channel, digital and squib setups into a TdasRackStandIn, compares the wire text
 * each command sends, reads setups back, and checks which settings are refused. WireText takes row
 * 1 of a command's CommandToString report, the text sent to the rack, with trailing NUL characters
 * removed. Tests that format decimals run under CommaCulture, so wire values such as 2.0 and 12.5
 * show that the text keeps a '.' whatever the culture. Some refusals come from a property setter
 * before anything is sent; others come back as a rack error that SyncExecute raises.
 */
using System;
using System.Collections.Generic;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.StandIn;
using Xunit;

namespace DASLib.Tests
{
    public class SetupTests
    {
        static string WireText(CommandBase command)
        {
            var lines = new List<List<string>>();
            command.CommandToString(ref lines);
            return lines[1][0].TrimEnd('\0');
        }

        [Fact]
        public void LoadsADasSetupAndReadsItBack()
        {
            using var culture = CommaCulture.Use();
            var rack = new TdasRackStandIn("RK-2", 2);
            new SetupClear(rack) { ModuleIndex = 1 }.SyncExecute();
            var load = new SetupDASLoad(rack)
            {
                ModuleIndex = 1, ArmMode = SetupDASLoad.ARMMode.TAPE, SampleRate = 20000, IsDummyArm = true, OutputRate = 10000,
                AAFFilter_Frequency = 3000, PreTriggerSeconds = 0.05, PostTriggerSeconds = 0.25, PostADWaitSeconds = 2.5,
                TriggerType = SetupDASLoad.TriggerTypes.LV, TriggerChannel = 3, TriggerMode = SetupDASLoad.TriggerModes.LT,
                TriggerLevelADC = 1200, TriggerSamples = 4, TestID = "SLED 12", TestConfig = "front sled run"
            };
            load.SyncExecute();
            // IsErrored stays false once the rack has accepted the load.
            Assert.False(load.IsErrored());

            var read = new SetupDASRead(rack) { ModuleIndex = 1 };
            read.SyncExecute();
            Assert.Equal(SetupDASLoad.ARMMode.TAPE, read.ArmMode);
            // IsDummyArm comes back as a negative sample rate: 20000 is loaded and -20000 is read.
            Assert.Equal(-20000, read.ActualSampleRate);
            Assert.Equal(10000, read.OutputRate);
            Assert.Equal(3000f, read.HardwareFilter);
            Assert.Equal(0.05, read.PreTriggerTimeInSeconds);
            Assert.Equal(0.25, read.PostTriggerTimeInSeconds);
            Assert.Equal(2.5, read.PostADWaitTime);
            Assert.Equal(SetupDASLoad.TriggerTypes.LV, read.TriggerType);
            Assert.Equal(3, read.TriggerChannel);
            Assert.Equal(SetupDASLoad.TriggerModes.LT, read.TriggerMode);
            Assert.Equal(1200, read.TriggerLevelADC);
            Assert.Equal(4, read.NumberOfTriggerSamples);
            Assert.Equal("SLED 12", read.TestID);
            Assert.Equal("front sled run", read.TestConfig);
        }

        [Fact]
        public void RefusesBadDasSettingsAndReportsRackErrors()
        {
            var rack = new TdasRackStandIn("RK-2", 1);
            var load = new SetupDASLoad(rack) { ModuleIndex = 0 };
            Assert.Throws<NotSupportedException>(() => load.HardwareAAFilter = 100);
            Assert.Throws<NotSupportedException>(() => load.NumberOfTriggerSamples = 0);
            // A 241-character TestId throws OverflowException, while an overlong TestConfig below
            // is cut short instead.
            Assert.Throws<OverflowException>(() => load.TestId = new string('x', 241));
            load.TestConfig = "sled " + new string('x', 300);
            // Worked: 'sled ' followed by 300 x's is cut to 'sled ' followed by 233 x's, 238
            // characters, then wrapped in quotes to make 240.
            Assert.Equal("\"sled " + new string('x', 233) + "\"", load.TestConfig);

            load.TestId = "T1";
            load.TestConfig = "C1";
            // A zero sample rate passes the setter; the rack refuses it, so the failure surfaces
            // only at SyncExecute.
            load.SampleRate = 0;
            var error = Assert.ThrowsAny<Exception>(() => load.SyncExecute());
            Assert.Contains("ERR sample rate must not be 0", error.Message);
            Assert.True(load.IsErrored());
            // GetErrorString holds the rack's text without its ERR prefix.
            Assert.Equal("sample rate must not be 0", load.GetErrorString());
        }

        [Fact]
        public void LastUnquotedTokenIsKeptWhole()
        {
            // A quoted group stays one token with its quotes kept, and the last unquoted token is
            // not split further.
            Assert.Equal(new[] { "WAIT", "\"A B\"", "xyz" }, SetupDASRead.SmartSplit("WAIT \"A B\" xyz"));
            Assert.Equal(new[] { "5", "x" }, SetupDASRead.SmartSplit("5 x"));
        }

        [Fact]
        public void ModuleIndexOverNineIsRefusedWithTheValue()
        {
            var clear = new SetupClear(new TdasRackStandIn("RK-2", 1));
            // The setter refuses 10 at once and puts the rejected value in the message.
            var error = Assert.ThrowsAny<Exception>(() => clear.ModuleIndex = 10);
            Assert.Equal("ModuleIndex must be <10 for this command: 10", error.Message);
        }

        [Fact]
        public void LoadsATomSetupAndReadsTheSwitch()
        {
            using var culture = CommaCulture.Use();
            var rack = new TdasRackStandIn("RK-3", 2);
            var load = new SetupTOMDASLoad(rack)
            {
                ModuleIndex = 0, ArmMode = SetupTOMDASLoad.ARMMode.TAPE, IsDummyArm = true, SampleRate = 50000, OutputRate = 25000,
                HardwareAAFilter = 2500, PreTriggerSeconds = 0.02, PostTriggerSeconds = 0.1, PostADWaitTime = 3,
                TriggerType = SetupTOMDASLoad.TriggerTypes.BUS, TestId = "TOM 7", TestConfig = "squib rig"
            };
            load.SyncExecute();
            // TAPE together with IsDummyArm goes over the wire as DIAGW, and the read below
            // reports it as WAIT.
            Assert.StartsWith("0SETUP DAS LOAD DIAGW 50000 25000 2500 ", WireText(load));

            var read = new SetupTOMDASRead(rack) { ModuleIndex = 0 };
            read.SyncExecute();
            Assert.Equal(SetupDASLoad.ARMMode.WAIT, read.ArmMode);
            // Unlike the DAS read, the TOM read reports a positive sample rate even with the dummy
            // arm set.
            Assert.Equal(50000, read.ActualSampleRate);
            Assert.Equal(25000, read.OutputRate);
            Assert.Equal(2500f, read.HardwareFilter);
            Assert.Equal(0.02, read.PreTriggerTimeInSeconds);
            Assert.Equal(0.1, read.PostTriggerTimeInSeconds);
            Assert.Equal(3, read.PostADWaitTime);
            Assert.Equal(SetupDASLoad.TriggerTypes.BUS, read.TriggerType);
            // 80 is read back even though the load set no capacitor discharge frequency.
            Assert.Equal(80, read.CapacitorDischargeFrequency);
            Assert.Equal("TOM 7", read.TestID);
            Assert.Equal("squib rig", read.TestConfig);
            var unparsed = new SetupTOMDASRead(rack) { ModuleIndex = 0 };
            // The receive callback stops reading straight away, yet PostTriggerTimeInSeconds still
            // returns 0.1.
            unparsed.Execute(report => CommandReceiveAction.STOP_READING, null);
            Assert.Equal(0.1, unparsed.PostTriggerTimeInSeconds);

            // SwitchState ARM maps to Armed, module 0's default state maps to Safe, and OPEN maps
            // to Fail; SwitchFault is true only on the module where it was set.
            rack.Modules[1].SwitchState = "ARM";
            rack.Modules[1].SwitchFault = true;
            var armed = new GetTOMSwitch(rack) { ModuleIndex = 1 };
            armed.SyncExecute();
            Assert.Equal(GetTOMSwitch.TomSwitchMode.Armed, armed.SwitchMode);
            Assert.True(armed.SwitchFault);
            var safe = new GetTOMSwitch(rack) { ModuleIndex = 0 };
            safe.SyncExecute();
            Assert.Equal(GetTOMSwitch.TomSwitchMode.Safe, safe.SwitchMode);
            Assert.False(safe.SwitchFault);
            rack.Modules[0].SwitchState = "OPEN";
            var failed = new GetTOMSwitch(rack) { ModuleIndex = 0 };
            failed.SyncExecute();
            Assert.Equal(GetTOMSwitch.TomSwitchMode.Fail, failed.SwitchMode);
        }

        [Fact]
        public void LoadsChannelDigitalAndSquibSetups()
        {
            using var culture = CommaCulture.Use();
            var rack = new TdasRackStandIn("RK-4", 2);
            var analog = new SetupChannelLoad(rack)
            {
                ModuleIndex = 1, Channel = 2, ChannelType = SetupChannelLoad.ChannelTypes.HalfBridge,
                FilterOption = SetupChannelLoad.FilterOptions.BypassFilter, OffsetOption = SetupChannelLoad.OffsetOptions.DoNotOffset,
                ShuntMode = SetupChannelLoad.ShuntModes.EmulateShunt, ExcitationSetting = 10, Gain = 2, ShuntPosition = 1000
            };
            analog.SyncExecute();
            // Gain 2 is written as 2.0 even under the comma culture; the %40 suffix on the shunt
            // value depends on gain and position, as ShuntEmulationValueFollowsGainAndPosition
            // also shows.
            Assert.Equal("1SCL 2 HBNE 10 2.0 1000%40", WireText(analog));

            var digital = new SetupDigitalLoad(rack)
            {
                ModuleIndex = 1, ChannelNumber = 2, OutputMode = SetupDigitalLoad.OutputModes.CCNC, DelayMS = 12.5, DurationMS = 40,
                UserChannelNumber = "DO2", Location = "\"AIRBAG L\""
            };
            digital.SyncExecute();
            // The channel gets a D prefix on the wire, and a Location that already carries quotes
            // is sent unchanged.
            Assert.Equal("1SCL D2 CCNC 12.5 40 DO2 \"AIRBAG L\"", WireText(digital));

            var squib = new SetupSquibLoad(rack)
            {
                ModuleIndex = 1, ChannelNumber = 1, FireMode = SetupSquibLoad.FireModes.CapacitorDischarge,
                MeasurementType = SetupSquibLoad.MeasurementTypes.Voltage, BypassCurrentFilter = true, VoltageFilter = true,
                DelayMS = 5, DurationMS = 2.5, SquibResistanceMin = 1.5, SquibResistanceMax = 3.5, OutputCurrent = 1.75,
                UserChannelNumber = "SQ1", Location = "KNEE"
            };
            squib.SyncExecute();
            // Squib channels get an S prefix, and decimals such as 2.5 and 1.75 keep their dots.
            Assert.Equal("1SCL S1 DVBF 5 2.5 1.5 3.5 1.75 SQ1 KNEE", WireText(squib));

            rack.Modules[1].SensorIds = new[] { "A1", "B2", "C3", "D4", "E5", "F6", "G7", "H8" };
            var ids = new ReadSensorIDs(rack) { ModuleIndex = 1 };
            ids.SyncExecute();
            // All eight sensor IDs set on the module come back in the same order.
            Assert.Equal(rack.Modules[1].SensorIds, ids.IDs);
        }

        /// <summary>
        /// With gain 1 the shunt value ends in a %10 suffix; with gain 10 it is the bare position.
        /// </summary>
        [Theory]
        [InlineData(1.0, 350, "350%10")]
        [InlineData(10.0, 350, "350")]
        public void ShuntEmulationValueFollowsGainAndPosition(double gain, int position, string shunt)
        {
            using var culture = CommaCulture.Use();
            var load = new SetupChannelLoad(new TdasRackStandIn("RK-4", 1)) { ModuleIndex = 0, Gain = gain, ShuntPosition = position };
            Assert.EndsWith(" " + shunt, WireText(load));
        }

        [Fact]
        public void RefusesBadChannelSettings()
        {
            var load = new SetupChannelLoad(new TdasRackStandIn("RK-4", 1));
            // Each of these setters throws before anything is sent: channel 9, excitation 3, a
            // two-word EU unit, an unquoted location containing a space, and a five-character
            // channel number.
            Assert.ThrowsAny<Exception>(() => load.Channel = 9);
            Assert.ThrowsAny<Exception>(() => load.ExcitationSetting = 3);
            Assert.ThrowsAny<Exception>(() => load.EUUnit = "kilo newton");
            Assert.ThrowsAny<Exception>(() => load.Location = "left knee");
            Assert.ThrowsAny<Exception>(() => load.ChannelNumber = "12345");
        }
    }
}
