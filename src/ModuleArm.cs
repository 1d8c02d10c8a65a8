/*
 * Sends a bare ARM to one module, with no parameters and no data expected back.
 * ModuleArmCommandString supplies only the command text and its flags. ModuleArm wraps it in a
 * packet with ReplyWait set to 0 and exposes write-only ModuleIndex and RackCommand setters, which
 * change that packet in place.
 */
using System.Linq;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        class ModuleArmCommandString : CommandString
        {
            protected override string _CommandDescription
            {
                get { return "ARM"; }
            }

            protected override string _CommandString
            {
                get { return "ARM"; }
            }

            public ModuleArmCommandString()
            {
                RackCommand = false;
                ExpectsData = false;
            }
        }

        public class ModuleArm : CommandBase
        {
            public bool RackCommand
            {
                set
                {
                    (baseCommand as TDASCommandPacketBase).RackCommand = true;
                    (baseCommand as TDASCommandPacketBase).ReplyWait = 0;
                }
            }

            /// <summary>
            /// Write-only: the index goes straight onto the packet and can't be read back through
            /// this class.
            /// </summary>
            public int ModuleIndex
            {
                set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
            }

            public ModuleArm(ICommunication sock)
                : base(sock)
            {
                //for commands sent to the rack, no response is expected
                //the response will come from just the TDAS
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new ModuleArmCommandString());
                cmd.ReplyWait = 0;
                cmd.RebuildBytes = true;
                // Both constructors leave the packet marked as not a rack command until
                // RackCommand is assigned.
                cmd.RackCommand = false;
                baseCommand = cmd;
            }

            public ModuleArm(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {
                //for commands sent to the rack, no response is expected
                //the response will come from just the TDAS
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new ModuleArmCommandString());
                cmd.ReplyWait = 0;
                cmd.RebuildBytes = true;
                cmd.RackCommand = false;
                baseCommand = cmd;
            }

            protected override void ProcessData()
            {
                // Nothing is parsed from any reply, so the text response is always empty.
                _responseData = "";
            }
        }
    }
}
