/*
 * Holds the settings of one digital SCL command, marked as not a rack command, and formats them
 * into the ASCII parameter bytes that follow "SCL".
 */
using System.Globalization;
using System.Text;
using RALMEDEX.DASLib.Command.TDAS;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class SetupDigitalLoadCommandString : CommandString
    {
        public SetupDigitalLoadCommandString()
        {
            this.RackCommand = false;
        }

        /// <summary>
        /// The defaults are channel 1, no mode, zero delay and duration, and "SQ" for the user
        /// number and location. These are sent as they are when no setter changes them.
        /// </summary>
        private int _channel = 1;
        public int Channel { get { return _channel; } set { _channel = value; } }

        private string _mode;
        public string Mode { get { return _mode; } set { _mode = value; } }

        private double _delayMS;
        public double DelayMS { get { return _delayMS; } set { _delayMS = value; } }

        private double _durationMS;
        public double DurationMS { get { return _durationMS; } set { _durationMS = value; } }

        private string _userChannelNumber = "SQ";
        public string UserChannelNumber { get { return _userChannelNumber; } set { _userChannelNumber = value; } }

        private string _userChannelLocation = "SQ";
        public string UserChannelLocation { get { return _userChannelLocation; } set { _userChannelLocation = value; } }

        #region overrides

        protected override string _CommandDescription
        {
            get
            {
                return "SetupChannelLoad (digital)- SCL";
            }
        }

        protected override string _CommandString
        {
            get
            {
                return "SCL";
            }
        }

        public override byte[] GetParameters()
        {
            // Produces " D<channel> <mode> <delay> <duration> <number> <location>", e.g. channel
            // 2, mode 5VHL, delay 10, duration 50.5 gives " D2 5VHL 10 50.5 SQ SQ". The leading
            // space separates it from "SCL". Numbers take a '.' decimal point whatever the culture.
            string strParameters = string.Format(CultureInfo.InvariantCulture, " D{0} {1} {2} {3} {4} {5}", Channel, Mode, DelayMS, DurationMS, UserChannelNumber, UserChannelLocation);

            // An unset Mode formats as nothing and leaves two spaces, as in " D1  0 0 SQ SQ".
            // Encoding.ASCII turns any non-ASCII character into '?'.
            return Encoding.ASCII.GetBytes(strParameters);
        }

        #endregion

    }
}
