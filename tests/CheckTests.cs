/*
 * Drives pre-test check, squib test and live-data commands against a TdasRackStandIn and compares
 * each parsed field with values recomputed from TdasRackStandIn.Signal. RackWithSetups loads one
 * analog channel on module 0 and two squib channels on module 1, and the checks then read results
 * for those channels back from the rack's replies. Window recomputes the expected zero averages
 * and deviations from the same signal, so no sample value has to be written into a test. Tests
 * that parse decimals run under CommaCulture, so their results do not depend on the machine's
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;
using RALMEDEX.DASLib.StandIn;
using Xunit;

namespace DASLib.Tests
{
    public class CheckTests
    {
        /// <summary>
        /// Average and standard deviation of 100 samples from the first index: the stand-in's
        /// pre-test zero window.
        /// </summary>
        static double[] Window(int module, int channel, int first)
        {
            // Index 0 is the mean; index 1 is the population deviation, which averages the squared
            // distances over all 100 values rather than dividing by 99.
            double[] values = Enumerable.Range(first, 100).Select(k => (double)TdasRackStandIn.Signal(module, channel, k)).ToArray();
            double average = values.Average();
            return new[] { average, Math.Sqrt(values.Average(v => (v - average) * (v - average))) };
        }

        static TdasRackStandIn RackWithSetups()
        {
            var rack = new TdasRackStandIn("RK-5", 2);
            // Only channel 3 of module 0 gets an analog setup; channel 5 is left without one, and
            // RunsPreTestChecks relies on that for its failing run.
            new SetupChannelLoad(rack) { ModuleIndex = 0, Channel = 3, Gain = 1, ExcitationSetting = 5, ShuntPosition = 350 }.SyncExecute();
            // Each triple is channel, minimum ohms and maximum ohms, held as doubles, so the
            // channel is cast back to int; channels 1 and 3 of module 1 get no squib setup.
            foreach (var squib in new[] { new[] { 0, 1.0, 2.0 }, new[] { 2, 2.0, 4.0 } })
            {
                new SetupSquibLoad(rack)
                {
                    ModuleIndex = 1, ChannelNumber = (int)squib[0], SquibResistanceMin = squib[1], SquibResistanceMax = squib[2], OutputCurrent = 1.5
                }.SyncExecute();
            }
            return rack;
        }

        [Fact]
        public void RunsPreTestChecks()
        {
            using var culture = CommaCulture.Use();
            var rack = RackWithSetups();
            // Preparation is switched on and then off, and a fresh QueryTestPrepare reads the
            // state after each switch.
            new TestPrepare(rack) { ModuleIndex = 0, On = true }.SyncExecute();
            var prepared = new QueryTestPrepare(rack) { ModuleIndex = 0 };
            prepared.SyncExecute();
            Assert.True(prepared.On);
            new TestPrepare(rack) { ModuleIndex = 0, On = false }.SyncExecute();
            var unprepared = new QueryTestPrepare(rack) { ModuleIndex = 0 };
            unprepared.SyncExecute();
            Assert.False(unprepared.On);

            var run = new TestChannelRun(rack) { ModuleIndex = 0, ChannelIndex = 3 };
            run.SyncExecute();
            Assert.Equal("PRE 3 OK", run.ResponseData);
            // ChannelIndex -1 runs the check on every channel, and the reply says ALL in place of
            // a channel number.
            var runAll = new TestChannelRun(rack) { ModuleIndex = 0, ChannelIndex = -1 };
            runAll.SyncExecute();
            Assert.Equal("PRE ALL OK", runAll.ResponseData);

            var read = new TestChannelRead(rack) { ModuleIndex = 0, ChannelIndex = 3 };
            read.SyncExecute();
            double[] zero = Window(0, 3, 0);
            // 5000 / 32767 is about 0.15259 mV per count; the zero fields below come from samples
            // 0 to 99 of module 0, channel 3.
            double mvPerCount = 5000.0 / 32767;
            Assert.Equal(1.0, read.Gain);
            Assert.Equal(mvPerCount, read.MvScaleFactorADC, 6);
            Assert.Equal((int)Math.Round(zero[0]), read.ZeroMvADC);
            Assert.Equal(zero[0] * mvPerCount, read.SensorOffsetMv, 3);
            Assert.Equal(zero[1], read.StdDevGain1ADC, 3);
            Assert.Equal(5.0, read.Excitation);
            Assert.Equal((int)Math.Round(zero[0]), read.ZeroAverageADCValue);
            Assert.Equal(zero[1], read.ZeroStdDevAtGainADC, 3);
            // Worked: 5 / 0.15259 is about 32.77, which rounds to 33 counts.
            Assert.Equal((int)Math.Round(5 / mvPerCount), read.VoltageInsertionDeltaADC);
            Assert.Equal(3277, read.ShuntCalibrationDeltaADC);

            var squib = new TestSquibChannelRead(rack) { ModuleIndex = 1, ChannelIndex = 2 };
            squib.SyncExecute();
            // The voltage zero uses samples 0 to 99 of the channel and the current zero uses
            // samples 100 to 199.
            double[] voltage = Window(1, 2, 0), current = Window(1, 2, 100);
            // 3.0 equals the midpoint of the 2.0 to 4.0 ohm range that RackWithSetups gives
            // channel 2.
            Assert.Equal(3.0, squib.MeasuredOhms);
            Assert.Equal(12.0 * 1000 / 32767, squib.VoltageScaleFactorMv, 6);
            Assert.Equal(voltage[0], squib.VoltagePreZero, 3);
            Assert.Equal(voltage[1], squib.VoltageStdDevADC, 3);
            // 1.5 is the OutputCurrent given to both squib setups in RackWithSetups.
            Assert.Equal(1.5 * 1000 / 32767, squib.CurrentScaleFactorMv, 6);
            Assert.Equal(current[0], squib.CurrentPreZero, 3);
            Assert.Equal(current[1], squib.CurrentStdDevADC, 3);

            // Channel 5 has no channel setup, so running its check makes SyncExecute throw
            // CommandException.
            var unset = new TestChannelRun(rack) { ModuleIndex = 0, ChannelIndex = 5 };
            Assert.Throws<CommandException>(() => unset.SyncExecute());
        }

        [Fact]
        public void TestsSquibs()
        {
            using var culture = CommaCulture.Use();
            var rack = RackWithSetups();
            // TestSquibVoltage below reports this module's InputPower as the squib supply voltage.
            rack.Modules[1].InputPower = 23.75;

            var one = new TestSquib(rack) { ModuleIndex = 1, ChannelIndex = 2 };
            one.SyncExecute();
            Assert.Equal(3.0, one.ResistanceOhms);

            var all = new TestSquibArray(rack) { ModuleIndex = 1 };
            all.SyncExecute();
            // Channels 0 and 2 give 1.5 and 3.0, each the midpoint of its configured minimum and
            // maximum; channels 1 and 3 have no setup and read NaN, which Assert.Equal counts as
            // equal to NaN.
            Assert.Equal(new[] { 1.5, double.NaN, 3.0, double.NaN }, all.ResistanceOhms);

            var supply = new TestSquibVoltage(rack) { ModuleIndex = 1 };
            supply.SyncExecute();
            Assert.Equal(23.75, supply.SquibVoltage);
        }

        [Fact]
        public void ReadsAndMonitorsLiveData()
        {
            var rack = new TdasRackStandIn("RK-6", 2);
            var sample = new SingleSample(rack) { ModuleIndex = 1 };
            sample.SyncExecute();
            // SingleSample gives one value for each of module 1's eight channels, all taken at
            // sample index 0.
            Assert.Equal(Enumerable.Range(0, 8).Select(ch => TdasRackStandIn.Signal(1, ch, 0)), sample.RTData);

            var monitor = new MonitorData(rack, 1000) { ModuleIndex = 0 };
            monitor.SampleRate = 50;
            monitor.ReportRate = 100;
            monitor.Execute();
            var lines = new List<List<string>>();
            monitor.CommandToString(ref lines);
            // The wire text starts with module index 0 and MD, followed by the sample and report
            // rates set above; trailing NUL padding is trimmed before comparing.
            Assert.Equal("0MD 50 100 01234567 6000 G Test1", lines[1][0].TrimEnd('\0'));
            // The first reply line repeats the parameters without the module prefix; each later
            // line k holds the eight channel values of sample k-1, separated by spaces.
            string[] stream = monitor.ResponseData.Split("\r\n");
            Assert.Equal("50 100 01234567 6000 G Test1", stream[0]);
            // At least three lines means the header plus at least two sample lines.
            Assert.True(stream.Length >= 3, "lines: " + stream.Length);
            for (int k = 1; k < stream.Length; k++)
            {
                Assert.Equal(string.Join(" ", Enumerable.Range(0, 8).Select(ch => TdasRackStandIn.Signal(0, ch, k - 1))), stream[k]);
            }

            var quit = new QuitMonitoring(rack);
            quit.SyncExecute();
            // After QuitMonitoring the rack sends nothing more, so a receive with a 300 ms timeout
            // returns zero bytes.
            Assert.Equal(0, ((ICommunication)rack).Receive(new byte[100], 300));
        }
    }
}
