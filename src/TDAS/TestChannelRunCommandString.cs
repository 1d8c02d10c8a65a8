/*
 * Builds the request text for TEST CHANNEL RUN from a test phase and a channel selector.
 * GetParameters sends the channel number when it is zero or more and the word "ALL" when it is
 * negative. With the default Pre type, index 2 gives " PRE 2" and index -1 gives " PRE ALL". The
 * text is encoded as ASCII.
 */
using System;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestChannelRunCommandString : CommandString
    {
        public enum TestType { Pre, Post }

        public TestChannelRunCommandString()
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
        /// Defaults to Pre, the first enum value.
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
            get { return "Test Channel Run  "; }
        }

        protected override string _CommandString
        {
            get { return "TEST CHANNEL RUN"; }
        }

        #endregion COMMAND STRING IMPLEMENTATIONS

        public override byte[] GetParameters()
        {
            // Any negative index means every channel. For example, -1 and -5 both give "ALL",
            // while 0 gives "0".
            string channelIndexString = (ChannelIndex >= 0) ? ChannelIndex.ToString() : "ALL";
            switch (Type)
            {
                case TestType.Pre:
                    {
                        return Encoding.ASCII.GetBytes(string.Format(" PRE {0}", channelIndexString));
                    }
                case TestType.Post:
                    {
                        return Encoding.ASCII.GetBytes(string.Format(" POST {0}", channelIndexString));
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
