/*
 * Builds the request text for TEST CHANNEL READ. GetParameters adds the test phase and the channel
 * number, so ChannelIndex 3 with the default Pre type gives " PRE 3" in ASCII. Unlike the run
 * command, a negative index is sent as its number, for example " PRE -1", and is never turned into
 * "ALL".
 */
using System;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestChannelReadCommandString : CommandString
    {
        public enum TestType { Pre, Post }

        public TestChannelReadCommandString()
            : base()
        {
        }

        private int _channelIndex;
        public int ChannelIndex
        {
            get { return _channelIndex; }
            set { _channelIndex = value; }
        }

        /// <summary>
        /// Pre is the first enum value, so a new instance requests the PRE test until Type is set.
        /// </summary>
        private TestType _testType;

        public TestType Type
        {
            get { return _testType; }
            set { _testType = value; }
        }

        #region COMMAND STRING IMPLEMENTATIONS

        protected override string _CommandDescription
        {
            get { return "Test Channel Read  "; }
        }

        protected override string _CommandString
        {
            get { return "TEST CHANNEL READ"; }
        }

        #endregion COMMAND STRING IMPLEMENTATIONS

        public override byte[] GetParameters()
        {
            switch (Type)
            {
                case TestType.Pre:
                    {
                        return Encoding.ASCII.GetBytes(string.Format(" PRE {0}", ChannelIndex));
                    }
                case TestType.Post:
                    {
                        return Encoding.ASCII.GetBytes(string.Format(" POST {0}", ChannelIndex));
                    }
                default:
                    {
                        // Pre and Post are both handled, so this is reached only for an integer
                        // cast to TestType.
                        throw new NotImplementedException("Unknown Test type " + Type.ToString());
                    }
            }
        }
    }
}
