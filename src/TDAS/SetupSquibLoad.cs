/*
 * Two classes set up the electrical load of one squib channel. SetupSquibLoadCommandString holds
 * the settings and turns them into the ASCII parameter text for the "SCL" command. SetupSquibLoad
 * is the caller-facing command that wraps it in a TDASCommandPacketBase and offers typed setters.
 * The wrapper stores no values of its own: each property reads or writes command string object 0
 * of the packet through _commandString, so the settings are whatever was last set when
 * GetParameters builds the text. Enum and Boolean setters become single letters, and the two text
 * setters check length and quoting before storing. After a reply, ProcessData throws if the
 * response contains "err" in any letter case.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// Each setting starts at a default that GetParameters can send as-is: every mode letter is
    /// 'F', the numbers are zero except OutputCurrent at 2.0, and both user strings are "SQ".
    /// </summary>
    class SetupSquibLoadCommandString : CommandString
    {
        private int _channel = 1;
        public int Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <summary>
        /// 'F' is none of the letters the FireMode setter of SetupSquibLoad writes ('A', 'D', 'C'),
        /// so this default is only sent if that setter is never called.
        /// </summary>
        private char _FireMode = 'F';
        public char FireMode
        {
            get { return _FireMode; }
            set { _FireMode = value; }
        }

        /// <summary>
        /// The MeasurementType setter of SetupSquibLoad only writes 'I' or 'V', so 'F' is sent only
        /// while that setter has not been used.
        /// </summary>
        private char _measurementMode = 'F';
        public char MeasurementMode
        {
            get { return _measurementMode; }
            set { _measurementMode = value; }
        }

        private char _currentFilterOption = 'F';
        public char CurrentFilterOption
        {
            get { return _currentFilterOption; }
            set { _currentFilterOption = value; }
        }

        private char _voltageFilterOption = 'F';
        public char VoltageFilterOption
        {
            get { return _voltageFilterOption; }
            set { _voltageFilterOption = value; }
        }

        private Double _delayMS = 0.0;
        public Double DelayMS
        {
            get { return _delayMS; }
            set { _delayMS = value; }
        }

        private Double _durationMS = 0.0;
        public Double DurationMS
        {
            get { return _durationMS; }
            set { _durationMS = value; }
        }

        private Double _squibResistanceMin = 0.0;
        public Double SquibResistanceMin
        {
            get { return _squibResistanceMin; }
            set { _squibResistanceMin = value; }
        }

        private Double _squibResistanceMax = 0.0;
        public Double SquibResistanceMax
        {
            get { return _squibResistanceMax; }
            set { _squibResistanceMax = value; }
        }

        private Double _outputCurrent = 2.0;
        public Double OutputCurrent
        {
            get { return _outputCurrent; }
            set { _outputCurrent = value; }
        }

        /// <summary>
        /// This string is sent raw as its own space-separated token, which is why SetupSquibLoad
        /// rejects unquoted spaces before storing a value here.
        /// </summary>
        private string _userChannelNumber = "SQ";
        public string UserChannelNumber
        {
            get { return _userChannelNumber; }
            set { _userChannelNumber = value; }
        }

        private string _userChannelLocation = "SQ";
        public string UserChannelLocation
        {
            get { return _userChannelLocation; }
            set { _userChannelLocation = value; }
        }

        public SetupSquibLoadCommandString()
            : base()
        {
            // This command string starts as a non-rack command; nothing else in this file changes
            // RackCommand afterwards.
            this.RackCommand = false;
        }

        protected override string _CommandDescription
        {
            get { return "SetupChannelLoad (SQUIB)- SCL"; }
        }

        protected override string _CommandString
        {
            get { return "SCL"; }
        }

        /// <summary>
        /// Builds the text that follows the "SCL" command word from the current property values, in
        /// a fixed order of channel, mode letters, five numbers and two user strings.
        /// </summary>
        public override byte[] GetParameters()
        {
            // Four mode characters are packed into one token after "S<channel>". With the defaults
            // this gives " S1 FFFF 0 0 0 0 2 SQ SQ". The numbers use the "g" format with a '.'
            // decimal point whatever the culture.
            string parameters = string.Format(CultureInfo.InvariantCulture, " S{0} {1}{2}{3}{4} {5:g} {6:g} {7:g} {8:g} {9:g} {10} {11}", Channel,
                FireMode, MeasurementMode, CurrentFilterOption, VoltageFilterOption,
                DelayMS, DurationMS, SquibResistanceMin, SquibResistanceMax, OutputCurrent,
                UserChannelNumber, UserChannelLocation);
            // Encoding.ASCII turns any non-ASCII character in the user strings into '?'.
            return Encoding.ASCII.GetBytes(parameters);
        }
    }

    /// <summary>
    /// Most properties are write-only, so callers cannot read back the mode letters, the channel or
    /// the user strings through this class.
    /// </summary>
    public class SetupSquibLoad : CommandBase
    {
        /// <summary>
        /// The FireMode setter maps these to 'D', 'C' and 'A' in the command text.
        /// </summary>
        public enum FireModes
        {
            CapacitorDischarge,         // D 	- Discharge
            ConstantCurrent,            // C 	- Constant Current
            AlternatingCurrent,         // A 	- Alternating Current
        }

        public enum MeasurementTypes
        {
            Insertion,                   // I	- insertion
            Voltage,                    // V	- voltage
        }

        private SetupSquibLoadCommandString _commandString
        {
            get
            {
                // Command string object 0 is the SetupSquibLoadCommandString that the constructors
                // place in the packet. The "as" casts yield null if baseCommand or that object has
                // another type, and the caller then gets a NullReferenceException.
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as SetupSquibLoadCommandString;
            }
        }

        public int ChannelNumber
        {
            set { _commandString.Channel = value; }
        }

        public string UserChannelNumber
        {
            set
            {
                // A null value throws NullReferenceException here. Four characters are still
                // accepted, and "CH12" passes this check.
                if (value.Length > 4)
                {
                    throw new System.Exception("Channel number must be 4 characters or less");
                }

                // A space is only allowed when the value also holds a double quote somewhere. For
                // example, "A B" throws, while "\"A B\"" is stored. The position of the quote is
                // not checked.
                if (value.Contains(' ')
                    && !value.Contains('\"'))
                {
                    throw new System.Exception("spaces must be within quotes");
                }
                _commandString.UserChannelNumber = value;
            }
        }

        public FireModes FireMode
        {
            set
            {
                switch (value)
                {
                    case FireModes.AlternatingCurrent:
                        _commandString.FireMode = 'A';
                        break;
                    case FireModes.CapacitorDischarge:
                        _commandString.FireMode = 'D';
                        break;
                    case FireModes.ConstantCurrent:
                        _commandString.FireMode = 'C';
                        break;
                    default:
                        // The three named values are all handled above, so this is reached only
                        // for an integer cast to FireModes.
                        throw new System.NotSupportedException("Unknown FireMode" + value.ToString());
                }
            }
        }

        public MeasurementTypes MeasurementType
        {
            set
            {
                switch (value)
                {
                    case MeasurementTypes.Insertion:
                        _commandString.MeasurementMode = 'I';
                        break;
                    case MeasurementTypes.Voltage:
                        _commandString.MeasurementMode = 'V';
                        break;
                    default:
                        throw new System.NotSupportedException("Unknown measurementtype " + value.ToString());
                }
            }
        }

        public Boolean BypassCurrentFilter
        {
            // true sends 'B', and false restores the default 'F'.
            set { _commandString.CurrentFilterOption = (value ? 'B' : 'F'); }
        }

        public Boolean VoltageFilter
        {
            // Uses the same 'B'/'F' letters as the current filter: true filters, false bypasses.
            set { _commandString.VoltageFilterOption = (value ? 'F' : 'B'); }
        }

        public Double DelayMS
        {
            get { return _commandString.DelayMS; }
            set { _commandString.DelayMS = value; }
        }

        public Double DurationMS
        {
            get { return _commandString.DurationMS; }
            set { _commandString.DurationMS = value; }
        }

        public string Location
        {
            set
            {
                // The check uses ">", so a 16-character location is still accepted. Null throws
                // NullReferenceException.
                if (value.Length > 16)
                {
                    throw new System.Exception("Location must be less than 16 characters");
                }

                // This follows the same rule as UserChannelNumber: unquoted spaces would split the
                // value into extra tokens in the "SCL" text.
                if (value.Contains(' ')
                    && !value.Contains('\"'))
                {
                    throw new System.Exception("spaces must be within quotes");
                }
                _commandString.UserChannelLocation = value;
            }
        }

        public Double SquibResistanceMin
        {
            get { return _commandString.SquibResistanceMin; }
            set { _commandString.SquibResistanceMin = value; }
        }

        public Double SquibResistanceMax
        {
            get { return _commandString.SquibResistanceMax; }
            set { _commandString.SquibResistanceMax = value; }
        }

        public Double OutputCurrent
        {
            get { return _commandString.OutputCurrent; }
            set { _commandString.OutputCurrent = value; }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        /// <summary>
        /// Both constructors build the same packet around a new command string, so every instance
        /// owns its own settings.
        /// </summary>
        public SetupSquibLoad(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new SetupSquibLoadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public SetupSquibLoad(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new SetupSquibLoadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        protected override void ProcessData()
        {
            base.ProcessData();
            // ToLower makes the match ignore case, so "ERR", "Err" and any word containing "err"
            // all fail the command.
            if (ResponseData.ToLower().Contains("err"))
            {
                throw new System.Exception("SetupChannelLoad failed (squib)- " + ResponseData);
            }
        }
    }
}
