/*
 * Asks for the arm status and decodes the reply into a state plus six boolean flags. The
 * constructors only wrap the command text in a packet. Once a reply is stored in baseResponse,
 * ProcessData cuts out the text between "ARM: " and the first CRLF and walks its space-separated
 * tokens. KEY=VALUE tokens set the flags and bare words set the state. The Status getter runs that
 * parse on demand while the state is still UNDEFINED, but the flag getters never do, so they read
 * false until some parse has run.
 */
using System;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        class QueryArmStatusCommandString : CommandString
        {
            protected override string _CommandDescription
            {
                get { return "Query ARM status - ARM STAT READ"; }
            }

            protected override string _CommandString
            {
                get { return "ARM STAT READ"; }
            }
        }

        public class QueryArmStatus : CommandBase
        {
            /// <summary>
            /// UNDEFINED is the default and also marks Status as not yet parsed; no reply token
            /// maps to it.
            /// </summary>
            public enum ARMStatus
            {
                UNDEFINED,
                DONE,
                ARMED,
                REC,
                TRIG,
                FLASH,
                ARMING,
                FLASHWRITE,
                OFF,
                CAL
            };

            ARMStatus _status;
            public ARMStatus Status
            {
                get
                {
                    // A reply that names no state leaves UNDEFINED in place, so every read of
                    // Status parses again.
                    if (_status == ARMStatus.UNDEFINED)
                        ProcessData();
                    return _status;
                }
            }

            bool _rackFault;
            public bool RackFault { get { return _rackFault; } }
            bool _lowPower;
            public bool LowPower { get { return _lowPower; } }
            bool _hardwareTrigger;
            public bool HardwareTrigger { get { return _hardwareTrigger; } }
            bool _startRecord;
            public bool StartRecord { get { return _startRecord; } }
            bool _levelTrigger;
            public bool LevelTrigger { get { return _levelTrigger; } }
            bool _moduleFault;
            public bool ModuleFault { get { return _moduleFault; } }

            public QueryArmStatus(ICommunication sock)
                : base(sock)
            {
                baseCommand = new TDASCommandPacketBase(new QueryArmStatusCommandString());
            }

            public QueryArmStatus(ICommunication sock, int msTimeOut)
                : base(sock, msTimeOut)
            {
                baseCommand = new TDASCommandPacketBase(new QueryArmStatusCommandString());
            }

            protected override void ProcessData()
            {
                if (null == baseResponse)
                    return;

                string response = Encoding.ASCII.GetString(baseResponse.ToBytes());

                // This looks for the first CRLF, not the last, so only the first line of a
                // multi-line reply is read.
                int start_index = response.IndexOf("ARM: ");
                int end_index = response.IndexOf("\r\n");
                // If the marker is missing or the CRLF comes before it, the method returns and
                // every field keeps its earlier value.
                if (start_index >= 0 && end_index > start_index)
                    _responseData = response.Substring(start_index + 5, end_index - start_index - 5);
                else
                    return;

                // For "ARM: STATUS ARMED LP=N RF=Y\r\n" the slice is "STATUS ARMED LP=N RF=Y",
                // which gives ARMED, LowPower false and RackFault true.
                string[] parts = ResponseData.Split(new char[] { ' ' });
                foreach (string token in parts)
                {
                    string[] vals = token.Split(new char[] { '=' });
                    // A flag is true for any value except exactly "N". Unlisted keys are ignored,
                    // and a key absent from the reply keeps its previous value.
                    if (2 == vals.Length)
                    {
                        switch (vals[0])
                        {
                            case "LP":
                                _lowPower = vals[1] != "N";
                                break;
                            case "MF":
                                _moduleFault = vals[1] != "N";
                                break;
                            case "RF":
                                _rackFault = vals[1] != "N";
                                break;
                            case "TF":
                                _hardwareTrigger = vals[1] != "N";
                                break;
                            case "SR":
                                _startRecord = vals[1] != "N";
                                break;
                            case "LT":
                                _levelTrigger = vals[1] != "N";
                                break;
                        }
                    }
                    else
                    {
                        // Bare tokens name the state, and if several appear the last one wins;
                        // STATUS is skipped.
                        switch (token)
                        {
                            case "STATUS":
                                break;
                            case "DONE":
                                _status = ARMStatus.DONE;
                                break;
                            case "ARMED":
                                _status = ARMStatus.ARMED;
                                break;
                            case "REC":
                                _status = ARMStatus.REC;
                                break;
                            case "TRIG":
                                _status = ARMStatus.TRIG;
                                break;
                            case "FLASH":
                                _status = ARMStatus.FLASH;
                                break;
                            case "ARMING":
                                _status = ARMStatus.ARMING;
                                break;
                            case "FLASHWRITE":
                                _status = ARMStatus.FLASHWRITE;
                                break;
                            case "OFF":
                                _status = ARMStatus.OFF;
                                break;
                            case "CAL":
                                _status = ARMStatus.CAL;
                                break;
                            default:
                                // Any other bare token throws. This includes an empty token from
                                // two adjacent spaces and a token with more than one '='.
                                throw new InvalidCastException("invalid status " + token);
                        }
                    }
                }
            }
        }
    }
}
