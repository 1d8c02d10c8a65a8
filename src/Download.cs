/*
 * Builds the per-module RP request, which reads a range of sample points from one channel.
 * DownloadCommandString keeps the channel, the first and last point and two flags that choose a
 * letter prefix, and formats them after MDB_BLOCK.DMA_SIZE. Download wraps it in a
 * TDASCommandPacketBase with UseMDBMode set and forwards its properties to it, while ModuleIndex
 * lives on the packet itself. The sample data and expected byte count come from the packet through
 * GetData and GetExpectedBytes, so ProcessData only clears the text response.
 */
using System.Linq;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        /// <summary>
        /// Not a rack command; the flags, channel and point range all start at zero or false.
        /// </summary>
        class DownloadCommandString : CommandString
        {
            bool _bCurrent = false;
            bool _bVoltageOrInsertion = false;
            int _channel = 0;
            long _firstPoint = 0;
            long _lastPoint = 0;

            public bool DoCurrentDownload
            {
                get { return _bCurrent; }
                set
                {
                    _bCurrent = value;
                }
            }

            public bool DoVoltageOrInsertionDownload
            {
                get { return _bVoltageOrInsertion; }
                set
                {
                    _bVoltageOrInsertion = value;
                }
            }

            public int Channel
            {
                get { return _channel; }
                set { _channel = value; }
            }
            public long FirstPoint
            {
                get { return _firstPoint; }
                set { _firstPoint = value; }
            }
            public long LastPoint
            {
                get { return _lastPoint; }
                set { _lastPoint = value; }
            }

            protected override string _CommandDescription
            {
                get { return "Download - RP"; }
            }

            protected override string _CommandString
            {
                get { return "RP"; }
            }

            public DownloadCommandString()
            {
                RackCommand = false;
            }

            public override byte[] GetParameters()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" ");
                // The block size is the first field, ahead of the channel selector.
                sb.Append(MDB_BLOCK.DMA_SIZE);
                sb.Append(" ");
                // Current wins when both flags are set, and with neither set the channel number is
                // sent bare. A current download of channel 3, points 0 to 999, renders as "
                // <DMA_SIZE> I3 0 999".
                if (DoCurrentDownload)
                {
                    sb.Append("I");
                }
                else if (DoVoltageOrInsertionDownload)
                {
                    sb.Append("V");
                }
                // The letter and the channel number are joined with no space between them.
                sb.Append(Channel);
                sb.Append(" ");
                sb.Append(FirstPoint);
                sb.Append(" ");
                sb.Append(LastPoint);
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }

        public class Download : CommandBase
        {
            public bool DoVoltageOrInsertionDownload
            {
                get { return _CommandString.DoVoltageOrInsertionDownload; }
                set { _CommandString.DoVoltageOrInsertionDownload = value; }
            }
            public bool DoCurrentDownload
            {
                get { return _CommandString.DoCurrentDownload; }
                set { _CommandString.DoCurrentDownload = value; }
            }

            /// <summary>
            /// The module index is stored on the packet, not in the parameter text.
            /// </summary>
            public int ModuleIndex
            {
                get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; }
                set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
            }
            public int ChannelIndex
            {
                get { return _CommandString.Channel; }
                set { _CommandString.Channel = value; }
            }
            /// <summary>
            /// Returns whatever the packet has gathered; this class does no decoding of its own.
            /// </summary>
            public short[] GetData()
            {
                return (baseCommand as TDASCommandPacketBase).GetData();
            }
            public int GetExpectedBytes()
            {
                return (baseCommand as TDASCommandPacketBase).GetExpectedBytes();
            }
            /// <summary>
            /// The object is fetched from packet slot 0 on every access, and it is null if that
            /// slot holds another type.
            /// </summary>
            DownloadCommandString _CommandString
            {
                get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as DownloadCommandString; }
            }

            /// <summary>
            /// FirstPoint and LastPoint are passed through unchecked, so their order and range are
            /// left to the caller.
            /// </summary>
            public long FirstPoint
            {
                get { return _CommandString.FirstPoint; }
                set { _CommandString.FirstPoint = value; }
            }

            public long LastPoint
            {
                get { return _CommandString.LastPoint; }
                set { _CommandString.LastPoint = value; }
            }


            public Download(ICommunication sock)
                : base(sock)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new DownloadCommandString());
                // The packet is switched to MDB mode and set to rebuild its bytes before it is
                // stored.
                cmd.UseMDBMode = true;
                cmd.RebuildBytes = true;
                baseCommand = cmd;
            }

            public Download(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new DownloadCommandString());
                cmd.UseMDBMode = true;
                cmd.RebuildBytes = true;
                baseCommand = cmd;
            }

            protected override void ProcessData()
            {
                // The payload is read through GetData, so no text is parsed and the response
                // string is left empty.
                _responseData = "";
            }
        }
    }
}
