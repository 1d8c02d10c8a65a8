/*
 * Builds TDAS command packets and decides when their replies are complete. ToBytes turns a packet
 * built from a CommandString into a 536-byte block: a 24-byte header, an address, the command
 * bytes, then zero padding. VerifyPacket treats a reply as complete at its first CR LF. In MDB
 * mode it instead cuts the reply into MDB_BLOCK units and counts their data bytes against the
 * total given in a start block, and GetData joins the samples. A packet built from a byte array
 * returns those bytes from ToBytes.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TDASCommandPacketBase : CommandPacketBase
    {
        #region FIELDS

        private bool _allModule;
        private readonly static byte[] GENERIC_MEMORY_ADDRESS = new byte[8];
        private readonly List<CommandString> _CommandStrings = new List<CommandString>();
        /// <summary>
        /// Only one command string fits; AddCommand throws TOO_MANY_COMMANDS for a second one.
        /// </summary>
        private const int MAX_CMD = 1;
        private const int MAX_CMD_SIZE = 512;
        public const int CDB_SIZE = 536;
        private readonly byte _CDBId;
        private readonly byte _CDBQueue;
        private byte _CharWait;
        private int _ReplyWait;
        private readonly byte[] _Reserved;
        private readonly int _rackId;
        private readonly List<MDB_BLOCK> _data = new List<MDB_BLOCK>();
        /// <summary>
        /// Set only by the byte-array constructor; when present, ToBytes returns it unchanged.
        /// </summary>
        private readonly byte[] _responseBytes;
        /// <summary>
        /// _expectedBytes comes from the start block, _bytesSoFar sums the dataSize of later
        /// blocks, and _curOffset marks where the next block search begins; all three persist
        /// between VerifyPacket calls.
        /// </summary>
        private int _expectedBytes;
        private int _bytesSoFar;
        private bool _bUseMDBMode;
        private int _curOffset;
        private bool _bRebuildBytes;
        /// <summary>
        /// A space means no module digit is written; otherwise this holds one character from '0' to
        /// '9'.
        /// </summary>
        private char _moduleIndex = ' ';
        private readonly byte[] _memoryAddress = GENERIC_MEMORY_ADDRESS;

        #endregion FIELDS

        #region PROPERTIES

        public bool RackCommand
        {
            get { return _CommandStrings[0].RackCommand; }
            set { _CommandStrings[0].RackCommand = value; }
        }

        public int ModuleIndex
        {
            get { return Int32.Parse(_moduleIndex.ToString()); }
            set
            {
                // Only one digit fits in the single address byte: 7 is written as '7', while 12
                // throws.
                if (value > 9)
                {
                    throw new Exception("ModuleIndex must be <10 for this command: " + value.ToString());
                }
                _moduleIndex = value.ToString()[0];
                // Setting a module always moves the packet from the rack prefix to module
                // addressing.
                RackCommand = false;
            }
        }

        public bool AllModule
        {
            get { return _allModule; }
            set { _allModule = value; }
        }

        public bool RebuildBytes
        {
            get { return _bRebuildBytes; }
            set { _bRebuildBytes = value; }
        }

        public bool ExpectsData
        {
            get { return _CommandStrings[0].ExpectsData; }
            set
            {
                _CommandStrings[0].ExpectsData = value;
            }
        }

        public byte CharWait
        {
            get { return _CharWait; }
            set { _CharWait = value; }
        }

        public int ReplyWait
        {
            get { return _ReplyWait; }
            set { _ReplyWait = value; }
        }

        #endregion PROPERTIES

        public override byte[] ToBytes()
        {
            if (_responseBytes != null)
            {
                return _responseBytes;
            }

            // Header layout: id, queue flag, command count, character wait, ReplyWait as four
            // bytes in the machine's byte order, four reserved bytes, the rack id as big-endian,
            // then eight address bytes; 1+1+1+1+4+4+4+8 = 24 bytes.
            var commandStream = new MemoryStream(CDB_SIZE);
            commandStream.WriteByte(_CDBId);
            commandStream.WriteByte(_CDBQueue);
            commandStream.WriteByte(Convert.ToByte(_CommandStrings.Count));
            commandStream.WriteByte(_CharWait);
            commandStream.Write(BitConverter.GetBytes(_ReplyWait), 0, sizeof(int));
            commandStream.Write(_Reserved, 0, _Reserved.Length);
            commandStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_rackId)), 0, 4);
            commandStream.Write(_memoryAddress, 0, _memoryAddress.Length);

            // Rack commands get the four-character prefix "1000". Otherwise '*' is written when
            // AllModule is set, and the module digit when one is set, so a module command carries
            // zero, one or two address bytes.
            if (RackCommand)
            {
                commandStream.Write(new byte[] { (byte)'1', (byte)'0', (byte)'0', (byte)'0' }, 0, 4);
            }
            else
            {
                if (AllModule)
                {
                    commandStream.WriteByte(Convert.ToByte('*'));
                }
                if (_moduleIndex != ' ')
                {
                    commandStream.WriteByte(Convert.ToByte(_moduleIndex));
                }
            }

            foreach (CommandString cs in _CommandStrings)
            {
                // Clears each command string's cache first, so parameter values changed since the
                // last build are encoded again; without this the first build's bytes are reused.
                if (_bRebuildBytes)
                {
                    cs.RebuildBytes();
                }
                commandStream.Write(cs.GetBytes(), 0, cs.Length);
            }
            ////pad CDB size to CDB_SIZE with 0's
            if (commandStream.Length < CDB_SIZE)
            {
                // Pads with zeros to 536 bytes. Content past 536 is not truncated, but AddCommand
                // limits command text to 508 bytes, which fits after the 24-byte header and the
                // 4 address bytes.
                commandStream.Write(new byte[CDB_SIZE - (int)(commandStream.Length)], 0, CDB_SIZE - (int)(commandStream.Length));
            }

            return commandStream.ToArray();
        }

        public override object ConvertByteToCommandType(byte b)
        {
            throw new NotImplementedException();
        }

        public bool UseMDBMode
        {
            get { return _bUseMDBMode; }
            set { _bUseMDBMode = value; }
        }

        public int GetExpectedBytes()
        {
            return _expectedBytes;
        }

        public short[] GetData()
        {
            List<short> data = new List<short>();
            // Starts at index 1, so the first stored block is left out; only blocks with a
            // positive dataSize contribute samples.
            for (int i = 1; i < _data.Count; i++)
            {
                MDB_BLOCK block = _data[i];
                if (block.HasData)
                {
                    data.AddRange(block.GetData());
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Answers PACKET_COMPLETE or NEED_MORE_DATA for the given bytes. In MDB mode the offset
        /// fields persist between calls, so Bytes is read as the whole reply received so far.
        /// </summary>
        public override PacketState VerifyPacket(byte[] Bytes)
        {
            //we expect no bytes, but we got something
            if (ExpectsData == false && Bytes.Length != 0)
            {//so sleep
                // When no data is expected, any bytes end the packet after a half-second pause; an
                // empty array falls through to the checks below.
                Thread.Sleep(500);
                return PacketState.PACKET_COMPLETE;
            }
            if (_bUseMDBMode)
            {
                if (_curOffset == 0) //check for prefix
                {
                    int offset = -1;
                    // Searches the hyphenated hex text, where each byte takes three characters, so
                    // offset is a text position and is used only to test whether a delimiter is
                    // present.
                    string s = BitConverter.ToString(Bytes);
                    try
                    {
                        offset = s.IndexOf(MDB_BLOCK.DELIM_STRING, 1);
                    }
                    catch (Exception)
                    {
                    }
                    if (offset < 0)
                    {
                        return PacketState.NEED_MORE_DATA;
                    }
                    else if (offset > 0)
                    {
                        //just be safe drop first block in this case
                        //as it may not be complete
                        for (int i = 1; i < Bytes.Length - MDB_BLOCK.DELIM_BYTES.Length; ++i)
                        {
                            // Both this scan and the text search start past position 0, so a
                            // delimiter at the very first byte is passed over and parsing begins
                            // at the next one.
                            if (Bytes[i] == MDB_BLOCK.DELIM_BYTES[0]
                                && Bytes[i + 1] == MDB_BLOCK.DELIM_BYTES[1]
                                && Bytes[i + 2] == MDB_BLOCK.DELIM_BYTES[2]
                                && Bytes[i + 3] == MDB_BLOCK.DELIM_BYTES[3])
                            {
                                _curOffset = i;
                                break;
                            }
                        }
                    }
                }

                // Each pass takes one block while at least 1076 bytes remain past the offset. It
                // moves _curOffset to the next delimiter at or after it, if one is found, copies
                // DMA_BLOCK_SIZE bytes, and advances past them.
                while (Bytes.Length - _curOffset >= MDB_BLOCK.DMA_BLOCK_SIZE)
                {
                    byte[] buff;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        for (int i = _curOffset; i < Bytes.Length - MDB_BLOCK.DELIM_BYTES.Length; ++i)
                        {
                            if (Bytes[i] == MDB_BLOCK.DELIM_BYTES[0]
                                && Bytes[i + 1] == MDB_BLOCK.DELIM_BYTES[1]
                                && Bytes[i + 2] == MDB_BLOCK.DELIM_BYTES[2]
                                && Bytes[i + 3] == MDB_BLOCK.DELIM_BYTES[3])
                            {
                                _curOffset = i;
                                break;
                            }
                        }
                        // Copies 1076 bytes from the delimiter once they have all arrived.
                        if (Bytes.Length - _curOffset < MDB_BLOCK.DMA_BLOCK_SIZE)
                            break;
                        ms.Write(Bytes, _curOffset, MDB_BLOCK.DMA_BLOCK_SIZE);
                        _curOffset += MDB_BLOCK.DMA_BLOCK_SIZE;
                        buff = ms.ToArray();
                    }
                    MDB_BLOCK b = new MDB_BLOCK(buff);
                    _data.Add(b);

                    // A block that does not begin with the delimiter ends the packet at once.
                    if (b.GetField(MDB_BLOCK.MDB_Fields.delim) == MDB_BLOCK.DELIM_PATTERN)
                    {
                        if (b.GetField(MDB_BLOCK.MDB_Fields.key) == MDB_BLOCK.MEM_KEY_START)
                        {
                            // The start block (key MEM_KEY_START) carries ASCII text 5 bytes into
                            // its data area. The first space-separated token of those 10
                            // characters is the expected byte total: "4096 ..." sets 4096.
                            string[] sa = Encoding.ASCII.GetString(buff, MDB_BLOCK.MDB_BLOCK_SIZE + 5, 10).Split(' ');
                            _expectedBytes = Convert.ToInt32(sa[0]);
                        }
                        else
                        {
                            _bytesSoFar += b.GetField(MDB_BLOCK.MDB_Fields.dataSize);
                            // Example: with 4096 bytes expected and 1024-byte blocks, the fourth
                            // data block completes the packet. While no start block has set a
                            // total, data blocks never complete it.
                            if ((_bytesSoFar >= _expectedBytes) && (_expectedBytes != 0))
                            {
                                return PacketState.PACKET_COMPLETE;
                            }
                        }
                    }
                    else
                        return PacketState.PACKET_COMPLETE;
                }
                return PacketState.NEED_MORE_DATA;
            }
            else if (Encoding.ASCII.GetString(Bytes).IndexOf("\r\n") >= 0)
            {
                // Outside MDB mode a reply is complete once CR LF appears anywhere in it.
                return PacketState.PACKET_COMPLETE;
            }
            return PacketState.NEED_MORE_DATA;
        }

        /// <summary>
        /// Shared by every packet in the process. The lock stops two constructors from taking the
        /// same number, and the ushort wraps from 65535 back to 0.
        /// </summary>
        private static ushort GlobalSequenceNumber = 0;
        private static object GlobalSequenceNumberLock = new Object();

        public override void GetNextSequenceNumber()
        {
            lock (GlobalSequenceNumberLock)
            {
                SequenceNumber = GlobalSequenceNumber;
                GlobalSequenceNumber++;
            }
        }
        public override void ComputeCRCs()
        {
            //nothing to compute
        }

        private void AddCommand(CommandString commandString)
        {
            // Only a count of 0 passes, so the constructor's call is the single one allowed.
            if ((_CommandStrings.Count + 1) > MAX_CMD)
            {
                throw new CommandPacketException(CommandPacketException.ERROR_CODES.TOO_MANY_COMMANDS, CommandPacketException.ERROR_CODES.TOO_MANY_COMMANDS.ToString());
            }

            int sum = commandString.Length;
            foreach (var c in _CommandStrings)
            {
                sum += c.Length;
            }
            // Total command text, including CR LF, is limited to 512 bytes less the 4 address
            // bytes, so header, address and commands fit in the 536-byte block.
            if (sum > MAX_CMD_SIZE - 4)
            {
                throw new CommandPacketException(CommandPacketException.ERROR_CODES.TOO_MANY_BYTES, CommandPacketException.ERROR_CODES.TOO_MANY_BYTES.ToString());
            }

            _CommandStrings.Add(commandString);
            SetCommand(0, commandString.GetCommandDescription());
            this.Type = "TDAS";
        }

        public TDASCommandPacketBase(CommandString cs)
        {
            // A sequence number is taken before AddCommand, so a constructor that throws still
            // uses one up.
            GetNextSequenceNumber();
            _CDBId = 1;
            _CDBQueue = Convert.ToByte(false);
            _CharWait = (byte)' ';
            _ReplyWait = 30;
            _Reserved = new byte[4];
            _rackId = 1006;
            AddCommand(cs);
        }

        public TDASCommandPacketBase(byte[] buffer)
        {
            // Keeps the received bytes as they are; no command string is added, so _CommandStrings
            // stays empty.
            _responseBytes = buffer;
            SetCommand(0, "");
            this.Type = "TDAS";
        }

        public string GetCommandString(int index)
        {
            return _CommandStrings[index].GetCommandPortion();
        }

        public CommandString GetCommandStringObject(int index)
        {
            return _CommandStrings[index];
        }

        public string ToCommandString()
        {
            byte[] rawData = ToBytes();
            // Skips the 24-byte header and removes CR LF, so the text starts with the address
            // bytes and keeps the zero padding as NUL characters.
            return Encoding.ASCII.GetString(rawData, 24, rawData.Length - 24).Replace("\r\n", "");
        }
    }
}
