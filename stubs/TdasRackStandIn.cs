// Stand-in for a TDAS rack, the crash-test data recorder that DASLib drives. It is not the real
// device: it reads the 536-byte command blocks that DASLib sends and answers each command in the
// reply form that the command's own parser reads, from state built by the commands sent and from
// one deterministic signal (Signal) in place of real sensors.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.StandIn
{
    public class TdasRackStandIn : ICommunication
    {
        public const int Channels = 8;
        public const int Squibs = 4;
        const long MemoryBytes = 64L * 1024 * 1024;
        const int ZeroWindow = 100;
        const int BlockData = 1024, BlockHeader = 52;
        static readonly byte[] Delimiter = { 254, 1, 253, 2 };

        static readonly string[] Phrases =
        {
            "SETUP CLEAR", "SETUP DAS LOAD", "SDR", "SCL", "READ SENSOR ID", "TEST ARMST", "TEST PREPARE STATUS",
            "TEST PREPARE", "TEST CHANNEL RUN", "TEST CHANNEL READ", "TS", "TSA", "TSV", "SS", "MD", "Q",
            "ARM SETUP LOAD", "ARM STAT READ", "ARM", "FLASH CLEAR?", "FLASH CLEAR", "START", "TRIG", "R?", "RP",
            "?N", "?M", "?F1", "S"
        };

        // The echo that starts the reply where it is not the command itself.
        static readonly Dictionary<string, string> Echoes = new Dictionary<string, string>
        {
            { "SETUP CLEAR", "SETUP: CLEAR" }, { "SETUP DAS LOAD", "SETUP: DAS LOAD" },
            { "TEST PREPARE", "TEST: PREPARE" }, { "TEST PREPARE STATUS", "TEST: PREPARE STATUS?" },
            { "TEST CHANNEL RUN", "TEST: CHANNEL RUN" }, { "TEST CHANNEL READ", "TEST: CHANNEL READ" },
            { "ARM SETUP LOAD", "ARM: SETUP LOAD" }, { "ARM STAT READ", "ARM:" }, { "ARM", "ARM:" },
            { "FLASH CLEAR", "FLASH:" }, { "FLASH CLEAR?", "FLASH: CLEAR?" }
        };

        public class Module
        {
            public int Index;
            public string Serial;
            public double InputPower = 12.0;
            public string Firmware = "3.2";
            public uint AafMax = 4300;
            public string[] SensorIds;
            public string SwitchState = "SAFE";
            public bool SwitchFault;
            public bool Fault;

            internal string DasSetup;
            internal readonly Dictionary<string, string[]> ChannelSetups = new Dictionary<string, string[]>();
            internal bool Prepared;
            internal bool Armed;
            internal bool Recorded;
            internal bool Downloaded;
            internal int Pre, Post;
            internal double Rate;
            internal string EventCode;
            internal long LiveIndex;
        }

        class Monitoring
        {
            public Module Module;
            public int[] Channels;
            public int IntervalMs;
            public long NextLineMs;
        }

        readonly object _lock = new object();
        readonly List<byte> _output = new List<byte>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        Monitoring _monitoring;
        string _state = "OFF";
        bool _started, _triggered, _flashCleared;

        public List<Module> Modules { get; } = new List<Module>();
        public bool RackFault { get; set; }
        public string SerialNumber { get; }
        public string ConnectString { get { return "stand-in:" + SerialNumber; } }

        public TdasRackStandIn(string serialNumber, int moduleCount)
        {
            SerialNumber = serialNumber;
            for (int i = 0; i < moduleCount; i++)
            {
                string serial = serialNumber + "-M" + i;
                Modules.Add(new Module
                {
                    Index = i,
                    Serial = serial,
                    SensorIds = Enumerable.Range(0, Channels).Select(ch => serial + "-S" + ch).ToArray()
                });
            }
        }

        /// <summary>
        /// The value that channel of module reads at sample index; live data, pre-test zero
        /// windows and recordings all come from it.
        /// </summary>
        public static short Signal(int module, int channel, long index)
        {
            return (short)((index * (channel + 3) + module * 1009) % 4000 - 2000);
        }

        public void Send(byte[] data)
        {
            string text = Encoding.ASCII.GetString(data, 24, data.Length - 24);
            int end = text.IndexOf("\r\n");
            text = end >= 0 ? text.Substring(0, end) : text.TrimEnd('\0');
            // The rack reads and writes numbers with a '.' decimal point, whatever the caller's
            // culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Handle(text);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        void Handle(string text)
        {
            lock (_lock)
            {
                List<Module> targets = Modules;
                int? missing = null;
                if (text.StartsWith("1000"))
                {
                    text = text.Substring(4);
                }
                else
                {
                    bool all = text.StartsWith("*");
                    text = text.TrimStart('*');
                    if (text.Length > 0 && char.IsDigit(text[0]))
                    {
                        int index = text[0] - '0';
                        text = text.Substring(1);
                        if (!all)
                        {
                            targets = Modules.Where(m => m.Index == index).ToList();
                            missing = targets.Count == 0 ? index : (int?)null;
                        }
                    }
                }
                string phrase = Phrases.OrderByDescending(p => p.Length).FirstOrDefault(p => text == p || text.StartsWith(p + " "));
                if (phrase == null)
                {
                    Reply(text + " ERR unknown command");
                    return;
                }
                string args = text.Substring(phrase.Length).Trim();
                string prefix = Echo(phrase, args);
                string reply;
                try
                {
                    reply = missing != null ? "ERR no module " + missing : Answer(phrase, args, targets, prefix);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException)
                {
                    reply = "ERR bad parameters " + args;
                }
                if (reply != null)
                {
                    Reply(prefix + " " + reply);
                }
            }
        }

        public int Receive(byte[] buffer, int timeoutMillisec)
        {
            lock (_lock)
            {
                long deadline = _clock.ElapsedMilliseconds + timeoutMillisec;
                while (_output.Count == 0)
                {
                    long now = _clock.ElapsedMilliseconds;
                    long wait = deadline - now;
                    if (_monitoring != null)
                    {
                        if (_monitoring.NextLineMs <= now)
                        {
                            _monitoring.NextLineMs = now + _monitoring.IntervalMs;
                            Reply(string.Join(" ", Sample(_monitoring.Module, _monitoring.Channels)));
                            break;
                        }
                        wait = Math.Min(wait, _monitoring.NextLineMs - now);
                    }
                    if (deadline <= now)
                    {
                        return 0;
                    }
                    Monitor.Wait(_lock, (int)wait);
                }
                int count = Math.Min(buffer.Length, _output.Count);
                _output.CopyTo(0, buffer, 0, count);
                _output.RemoveRange(0, count);
                return count;
            }
        }

        static string Echo(string phrase, string args)
        {
            // The squib tests echo the command with a ':' after it, then its channel.
            if (phrase.StartsWith("TS"))
            {
                return (phrase + ": " + args).Trim();
            }
            string echo;
            return Echoes.TryGetValue(phrase, out echo) ? echo : phrase;
        }

        void Reply(string line)
        {
            Reply(Encoding.ASCII.GetBytes(line + "\r\n"));
        }

        void Reply(byte[] bytes)
        {
            _output.AddRange(bytes);
            Monitor.PulseAll(_lock);
        }

        /// <summary>
        /// The reply after the echo, or null where Answer has queued the whole reply itself.
        /// </summary>
        string Answer(string phrase, string args, List<Module> targets, string prefix)
        {
            Module first = targets[0];
            string[] tokens = Tokens(args);
            switch (phrase)
            {
                case "?N":
                    return SerialNumber;
                case "S":
                    return string.Join(" ", Modules.Select(m => string.Join(",", m.Index, m.Serial,
                        !m.Recorded ? "N" : m.Downloaded ? "Y" : "D", m.InputPower.ToString("F1"), m.Firmware)));
                case "?M":
                    return targets.Count * MemoryBytes + " " + targets.Sum(m => MemoryBytes - RecordedBytes(m));
                case "?F1":
                    return targets.Min(m => m.AafMax).ToString();
                case "SETUP CLEAR":
                    targets.ForEach(m => { m.DasSetup = null; m.ChannelSetups.Clear(); });
                    return "OK";
                case "SETUP DAS LOAD":
                    if (double.Parse(tokens[1]) == 0)
                    {
                        return "ERR sample rate must not be 0";
                    }
                    targets.ForEach(m => m.DasSetup = args);
                    return args;
                case "SDR":
                    return first.DasSetup ?? "ERR no DAS setup";
                case "SCL":
                    targets.ForEach(m => m.ChannelSetups[tokens[0]] = tokens);
                    return "OK";
                case "READ SENSOR ID":
                    return string.Join(" ", first.SensorIds) + " OK";
                case "TEST ARMST":
                    return "SS=" + first.SwitchState + " SF=" + (first.SwitchFault ? "FLT" : "OK");
                case "TEST PREPARE":
                    targets.ForEach(m => m.Prepared = args == "ON");
                    return args;
                case "TEST PREPARE STATUS":
                    return targets.All(m => m.Prepared) ? "Y" : "N";
                case "TEST CHANNEL RUN":
                    bool known = tokens[1] == "ALL" ? first.ChannelSetups.Count > 0 : SetupOf(first, tokens[1]) != null;
                    return args + (known ? " OK" : " ERR no channel setup");
                case "TEST CHANNEL READ":
                    return args + " " + ChannelRead(first, int.Parse(tokens[1]));
                case "TS":
                    return SquibOhms(first, int.Parse(tokens[0]));
                case "TSA":
                    return string.Join(" ", Enumerable.Range(0, Squibs).Select(n => SquibOhms(first, n)));
                case "TSV":
                    return first.InputPower.ToString("F2");
                case "SS":
                    return string.Join(" ", targets.SelectMany(m => Sample(m, Enumerable.Range(0, Channels).ToArray())));
                case "MD":
                    int interval = int.Parse(tokens[1]);
                    _monitoring = new Monitoring
                    {
                        Module = first,
                        Channels = tokens[2].Select(c => c - '0').ToArray(),
                        IntervalMs = interval,
                        NextLineMs = _clock.ElapsedMilliseconds + interval
                    };
                    return args;
                case "Q":
                    _monitoring = null;
                    _output.Clear();
                    return "OK";
                case "ARM SETUP LOAD":
                    return args;
                case "ARM":
                    return Arm(args, targets);
                case "ARM STAT READ":
                    return "STATUS " + _state + Flag("LP", Modules.Any(m => m.InputPower < 10.0)) + Flag("MF", Modules.Any(m => m.Fault))
                        + Flag("RF", RackFault) + Flag("TF", _triggered) + Flag("SR", _started)
                        + Flag("LT", Modules.Any(m => m.DasSetup != null && Tokens(m.DasSetup)[7] == "LV"));
                case "FLASH CLEAR":
                    Modules.ForEach(m => m.Recorded = false);
                    _flashCleared = true;
                    return "OK";
                case "FLASH CLEAR?":
                    return _flashCleared ? "Y" : "N";
                case "START":
                    if (_state != "ARMED")
                    {
                        return "ERR not armed";
                    }
                    _state = "REC";
                    _started = true;
                    return "OK";
                case "TRIG":
                    if (_state != "ARMED" && _state != "REC")
                    {
                        return "ERR not armed";
                    }
                    Modules.Where(m => m.Armed && m.DasSetup != null).ToList().ForEach(Record);
                    _state = "DONE";
                    _triggered = true;
                    _flashCleared = false;
                    return "OK";
                case "R?":
                    if (args == "D")
                    {
                        targets.Where(m => m.Recorded).ToList().ForEach(m => m.Downloaded = true);
                        return "D OK";
                    }
                    return DataAvailable(targets);
                case "RP":
                    return Download(first, args, tokens, prefix);
            }
            return "ERR unknown command";
        }

        string Arm(string args, List<Module> targets)
        {
            switch (args)
            {
                case "":
                case "NOW":
                    targets.ForEach(m => m.Armed = true);
                    _state = "ARMED";
                    _started = _triggered = false;
                    return args == "" ? "ARMED" : args;
                case "OFF":
                    Modules.ForEach(m => m.Armed = false);
                    _state = "OFF";
                    return args;
                case "RF":
                    RackFault = false;
                    return args;
            }
            return "ERR unknown arm state " + args;
        }

        static string Flag(string name, bool on)
        {
            return " " + name + "=" + (on ? "Y" : "N");
        }

        static string[] SetupOf(Module m, string channel)
        {
            string[] setup;
            return m.ChannelSetups.TryGetValue(channel, out setup) || m.ChannelSetups.TryGetValue("S" + channel, out setup) ? setup : null;
        }

        /// <summary>
        /// Pre-test readings of a channel: an analog setup gives gain, mV per count, zero, offset,
        /// std devs, excitation (N for a half bridge, else P), the delta of a 1 mV per volt of
        /// excitation insertion and the shunt target; a squib setup its resistance and the voltage
        /// and current scales, zeros and std devs. Zeros come from the first samples.
        /// </summary>
        static string ChannelRead(Module m, int channel)
        {
            string[] setup = SetupOf(m, channel.ToString());
            if (setup == null)
            {
                return "ERR no channel setup";
            }
            double average, deviation;
            Window(m, channel, 0, out average, out deviation);
            if (setup[0].StartsWith("S"))
            {
                double currentAverage, currentDeviation;
                Window(m, channel, ZeroWindow, out currentAverage, out currentDeviation);
                return string.Join(" ", SquibOhms(m, channel), (m.InputPower * 1000 / 32767).ToString("F6"), average.ToString("F3"),
                    deviation.ToString("F3"), (double.Parse(setup[6]) * 1000 / 32767).ToString("F6"), currentAverage.ToString("F3"),
                    currentDeviation.ToString("F3"));
            }
            double gain = double.Parse(setup[3]);
            double mvPerCount = 5000 / gain / 32767;
            double excitation = double.Parse(setup[2]);
            string shunt = setup[4];
            int shuntDelta = setup[1][3] == 'N' ? 0 : shunt.Contains('%')
                ? (int)(0.5 + 32767 * double.Parse(shunt.Substring(shunt.IndexOf('%') + 1)) / 100) : 26214;
            int zeroCounts = (int)Math.Round(average);
            return string.Join(" ", gain.ToString("F1"), mvPerCount.ToString("F6"), zeroCounts, (average * mvPerCount).ToString("F3"),
                (deviation / gain).ToString("F3"), excitation.ToString("F2") + (setup[1][0] == 'H' ? "N" : "P"), zeroCounts,
                deviation.ToString("F3"), (int)Math.Round(excitation / mvPerCount), shuntDelta);
        }

        static void Window(Module m, int channel, int first, out double average, out double deviation)
        {
            double[] values = Enumerable.Range(first, ZeroWindow).Select(k => (double)Signal(m.Index, channel, k)).ToArray();
            double mean = values.Average();
            average = mean;
            deviation = Math.Sqrt(values.Average(v => (v - mean) * (v - mean)));
        }

        /// <summary>
        /// A squib's resistance is the middle of the limits of its setup; "--" without one.
        /// </summary>
        static string SquibOhms(Module m, int squib)
        {
            string[] setup;
            if (!m.ChannelSetups.TryGetValue("S" + squib, out setup))
            {
                return "--";
            }
            return ((double.Parse(setup[4]) + double.Parse(setup[5])) / 2).ToString("F3");
        }

        static IEnumerable<short> Sample(Module m, int[] channels)
        {
            long index = m.LiveIndex++;
            return channels.Select(ch => Signal(m.Index, ch, index));
        }

        static void Record(Module m)
        {
            string[] setup = Tokens(m.DasSetup);
            m.Rate = Math.Abs(double.Parse(setup[1]));
            m.Pre = (int)Math.Round(m.Rate * double.Parse(setup[4]));
            m.Post = (int)Math.Round(m.Rate * double.Parse(setup[5]));
            m.EventCode = setup.Length == 11 ? setup[9] : setup[12];
            m.Recorded = true;
            m.Downloaded = false;
        }

        static long RecordedBytes(Module m)
        {
            return m.Recorded ? 2L * Channels * (m.Pre + m.Post) : 0;
        }

        static string DataAvailable(List<Module> targets)
        {
            Module m = targets.FirstOrDefault(t => t.Recorded);
            if (m == null)
            {
                return "N";
            }
            return (targets.Where(t => t.Recorded).All(t => t.Downloaded) ? "D " : "Y ") + m.Pre + " " + m.Post + " " + m.Rate + " " + m.EventCode;
        }

        /// <summary>
        /// Queues the text line, then a start block carrying the byte count and data blocks of
        /// big-endian samples of points first to last of the recording.
        /// </summary>
        string Download(Module m, string args, string[] tokens, string prefix)
        {
            int channel = int.Parse(tokens[1]);
            long first = long.Parse(tokens[2]), last = long.Parse(tokens[3]);
            if (!m.Recorded)
            {
                return args + " ERR no data recorded";
            }
            if (channel < 0 || channel >= Channels || first < 0 || first > last || last >= m.Pre + m.Post)
            {
                return args + " ERR out of range";
            }
            Reply(prefix + " " + args + " OK");
            byte[] data = new byte[2 * (last - first + 1)];
            for (long p = first; p <= last; p++)
            {
                BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Signal(m.Index, channel, p))).CopyTo(data, 2 * (p - first));
            }
            byte[] size = Encoding.ASCII.GetBytes(("SIZE " + data.Length).PadRight(15));
            Reply(Block(100, size, 0, size.Length));
            for (int offset = 0, key = 101; offset < data.Length; offset += BlockData, key++)
            {
                Reply(Block(key, data, offset, Math.Min(BlockData, data.Length - offset)));
            }
            return null;
        }

        static byte[] Block(int key, byte[] data, int offset, int count)
        {
            byte[] block = new byte[BlockHeader + BlockData];
            Delimiter.CopyTo(block, 0);
            int[] fields = { key, BlockData, count };
            for (int i = 0; i < fields.Length; i++)
            {
                BitConverter.GetBytes(IPAddress.HostToNetworkOrder(fields[i])).CopyTo(block, 4 * (i + 1));
            }
            Array.Copy(data, offset, block, BlockHeader, count);
            return block;
        }

        /// <summary>
        /// Splits parameters on spaces, keeping quoted text as one token.
        /// </summary>
        static string[] Tokens(string args)
        {
            return Regex.Matches(args, "\"[^\"]*\"|[^ ]+").Cast<Match>().Select(t => t.Value).ToArray();
        }
    }
}
