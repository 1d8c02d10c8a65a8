/*
 * Starts data monitoring. It wraps an MD command string in a TDASCommandPacketBase and exposes the
 * module, sample rate and report rate as integers. Execute runs the command with CommandCallback.
 */
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class MonitorData : CommandBase
    {
        TDASCommandPacketBase _command
        {
            get { return (baseCommand as TDASCommandPacketBase); }
        }

        MonitorDataCommandString _mdCommand
        {
            // The packet holds a single command string, at index 0.
            get { return _command.GetCommandStringObject(0) as MonitorDataCommandString; }
        }

        /// <summary>
        /// Setting it puts the packet into module addressing with one digit from 0 to 9.
        /// </summary>
        public int ModuleIndex
        {
            get
            {
                return _command.ModuleIndex;
            }
            set
            {
                _command.ModuleIndex = value;
            }
        }

        public int SampleRate
        {
            get
            {
                // The rates are stored as text on the command string and parsed back here; setting
                // 50 stores "50".
                return int.Parse(_mdCommand.SampleRate);
            }
            set
            {
                _mdCommand.SampleRate = value.ToString();
            }
        }

        public int ReportRate
        {
            get
            {
                return int.Parse(_mdCommand.ReportRate);
            }
            set
            {
                _mdCommand.ReportRate = value.ToString();
            }
        }
        #region CONSTRUCTORS
        public MonitorData(ICommunication sock) : base(sock)
        {
            base.baseCommand = new TDASCommandPacketBase(new MonitorDataCommandString());
            // Rebuilt on each send, so rates set after construction reach the wire.
            _command.RebuildBytes = true;
        }

        public MonitorData(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            base.baseCommand = new TDASCommandPacketBase(new MonitorDataCommandString());
            _command.RebuildBytes = true;
        }
        #endregion CONSTRUCTORS

        public void Execute()
        {
            this.Execute(CommandCallback, this);
        }
        /// <summary>
        /// Returns CONTINUE_READING whatever the report contains.
        /// </summary>
        public CommandReceiveAction CommandCallback(ICommandReport report)
        {
            return CommandReceiveAction.CONTINUE_READING;
        }


    }

}
