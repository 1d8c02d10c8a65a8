/*
 * Reads the squib-specific results of a channel test. It sends the same TEST CHANNEL READ request
 * as TestChannelRead, through a TestChannelReadCommandString, but reads the reply with a squib
 * field layout: measured ohms followed by voltage and current scale, zero and deviation values.
 * Every result starts as NaN and is read-only. Its getter calls ProcessData when the value is
 * still NaN, and one ProcessData call fills every field present in the reply. CheckData forces the
 * parse and passes any parse exception through to the caller.
 */
using RALMEDEX.DASLib;
using RALMEDEX.DASLib.Communication;
using System;
using System.Globalization;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestSquibChannelRead : CommandBase
    {
        #region enums
        /// <summary>
        /// The order of these names is the token order in the reply. Tokens 0 and 1 are skipped,
        /// and tokens past the ninth are ignored.
        /// </summary>
        private enum ResponseFields
        {
            option,
            channel,
            measuredOhms,
            voltageScaleFactorMv,
            voltagePreZero,
	        voltageStdDevInADC,
	        currentScaleFactorMv,
	        currentPreZero,
	        currentStdDevInADC,
        }
        #endregion

        #region properties
        /// <summary>
        /// The request type is the same class TestChannelRead uses, so ChannelIndex and Type work
        /// the same way. The default request is " PRE &lt;channel&gt;".
        /// </summary>
        private TestChannelReadCommandString _commandString
        {
            get
            {
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as TestChannelReadCommandString;
            }
        }

        public int ChannelIndex
        {
            get { return _commandString.ChannelIndex; }
            set { _commandString.ChannelIndex = value; }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        private Double _currentStdDevADC = Double.NaN;
        public Double CurrentStdDevADC
        {
            get
            {
                // A field missing from a short reply stays NaN, so every read of it runs
                // ProcessData over the whole reply again.
                if (Double.IsNaN(_currentStdDevADC))
                {
                    ProcessData();
                }

                return _currentStdDevADC;
            }
        }

        private Double _currentPreZero = Double.NaN;
        public Double CurrentPreZero
        {
            get
            {
                if (Double.IsNaN(_currentPreZero))
                {
                    ProcessData();
                }

                return _currentPreZero;
            }
        }

        private Double _currentScaleFactorMv = Double.NaN;
        public Double CurrentScaleFactorMv
        {
            get
            {
                if (Double.IsNaN(_currentScaleFactorMv))
                {
                    ProcessData();
                }

                return _currentScaleFactorMv;
            }
        }

        private Double _voltageStdDevADC = Double.NaN;
        public Double VoltageStdDevADC
        {
            get
            {
                if (Double.IsNaN(_voltageStdDevADC))
                {
                    ProcessData();
                }

                return _voltageStdDevADC;
            }
        }

        private Double _voltagePreZero = Double.NaN;
        public Double VoltagePreZero
        {
            get
            {
                if (Double.IsNaN(_voltagePreZero))
                {
                    ProcessData();
                }

                return _voltagePreZero;
            }
        }

        private Double _voltageScaleFactorMv = Double.NaN;
        public Double VoltageScaleFactorMv
        {
            get
            {
                if (Double.IsNaN(_voltageScaleFactorMv))
                {
                    ProcessData();
                }

                return _voltageScaleFactorMv;
            }
        }


        private Double _measuredOhms = Double.NaN;
        public Double MeasuredOhms
        {
            get
            {
		        if( Double.IsNaN(_measuredOhms)){
		            ProcessData();
		        }
		        return _measuredOhms;
	        }
        }
        #endregion

        public TestSquibChannelRead(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestChannelReadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestSquibChannelRead(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestChannelReadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public Boolean CheckData()
        {
            this.ProcessData();
            return true;
        }

        protected override void ProcessData()
        {
            // The is-check makes the parse run only when the stored reply is a
            // TDASCommandPacketBase. Otherwise every field keeps its value.
            if (this.baseResponse is TDASCommandPacketBase)
            {
                var cmdResp = this.baseResponse as TDASCommandPacketBase;

                var respStr = Encoding.ASCII.GetString(cmdResp.ToBytes());
                var baseCmd = this.baseCommand as TDASCommandPacketBase;

                // The marker and slice offsets match TestChannelRead. The data starts L+2
                // characters past the marker, where L is the length of command string 0, and ends
                // before the last CRLF.
                var i = respStr.IndexOf("TEST: CHANNEL READ");
                var j = respStr.LastIndexOf("\r\n");
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex);

                // Single-space splitting means that a doubled space gives an empty token. That
                // token shifts later fields, and Double.Parse on it throws.
                var fields = ResponseData.Split(' ');

                for (var x = 0; x < fields.Length; x++)
                {
                    switch ((ResponseFields)x)
                    {
                        case ResponseFields.option:
                            // do nothing
                            break;
                        case ResponseFields.channel:
                            // do nothing
                            break;
                        case ResponseFields.measuredOhms:
                            // The rack writes a '.' decimal point whatever the culture. One bad
                            // token throws and stops the rest of the fields from being parsed.
                            _measuredOhms = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.voltageScaleFactorMv:
                            _voltageScaleFactorMv = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.voltagePreZero:
                            _voltagePreZero = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.voltageStdDevInADC:
                            _voltageStdDevADC = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.currentScaleFactorMv:
                            _currentScaleFactorMv = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.currentPreZero:
                            _currentPreZero = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.currentStdDevInADC:
                            _currentStdDevADC = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
        }
    }
}
