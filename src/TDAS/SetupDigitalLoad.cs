/*
 * Configures a digital output for one module channel through the "SCL" command. Each setter
 * validates its value and writes it straight into the SetupDigitalLoadCommandString held by the
 * packet, which turns the settings into the parameter text. ProcessData then rejects any reply
 * that contains "err" anywhere.
 */
using System;
using System.Linq;

using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class SetupDigitalLoad : CommandBase
    {
        public enum OutputModes
        {
            VHL,
            CCNO,
            CCNC,
            VLH
        };


        /// <summary>
        /// The command string is fetched from the packet on each access rather than stored, so
        /// every setter edits the packet's own command string. The as-cast yields null if the
        /// object is of another type.
        /// </summary>
        private SetupDigitalLoadCommandString _commandString { get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as SetupDigitalLoadCommandString; } }
        public int ChannelNumber { set  { _commandString.Channel = value; } }

        public string UserChannelNumber 
        { 
            set { 
                    // The length counts any quotes, so a quoted value has two characters fewer for
                    // content; a quoted AB is 4 characters long.
                    if (value.Length>4)
                    { 
                       throw new Exception("Channel number must be 4 characters or less");
                    }
                    // Only the presence of a quote is checked, not its position: a quoted A B
                    // passes, while an unquoted A B throws.
                    if (value.Contains(' ') && !value.Contains('\"'))
                    { 
                       throw new Exception("spaces must be within quotes");
                    }
                    _commandString.UserChannelNumber = value;
                } 
        }   

        public OutputModes OutputMode 
        { 
            set 
            {
                    // The four enum members map to 5VHL, CCNO, CCNC and 5VLH. The 5VLH starting
                    // value is used only for a number cast to OutputModes that matches no member.
                    string s = "5VLH";
                    switch(value)
                    {
                        case OutputModes.CCNO:
                        case OutputModes.CCNC:
                            s = value.ToString();
                            break;
                        case OutputModes.VHL:
                            s = "5VHL";
                            break;
                        case OutputModes.VLH:
                            s = "5VLH";
                            break;

                    }
                        
                    _commandString.Mode = s;
            } 
        }

        public double DelayMS 
        { 
            get
            {
                return _commandString.DelayMS;
            }
            set
            {
                _commandString.DelayMS = value;
            }
        }
        public double DurationMS 
        {
            get
            {
                return _commandString.DurationMS;
            }
            set
            {
                _commandString.DurationMS = value;
            }
        }
        public string Location
        {
            set
            {
                // Accepts up to 16 characters, quotes included. The space rule is the same as for
                // UserChannelNumber.
                if (value.Length > 16)
                {
                    throw new Exception("Location must be less than 16 characters");
                }
                if (value.Contains(' ') && !value.Contains('\"'))
                {
                    throw new Exception("spaces must be within quotes");
                }
                _commandString.UserChannelLocation = value;
            }
        }

        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        public SetupDigitalLoad(ICommunication sock) : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDigitalLoadCommandString());
            this.baseCommand = commandPacketBase;
            commandPacketBase.RebuildBytes = true;
        }
        public SetupDigitalLoad(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDigitalLoadCommandString());
            this.baseCommand = commandPacketBase;
            commandPacketBase.RebuildBytes = true;
        }

        #region overrides
        protected override void ProcessData()
        {
            base.ProcessData();
            // The base parse already throws on a reply that starts with "err". This check also
            // catches "err" later in the text and in any case, as in "OK ERR 5".
            if (ResponseData.ToLower().Contains("err"))
            {
                throw new Exception("SetupChannelLoad failed (digital)- " + ResponseData);
            }
        }
        #endregion
    }
}
