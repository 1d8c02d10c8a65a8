/*
 * Checks the identity and memory queries, the command and response reports, command logging, and
 * the handling of error and empty replies. Most tests talk to a TdasRackStandIn; replies it never
 * gives come from OneReplyLink, which answers any command with one fixed string. Each test builds
 * its own rack, so the tests share no rack state. LogsAndReportsTheExchange reads the shared
 * logs/TDAScomm.log and filters it down to its own exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.StandIn;
using RALMEDEX.Utilities.Logging;
using Xunit;

namespace DASLib.Tests
{
    public class ExchangeTests
    {
        [Fact]
        public void IdentifiesTheRackAndItsModules()
        {
            using var culture = CommaCulture.Use();
            var rack = new TdasRackStandIn("RK-7731", 3);
            // Only module 2 gets non-default power and firmware, and only module 1 a non-default
            // AAF max, so the other modules report their defaults.
            rack.Modules[2].InputPower = 11.5;
            rack.Modules[2].Firmware = "4.07";
            rack.Modules[1].AafMax = 2900;

            var serial = new QuerySerialNumber(rack);
            serial.SyncExecute();
            Assert.Equal("RK-7731", serial.SerialNumber);

            var modules = new QueryModules(rack);
            modules.SyncExecute();
            Assert.Equal(new[] { 0, 1, 2 }, modules.ModuleIndices);
            Assert.Equal(new[] { "RK-7731-M0", "RK-7731-M1", "RK-7731-M2" }, modules.SerialNumbers);
            Assert.All(modules.DownloadData, d => Assert.Equal(QueryModules.DownloadStatus.NO_DATA, d));
            // 12.0 is the default input power that modules 0 and 1 report.
            Assert.Equal(new[] { 12.0, 12.0, 11.5 }, modules.ModuleInputPowers);
            Assert.Equal("4.07", modules.FirmwareVersions[2]);

            var memory = new QueryMemoryCommand(rack) { ModuleIndex = 1 };
            memory.SyncExecute();
            Assert.Equal(64UL * 1024 * 1024, memory.TotalRamBytes);
            // Worked: 0.9 × 67,108,864 = 60,397,977.6, which rounds to 60,397,978 available bytes
            // out of the 64 MiB total.
            Assert.Equal((ulong)Math.Round(0.9 * 64 * 1024 * 1024), memory.AvailableRamBytes);

            var aaf = new QueryAAFMax(rack) { ModuleIndex = 1 };
            aaf.SyncExecute();
            Assert.Equal(2900u, aaf.AAFMax);
        }

        [Fact]
        public void LogsAndReportsTheExchange()
        {
            // The random six-character suffix gives each run a rack serial that no earlier run
            // used.
            var rack = new TdasRackStandIn("RK-LOG-" + Guid.NewGuid().ToString("N").Substring(0, 6), 2);
            var aaf = new QueryAAFMax(rack) { ModuleIndex = 1, LogCommands = true };
            aaf.SyncExecute();

            var command = new List<List<string>>();
            aaf.CommandToString(ref command);
            // Row 0 is the report header, holding protocol, sequence number, description and
            // serial; row 1 holds the wire text, here module 1 followed by ?F1.
            string sequence = command[0][1];
            Assert.Equal(new[] { "TDAS", sequence, "Query AAF max - ?F1", rack.SerialNumber }, command[0]);
            Assert.Equal("1?F1", command[1][0].TrimEnd('\0'));

            var response = new List<List<string>>();
            aaf.ResponseToString(ref response);
            Assert.Equal(command[0], response[0]);
            // The response report repeats the command's header row and carries the raw reply
            // payload.
            Assert.Equal("4300", response[1][0]);

            string text;
            // FileShare.ReadWrite lets the test read the log while the logger may still hold it
            // open for writing.
            using (var file = new FileStream(Path.Combine("logs", "TDAScomm.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                text = new StreamReader(file).ReadToEnd();
            }
            // Matching on both the connect string and the sequence number leaves just the sent
            // line and the received line.
            string[] log = text.Split("\r\n").Where(l => l.Contains("(" + rack.ConnectString + ") [" + sequence + "] ")).ToArray();
            Assert.Equal(2, log.Length);
            Assert.EndsWith("] 1?F1", log[0].TrimEnd('\0'));
            Assert.EndsWith("] 4300", log[1]);
        }

        [Fact]
        public void RackErrorReplyRaisesWithItsText()
        {
            var rack = new TdasRackStandIn("RK-1", 2);
            // A two-module rack has no module 5, and the rack's error text becomes the exception
            // message.
            var aaf = new QueryAAFMax(rack) { ModuleIndex = 5 };
            var error = Assert.ThrowsAny<Exception>(() => aaf.SyncExecute());
            Assert.Equal("ERR no module 5", error.Message);
        }

        [Fact]
        public void RepliesWithoutTheEchoOrAPayloadAreReadNotSliced()
        {
            var error = Assert.ThrowsAny<Exception>(() => new QuerySerialNumber(new OneReplyLink("ERR 3 busy\r\n")).SyncExecute());
            Assert.Equal("ERR 3 busy", error.Message);
            // A reply that is only the ?N echo gives an empty serial rather than an exception.
            var blank = new QuerySerialNumber(new OneReplyLink("?N\r\n"));
            blank.SyncExecute();
            Assert.Equal("", blank.SerialNumber);

            var memory = new QueryMemoryCommand(new OneReplyLink("?M \r\n")) { ModuleIndex = 0 };
            memory.SyncExecute();
            // An echo with no payload leaves the memory fields unset, and reading one of them
            // throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => memory.TotalRamBytes);

            var refused = Assert.ThrowsAny<Exception>(() => new QueryTestPrepare(new OneReplyLink("ERR 5\r\n")) { ModuleIndex = 0 }.SyncExecute());
            Assert.Equal("ERR 5", refused.Message);

            var arm = Assert.ThrowsAny<Exception>(() => new ArmSetupLoad(new OneReplyLink("ERR 7 busy\r\n")).SyncExecute());
            Assert.Equal("ERR 7 busy", arm.Message);
        }

        [Fact]
        public void LogWriteFailureGoesToTheHandler()
        {
            string blocker = Path.GetTempFileName();
            var failures = new List<Exception>();
            // The temp file sits where a directory is needed, so the log path beneath it cannot be
            // created; the write fails, and the handler receives exactly one exception instead of
            // LogMessage throwing it.
            var logger = new TextLogger(blocker + "\\sub\\x.log", failures.Add);
            logger.LogMessage("lost");
            Assert.Single(failures);
            File.Delete(blocker);
        }
    }
}
