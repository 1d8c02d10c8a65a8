using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;
using RALMEDEX.Utilities;
using RALMEDEX.Utilities.Logging;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// A TDAS Command object is a wrapper used to hold all of the logic for communicating with a recorder.
    /// This class is an abstraction of the CommandBase class and deals with data specific to TDAS commands,
    /// and provides a static class for Command logging.
    /// </summary>
    public class CommandBase : AbstractCommandBase
    {
        /// <summary>
        /// One logger is shared by every command instance and is created on first use.
        /// </summary>
        private static TextLogger _logger;
        protected string _responseData;

        /// <summary>
        /// The response is parsed lazily on first access. If the packet has not been received,
        /// ProcessData leaves it null and the next access tries again.
        /// </summary>
        public string ResponseData { get { 
            if (_responseData == null)
            {
                try
                { 
                    ProcessData();
                }
                catch (Exception ex)
                {
                    APILogger.Log("error: ", ex);
                    // This rethrow resets the exception's stack trace.
                    throw ex;
                }
            }
            return _responseData; } }
        /// <summary>
        /// Initializes a ResponsePacket object to hold the response from the device
        /// </summary>
        /// <param name="buffer">byte array received from the device</param>
        /// <returns>A valid ResponsePacket object</returns>
        protected override CommandPacketBase GetCommandPacket(byte[] buffer)
        {
            return new TDASCommandPacketBase(buffer);
        }
        protected override CommandPacketBase GetCommandPacket()
        {
            return this.baseCommand;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sock">Zeroconf Socket Object pointing to a working recorder</param>
        public CommandBase(ICommunication sock) : base(sock, 30000)
        {
        }


        public CommandBase(ICommunication sock, Int32 timeoutMillisec)
            : base(sock, timeoutMillisec)
        {}

        protected virtual void ProcessData()
        {
            TDASCommandPacketBase commandPacketBase = this.baseResponse as TDASCommandPacketBase;
            if (commandPacketBase == null)
            {
                return;
            }
            // The reply echoes the command. The payload is the text after the echo and its
            // separator character, up to the last CRLF. For example, "?N 12345\r\n" gives "12345".
            string dataReceived = Encoding.ASCII.GetString(commandPacketBase.ToBytes());
            TDASCommandPacketBase commandBase = baseCommand as TDASCommandPacketBase;
            int commandStart = dataReceived.IndexOf(commandBase.GetCommandString(0));
            int endIndex = dataReceived.LastIndexOf("\r\n");
            // The +1 skips the single character that follows the echoed command. A reply without
            // the echo is all payload, and an echo with nothing after it gives "".
            int length = commandBase.GetCommandString(0).Length + 1;
            int from = commandStart < 0 ? 0 : commandStart + length;
            this._responseData = dataReceived.Substring(from, Math.Max(endIndex - from, 0)).TrimStart();
            // The check ignores case and leading whitespace. The exception leaves _responseData
            // set, so later reads return the error text without throwing.
            if (this._responseData.ToLower().Trim().StartsWith("err"))
            {
                throw new InvalidOperationException(this._responseData);
            }
        }

        public override void CommandToString(ref List<List<string>> lines)
        {
            base.CommandToString(ref lines);
            lines[0].Add(this.recorder.SerialNumber);
            TDASCommandPacketBase commandPacketBase = this.baseCommand as TDASCommandPacketBase;
            lines.Add(new List<string>{commandPacketBase.ToCommandString()});
        }

        public override void ResponseToString(ref List<List<string>> lines)
        {
            base.ResponseToString(ref lines);
            lines[0].Add(this.recorder.SerialNumber);
            if (ResponseData != null)
            {
                lines.Add(new List<string> { ResponseData });
            }
        }

        public override void SyncExecute()
        {
            base.SyncExecute();
            // This check is case-sensitive, unlike the one in ProcessData.
            if (this.ResponseData != null && this.ResponseData.Contains("ERR"))
            {
                throw new Exception(this.ResponseData);
            }
        }
        protected override void LogCommand(bool sending)
        {
            base.LogCommand(sending);
            // Logging failures are swallowed so they cannot break a command exchange.
            try
            {
                if (_logger == null)
                {
                    // The path is relative to the current working directory.
                    _logger = new TextLogger("logs\\TDAScomm.log", WriteCycleExceptionHandler);
                }
                if (sending)
                {
                    TDASCommandPacketBase commandPacketBase = this.GetCommandPacket() as TDASCommandPacketBase;
                    if (commandPacketBase != null)
                    {
                        Log(commandPacketBase.ToCommandString());
                    }
                }
                else
                {
                    // Sent commands are always logged. Responses are logged only when LogCommands
                    // is set.
                    if (!this.LogCommands)
                    {
                        return;
                    }
                    Log(ResponseData);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Log(string message)
        {
            if (_logger == null)
                return;
            try
            {
                // Index {6} (milliseconds) is never referenced in the format, so timestamps have
                // one-second resolution.
                string textToLog = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} ({7}) [{8}] {9}\r\n", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, this.recorder.ConnectString, this.GetCommandPacket().SequenceNumber, message);
                _logger.LogMessage(textToLog);
            }
            catch (Exception)
            {
            }
        }

        private void WriteCycleExceptionHandler(Exception ex)
        {
            try
            {
                APILogger.Log("exception writing to Hearbeat log", ex);
            }
            catch (Exception)
            {
            }
        }
    }
}
