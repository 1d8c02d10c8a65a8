/*
 * Reads the TOM switch state. The constructors wrap a "TEST ARMST" command string in a
 * TDASCommandPacketBase. ProcessData parses the reply's space-separated KEY=VALUE tokens into a
 * switch mode and a fault flag. Both getters parse lazily, calling ProcessData while _responseData
 * is still null.
 */
using RALMEDEX.DASLib.Communication;
using System;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class GetTOMSwitch : CommandBase
    {

        public enum TomSwitchMode
        {
            Armed, Safe, Fail
        }

        #region FIELDS

        TomSwitchMode _switchMode;
        bool _switchFault;

        #endregion FIELDS

        #region PROPERTIES

        public TomSwitchMode SwitchMode
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _switchMode;
            }
        }

        public bool SwitchFault
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _switchFault;
            }
        }

        /// <summary>
        /// Forwards to the packet, and setting it also switches the packet from the rack prefix to
        /// the module digit.
        /// </summary>
        public int ModuleIndex
        {
            get
            {
                return (baseCommand as TDASCommandPacketBase).ModuleIndex;
            }
            set
            {
                (baseCommand as TDASCommandPacketBase).ModuleIndex = value;
            }
        }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        public GetTOMSwitch(ICommunication sock) : base(sock)
        {
            var command = new TDASCommandPacketBase(new GetTOMSwitchCommandString());
            base.baseCommand = command;
            // Makes ToBytes clear the command string's cached bytes on every build.
            command.RebuildBytes = true;
        }

        public GetTOMSwitch(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            var command = new TDASCommandPacketBase(new GetTOMSwitchCommandString());
            base.baseCommand = command;
            command.RebuildBytes = true;
        }
        #endregion CONSTRUCTORS

        protected override void ProcessData()
        {
            //->Fields
            base.ProcessData();
            // Nothing is parsed if base processing left no response.
            if (_responseData == null)
            {
                return;
            }

            // Example: "SS=arm SF=FLT" gives Armed and a fault. Tokens without exactly one '=' are
            // skipped, and so are unknown keys.
            string[] parts = ResponseData.Split(' ');

            foreach(string v in parts)
            {
                var kvp = v.Split('=');
                if(2 == kvp.Length)
                {
                    switch(kvp[0])
                    {
                        case "SS": // Switch State
                            // The value is compared in upper case, so "safe" and "SAFE" both
                            // match; any value other than SAFE or ARM maps to Fail.
                            switch (kvp[1].ToUpper())
                            {
                                case "SAFE":
                                    _switchMode = TomSwitchMode.Safe;
                                    break;
                                case "ARM":
                                    _switchMode = TomSwitchMode.Armed;
                                    break;
                                default:
                                    _switchMode = TomSwitchMode.Fail;
                                    break;
                            }
                            break;
                        case "SF": // Switch Fault
                            // Only FLT sets the fault; any other value clears it.
                            if (kvp[1].ToUpper() == "FLT")
                                _switchFault = true;
                            else
                                _switchFault = false;
                            break;
                    }
                }
            }
        }
    }

}
