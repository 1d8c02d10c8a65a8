/*
 * Holds a packet's sequence number, type and descriptions keyed by index, while subclasses supply
 * the byte form, the completeness check, sequence advancing and CRCs.
 */
using System.Collections.Generic;

namespace RALMEDEX.DASLib.Command
{
    /// <summary>
    /// One block sent to or received from a recorder.
    /// </summary>
    public abstract class CommandPacketBase
    {
        private readonly Dictionary<int, string> _commands = new Dictionary<int, string>();

        public ushort SequenceNumber { get; set; }
        public string Type { get; set; }

        public void SetCommand(int index, string description)
        {
            _commands[index] = description;
        }

        public string GetCommand(int index)
        {
            // An index never set gives an empty string instead of throwing, and setting an index
            // again replaces its description.
            return _commands.TryGetValue(index, out string description) ? description : "";
        }

        public abstract byte[] ToBytes();
        public abstract object ConvertByteToCommandType(byte b);
        public abstract PacketState VerifyPacket(byte[] Bytes);
        public abstract void GetNextSequenceNumber();
        public abstract void ComputeCRCs();
    }
}
