/*
 * Builds the MD command's parameter list from six settable values with defaults. The values are
 * written in a fixed order as space-separated ASCII after the command name. RackCommand is
 * switched off, so the packet addresses a module.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    internal class MonitorDataCommandString : CommandString
    {
        /// <summary>
        /// With the defaults the full command is "MD 5 200 01234567 6000 G Test1" plus CR LF, 32
        /// bytes.
        /// </summary>
        private string _sampleRate = "5";
        private string _reportRate = "200";
        private string _channels = "01234567";
        private string _seconds = "6000";
        private char _trigger = 'G';
        private string _testId = "Test1";

        #region PARAMETERS
        public string SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; }
        }

        public string ReportRate
        {
            get { return _reportRate; }
            set { _reportRate = value; }
        }

        public string Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        public string Seconds
        {
            get { return _seconds; }
            set { _seconds = value; }
        }

        public char Trigger
        {
            get { return _trigger; }
            set
            {
                // Only 'G' and 'W' are accepted; any other value throws and the previous trigger
                // is kept.
                if (value != 'G' && value != 'W')
                {
                    throw new Exception("Trigger must be 'G' or 'W' " + value);
                }
                _trigger = value;
            }
        }

        public string TestId
        {
            get { return _testId; }
            set { _testId = value; }
        }
        #endregion PARAMETERS

        #region COMMAND STRING IMPLEMENTATIONS
        protected override string _CommandDescription
        {
            get { return "Monitor Data - MD"; }
        }

        protected override string _CommandString
        {
            get { return "MD"; }
        }

        /// <summary>
        /// The order is sample rate, report rate, channels, seconds, trigger and test id, and the
        /// leading space separates them from "MD". Values are written as given, so a value
        /// containing a space adds an extra token.
        /// </summary>
        public override byte[] GetParameters()
        {
            var ms = new MemoryStream();
            ms.WriteByte(Convert.ToByte(' '));

            // The write count is the string length, which equals the ASCII byte count.
            ms.Write(Encoding.ASCII.GetBytes(SampleRate), 0, SampleRate.Length);
            ms.WriteByte(Convert.ToByte(' '));

            ms.Write(Encoding.ASCII.GetBytes(ReportRate), 0, ReportRate.Length);
            ms.WriteByte(Convert.ToByte(' '));

            ms.Write(Encoding.ASCII.GetBytes(Channels), 0, Channels.Length);
            ms.WriteByte(Convert.ToByte(' '));

            ms.Write(Encoding.ASCII.GetBytes(Seconds), 0, Seconds.Length);
            ms.WriteByte(Convert.ToByte(' '));

            ms.WriteByte(Convert.ToByte(Trigger));
            ms.WriteByte(Convert.ToByte(' '));

            // No space follows the test id; CommandString.GetBytes appends CR LF.
            ms.Write(Encoding.ASCII.GetBytes(TestId), 0, TestId.Length);

            return ms.ToArray();
        }
        #endregion COMMAND STRING IMPLEMENTATIONS

        #region CONSTRUCTORS
        public MonitorDataCommandString() : base()
        {
            // Makes the packet write a module address instead of the rack prefix.
            RackCommand = false;
        }
        #endregion CONSTRUCTORS
    }
}
