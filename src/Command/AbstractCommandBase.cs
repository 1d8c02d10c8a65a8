using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    /// <summary>
    /// Sends a command's packet through the recorder link and collects the reply until the packet
    /// says it is complete.
    /// </summary>
    public abstract class AbstractCommandBase
    {
        private class CommandReport : ICommandReport
        {
            public byte[] ReceivedBytes { get; set; }
            public object State { get; set; }
        }

        private readonly int _timeoutMillisec;
        protected ICommunication recorder;
        protected CommandPacketBase baseCommand;
        protected CommandPacketBase baseResponse;

        /// <summary>
        /// When set, replies are logged as well as the commands sent.
        /// </summary>
        public bool LogCommands { get; set; }

        protected AbstractCommandBase(ICommunication sock, int timeoutMillisec)
        {
            recorder = sock;
            _timeoutMillisec = timeoutMillisec;
        }

        protected abstract CommandPacketBase GetCommandPacket();
        protected abstract CommandPacketBase GetCommandPacket(byte[] buffer);

        /// <summary>
        /// Sends the command and waits for the whole reply; raises TimeoutException when the
        /// reply is not complete within the command's timeout.
        /// </summary>
        public virtual void SyncExecute()
        {
            byte[] received = Exchange(null, null);
            if (received == null)
            {
                throw new TimeoutException("no complete reply to " + baseCommand.GetCommand(0) + " within " + _timeoutMillisec + " ms");
            }
            baseResponse = GetCommandPacket(received);
            LogCommand(false);
        }

        /// <summary>
        /// Sends the command and hands each complete reply to callback, reading on while it asks
        /// for more; ends without error when the command's timeout runs out.
        /// </summary>
        public virtual void Execute(Func<ICommandReport, CommandReceiveAction> callback, object state)
        {
            byte[] received = Exchange(callback, state);
            if (received != null && received.Length > 0)
            {
                baseResponse = GetCommandPacket(received);
                LogCommand(false);
            }
        }

        /// <summary>
        /// Without a callback, returns the reply once complete, or null when the time runs out.
        /// With one, reads until it stops reading or the time runs out and returns all received.
        /// </summary>
        private byte[] Exchange(Func<ICommandReport, CommandReceiveAction> callback, object state)
        {
            LogCommand(true);
            recorder.Send(baseCommand.ToBytes());
            Stopwatch clock = Stopwatch.StartNew();
            MemoryStream received = new MemoryStream();
            byte[] buffer = new byte[4096];
            long left;
            while ((left = _timeoutMillisec - clock.ElapsedMilliseconds) > 0)
            {
                int count = recorder.Receive(buffer, (int)left);
                if (count <= 0)
                {
                    continue;
                }
                received.Write(buffer, 0, count);
                if (baseCommand.VerifyPacket(received.ToArray()) != PacketState.PACKET_COMPLETE)
                {
                    continue;
                }
                if (callback == null)
                {
                    return received.ToArray();
                }
                if (callback(new CommandReport { ReceivedBytes = received.ToArray(), State = state }) != CommandReceiveAction.CONTINUE_READING)
                {
                    break;
                }
            }
            return callback == null ? null : received.ToArray();
        }

        public virtual void CommandToString(ref List<List<string>> lines)
        {
            AddHeader(lines);
        }

        public virtual void ResponseToString(ref List<List<string>> lines)
        {
            AddHeader(lines);
        }

        private void AddHeader(List<List<string>> lines)
        {
            lines.Add(new List<string> { baseCommand.Type, baseCommand.SequenceNumber.ToString(), baseCommand.GetCommand(0) });
        }

        protected virtual void LogCommand(bool sending)
        {
        }
    }
}
