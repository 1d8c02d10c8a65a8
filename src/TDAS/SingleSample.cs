/*
 * Takes a single sample. The constructors wrap an SS command string in a TDASCommandPacketBase,
 * and RTData turns the reply into 16-bit values on first read. ModuleIndex forwards to the packet
 * to select the module.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class SingleSample : CommandBase
    {

        #region FIELDS

        short[] _rtData;

        #endregion FIELDS

        #region PROPERTIES

        public short[] RTData
        {
            get
            {
                // The result is cached after the first read, even when empty, so later reads
                // return the same array without parsing again.
                if (_rtData == null)
                {
                    ProcessData();

                    //The response data is an ASCII string of integers
                    string[] records = ResponseData.Split(' ');
                    List<Int16> trueData = new List<Int16>();
                    for (int j = 0; j < records.Length; j++)
                    {
                        Int16 s;
                        // Tokens that are not 16-bit integers are dropped: "12 -7 abc 40000" gives
                        // [12, -7], because 40000 does not fit in Int16. The empty tokens produced
                        // by double spaces are dropped too.
                        if (Int16.TryParse(records[j], out s))
                        {
                            trueData.Add(s);
                        }
                    }
                    _rtData = trueData.ToArray();

                }
                return _rtData;
            }
        }

        private TDASCommandPacketBase _command
        {
            get { return (baseCommand as TDASCommandPacketBase); }
        }

        /// <summary>
        /// Setting it also turns off rack addressing in the packet.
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

        #endregion PROPERTIES

        #region CONSTRUCTORS

        public SingleSample(ICommunication sock)
            : base(sock)
        {
            base.baseCommand = new TDASCommandPacketBase(new SingleSampleCommandString());
        }

        public SingleSample(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            base.baseCommand = new TDASCommandPacketBase(new SingleSampleCommandString());
        }
        #endregion CONSTRUCTORS
    }

}
