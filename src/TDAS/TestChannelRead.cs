/*
 * TestChannelRead sends a TEST CHANNEL READ request for one channel and turns the space-separated
 * reply into calibration values. The request text comes from a TestChannelReadCommandString held
 * as command string object 0 of the packet, which ChannelIndex reads and writes. After the
 * exchange, ProcessData takes the text between the echoed command and the last CRLF, splits it on
 * single spaces and assigns each token by its position, following the ResponseFields order. The
 * measurement properties are plain fields, so they hold defaults until ProcessData or CheckData
 * has run on a reply.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Globalization;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestChannelRead : CommandBase
    {
        #region enums
        /// <summary>
        /// The order of these names is the token order in the reply. Tokens 0 and 1 are skipped.
        /// Tokens past the twelfth match no case and are ignored. If the reply is shorter, the
        /// later fields keep their previous values.
        /// </summary>
        private enum ResponseFields
        {
            option,
            channel,
            gain,
            mvADCScaleFactor,
            zeroMvInADC,
            offsetInMV,
            stdDevInADC,
            excitation,
            zeroAverageValueADC,
            zeroStdDevADC,
            voltageInsertionDelta,
            shuntCalibrationDelta,
        }
        #endregion

        #region properties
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

        private Double _gain;
        public Double Gain
        {
            get { return _gain; }
            set { _gain = value; }
        }

        private Double _mvScaleFactorADC;
        public Double MvScaleFactorADC
        {
            get { return _mvScaleFactorADC; }
            set { _mvScaleFactorADC = value; }
        }

        private int _zeroMvADC;
        public int ZeroMvADC
        {
            get { return _zeroMvADC; }
            set { _zeroMvADC = value; }
        }

        private Double _sensorOffsetMv;
        public Double SensorOffsetMv
        {
            get { return _sensorOffsetMv; }
            set { _sensorOffsetMv = value; }
        }

        private Double _stdDevGain1ADC;
        public Double StdDevGain1ADC
        {
            get { return _stdDevGain1ADC; }
            set { _stdDevGain1ADC = value; }
        }

        private Double _excitation;
        public Double Excitation
        {
            get { return _excitation; }
            // Only the magnitude is stored, so setting -5.0 stores 5.0.
            set { _excitation = Math.Abs(value); }
        }

        private int _zeroAverageADCValue;
        public int ZeroAverageADCValue
        {
            get { return _zeroAverageADCValue; }
            set { _zeroAverageADCValue = value; }
        }

        private Double _zeroStdDevAtGainADC;
        public Double ZeroStdDevAtGainADC
        {
            get { return _zeroStdDevAtGainADC; }
            set { _zeroStdDevAtGainADC = value; }
        }

        private int _voltageInsertionDeltaADC;
        public int VoltageInsertionDeltaADC
        {
            get { return _voltageInsertionDeltaADC; }
            set { _voltageInsertionDeltaADC = value; }
        }

        private int _shuntCalibrationDeltaADC;
        public int ShuntCalibrationDeltaADC
        {
            get { return _shuntCalibrationDeltaADC; }
            set { _shuntCalibrationDeltaADC = value; }
        }
        #endregion

        public TestChannelRead(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestChannelReadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestChannelRead(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestChannelReadCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        /// <summary>
        /// Parse errors from ProcessData pass through to the caller. The method therefore returns
        /// true only when the parse did not throw, and not when the values were checked.
        /// </summary>
        public Boolean CheckData()
        {
            this.ProcessData();
            return true;
        }

        protected override void ProcessData()
        {
            var cmdResp = this.baseResponse as TDASCommandPacketBase;
            // With no reply packet nothing is parsed, and every field keeps its current value.
            if (cmdResp != null)
            {
                var respStr = Encoding.ASCII.GetString(cmdResp.ToBytes());
                var baseCmd = this.baseCommand as TDASCommandPacketBase;

                // The slice starts L+2 characters after the marker, where L is the length of
                // command string 0, and it stops just before the last CRLF. For example, with L =
                // 18, the marker at 0 and the last CRLF at 60, it takes 40 characters starting at
                // 20. If the marker or the CRLF is missing, the index is -1 and Substring can
                // throw.
                var i = respStr.IndexOf("TEST: CHANNEL READ");
                var j = respStr.LastIndexOf("\r\n");
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex);

                // The split is on single spaces, so two spaces in a row give an empty token. That
                // token shifts every later position, and a numeric Parse on it throws.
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
                        case ResponseFields.gain:
                            // Doubles are read with a '.' decimal point whatever the culture. A
                            // malformed token throws, aborting the rest of the parse.
                            _gain = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.mvADCScaleFactor:
                            _mvScaleFactorADC = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.zeroMvInADC:
                            // Integer fields must be whole numbers. A token such as "12.0" throws
                            // FormatException and ends the loop.
                            _zeroMvADC = int.Parse(fields[x]);
                            break;
                        case ResponseFields.offsetInMV:
                            _sensorOffsetMv = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.stdDevInADC:
                            _stdDevGain1ADC = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.excitation:
                            {
                                // strip the polarity suffix before parsing
                                string excitationText = fields[x];
                                // An 'N' or 'P' suffix is removed, so "5.00N" and "5.00P" both
                                // parse as 5.00.
                                if (excitationText.EndsWith("N"))
                                {
                                    excitationText = excitationText.Substring(0, excitationText.Length - 1);
                                }
                                else if (excitationText.EndsWith("P"))
                                {
                                    excitationText = excitationText.Substring(0, excitationText.Length - 1);
                                }
                                // A token that still does not parse is ignored here, leaving
                                // Excitation at its earlier value instead of aborting the loop
                                // like the other fields do.
                                try
                                {
                                    Excitation = Double.Parse(excitationText, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                }
                                Excitation = -1.0 * Math.Abs(Excitation);
                            }
                            break;
                        case ResponseFields.zeroAverageValueADC:
                            _zeroAverageADCValue = int.Parse(fields[x]);
                            break;
                        case ResponseFields.zeroStdDevADC:
                            _zeroStdDevAtGainADC = Double.Parse(fields[x], CultureInfo.InvariantCulture);
                            break;
                        case ResponseFields.voltageInsertionDelta:
                            _voltageInsertionDeltaADC = int.Parse(fields[x]);
                            break;
                        case ResponseFields.shuntCalibrationDelta:
                            _shuntCalibrationDeltaADC = int.Parse(fields[x]);
                            break;
                    }
                }
            }
        }
    }
}
