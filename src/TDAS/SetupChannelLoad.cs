using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
	internal class SetupChannelLoadCommandString : CommandString
	{

		#region fields

		/// <summary>
		/// Current and voltage limits for shunt emulation; the voltage limit for a channel is the
		/// smaller of these and current times half the shunt position.
		/// </summary>
		internal const double PRO_MAX_SHUNT_EM_CURRENT_MA = 2.4;    // mA - maximum EM correction current
		internal const double G5_MAX_SHUNT_EM_CURRENT_MA = 1.0;    // mA - G5 maximum EM correction current
		internal const double PRO_MAX_SHUNT_EM_VOLTAGE_MV = 1000;     // mV - maximum EM correction voltage
		internal const double G5_MAX_SHUNT_EM_VOLTAGE_MV = 1000;    // mV - G5 maximum EM correction voltage
		/// <summary>
		/// By default emulation targets 80% of the input range, unless that would go over the
		/// allowed voltage.
		/// </summary>
		internal const double DEFAULT_SHUNT_EM_PERCENT = 0.80;   // maximum percentage of range allocated to EM shunt

		/// <summary>
		/// Defaults are stored as wire characters, so every value is sent exactly as these chars.
		/// </summary>
		private char _channel = '1';
		private char _channelType = 'F';
		private char _filterOption = 'F';
		private char _offsetOption = 'Y';
		private char _shuntMode = 'E';
		private char[] _excitationSetting = { '5' };
		private char[] _gain = { '1', '.', '0' };
		private char[] _equivalentShuntInEU = { '1', '.', '0' };
		private char[] _sensitivity = { '1', '.', '0' };
		private char _sensitivityUnit = 'E';
		private char[] _euString = { 'N', 'o', 'E', 'U' };
		private char[] _channelNumber = { '0', '0', '0', '0' };
		private char[] _location = { 'N', 'o', 'L', 'o', 'c' };
		private int _iShuntPosition = 350;
		double _actualRange = 0.0;
		private bool _isG5 = false;

		#endregion

		#region methods
		/// <summary>
		/// Determine shunt value string
		/// </summary>
		/// <param name="dGain">gain</param>
		/// <param name="iShuntPosition">ExNode's shunt position</param>
		/// <param name="dActualInputRangeMV">The range returned by SCV of the unit</param>
		/// <param name="iTargetADC">returned target ADC</param>
		/// <param name="bIsG5">true for a G5 module</param>
		/// <returns>shunt value string</returns>
		internal string GetShuntValueString( double dGain, int iShuntPosition, double dActualInputRangeMV, out int iTargetADC, bool bIsG5 )
		{
			double dMaxShuntEMCurrent_mA = 0.0;
			double dMaxShuntEMVoltage_mV = 0.0;

			if( bIsG5 )
			{
				dMaxShuntEMCurrent_mA = G5_MAX_SHUNT_EM_CURRENT_MA;
				// The input range passed in is always overwritten, so ActualRange has no effect.
				// G5: 2500 mV / gain, so gain 10 gives 250 mV.
				dActualInputRangeMV = 2.5 * 1000d / dGain;
				dMaxShuntEMVoltage_mV = G5_MAX_SHUNT_EM_VOLTAGE_MV;
			}
			else // pro
			{
				dMaxShuntEMCurrent_mA = PRO_MAX_SHUNT_EM_CURRENT_MA;
				// Pro: 5000 mV / gain; gain 1 gives 5000 mV and gain 10 gives 500 mV.
				dActualInputRangeMV = 5.0 * 1000d / dGain;
				dMaxShuntEMVoltage_mV = PRO_MAX_SHUNT_EM_VOLTAGE_MV;
			}

			// Max EM allowed voltage given the EM maximum and the actual input range allowed
			double dMaxvAllowedEMVoltageMV = Math.Min( dMaxShuntEMVoltage_mV, dMaxShuntEMCurrent_mA * iShuntPosition * 0.5 );

			double dShuntEMPercent = DEFAULT_SHUNT_EM_PERCENT;
			if( dShuntEMPercent * dActualInputRangeMV > dMaxvAllowedEMVoltageMV )
			{
				// Worked example, Pro, gain 1, shunt 350: the limit is min(1000, 2.4*350*0.5=420)
				// = 420 mV. 0.8*5000 = 4000 is over that, so the percent becomes 420/5000 = 0.084,
				// raised to the floor of 0.10, and the command sends "350%10".
				dShuntEMPercent = dMaxvAllowedEMVoltageMV / dActualInputRangeMV;
				// The fraction never drops below 10%, even if that exceeds the voltage limit.
				if( dShuntEMPercent < 0.10 )
				{
					dShuntEMPercent = 0.10;
				}
				// The target ADC counts are the fraction of full scale 32767, rounded; 0.10 gives
				// 3277.
				iTargetADC = (int)( 0.5 + 32767 * dShuntEMPercent );

				// The percent is printed with a '.' decimal point whatever the culture and no fixed
				// precision, so it can have many decimals.
				return String.Format( CultureInfo.InvariantCulture, "{0}%{1}", iShuntPosition, dShuntEMPercent * 100.0 );
			}
			else
			{
				// 26214 is 80% of 32767, rounded, which matches the default percent.
				iTargetADC = 26214;
				return String.Format( "{0}", iShuntPosition );
			}
		}
		#endregion

		#region properties

		public char Channel
		{
			get { return _channel; }
			set { _channel = value; }
		}

		public char ChannelType
		{
			get { return _channelType; }
			set { _channelType = value; }
		}

		public char FilterOption
		{
			get { return _filterOption; }
			set { _filterOption = value; }
		}

		public char OffsetOption
		{
			get { return _offsetOption; }
			set { _offsetOption = value; }
		}

		public char ShuntMode
		{
			get { return _shuntMode; }
			set { _shuntMode = value; }
		}

		public char[] ExcitationSetting
		{
			get { return _excitationSetting; }
			set { _excitationSetting = value; }
		}

		public char[] Gain
		{
			get { return _gain; }
			set { _gain = value; }
		}

		public char[] EquivalentShuntInEU
		{
			get { return _equivalentShuntInEU; }
			set { _equivalentShuntInEU = value; }
		}

		public char[] Sensitivity
		{
			get { return _sensitivity; }
			set { _sensitivity = value; }
		}

		public char SensitivityUnit
		{
			get { return _sensitivityUnit; }
			set { _sensitivityUnit = value; }
		}

		public char[] EUString
		{
			get { return _euString; }
			set { _euString = value; }
		}

		public char[] ChannelNumber
		{
			get { return _channelNumber; }
			set { _channelNumber = value; }
		}

		public char[] Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public int iShuntPosition
		{
			get { return _iShuntPosition; }
			set { _iShuntPosition = value; }
		}

		public double ActualRange
		{
			get { return _actualRange; }
			set { _actualRange = value; }
		}

		public bool IsG5
		{
			get { return _isG5; }
			set { _isG5 = value; }
		}

		#endregion

		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "SetupChaneLoad - SCL";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "SCL";
			}
		}

		#endregion

        /// <summary>
        /// Constructor - Commands are assumed to be Rack based unless otherwise insructed
        /// to communicate at the module level.
        /// </summary>
        public SetupChannelLoadCommandString()
        {
            // Module level, so each channel setup goes to the module chosen by ModuleIndex.
            RackCommand = false;
        }

		#region parameters

		public override byte[] GetParameters()
		{
			MemoryStream strCmd = new MemoryStream();

			// Layout: " <ch> <type><filter><offset><shunt> <excitation> <gain> <shunt info>". The
			// four option characters are adjacent with no separators.
			strCmd.WriteByte( Convert.ToByte( ' ' ) );
			strCmd.WriteByte( Convert.ToByte( _channel ) );
			strCmd.WriteByte( Convert.ToByte( ' ' ) );
			strCmd.WriteByte( Convert.ToByte( _channelType ) );
			strCmd.WriteByte( Convert.ToByte( _filterOption ) );
			strCmd.WriteByte( Convert.ToByte( _offsetOption ) );
			strCmd.WriteByte( Convert.ToByte( _shuntMode ) );
			strCmd.WriteByte( Convert.ToByte( ' ' ) );

			// Convert.ToByte throws for characters above 255, so only single-byte characters can
			// be written.
			foreach( char c in _excitationSetting )
			{
				strCmd.WriteByte( Convert.ToByte( c ) );
			}

			strCmd.WriteByte( Convert.ToByte( ' ' ) );

			foreach( char c in _gain )
			{
				strCmd.WriteByte( Convert.ToByte( c ) );
			}

			strCmd.WriteByte( Convert.ToByte( ' ' ) );

			// the above generate SCL in the order that is correct for regular shunt mode

			// a shunt resistance replacement value
			double gain = double.Parse( new string( _gain ), CultureInfo.InvariantCulture );
			
			int iTargetADC;
			
			string shuntInfo = GetShuntValueString( gain, iShuntPosition, ActualRange, out iTargetADC, IsG5 );

			foreach( char c in shuntInfo )
			{
				strCmd.WriteByte( Convert.ToByte( c ) );
			}

			return strCmd.ToArray();
		}

		#endregion
	}

	/// <summary>
	/// Sends a command to setup a TDAS module channel.  Each command sets the load specifications for one input channel.
	/// </summary>
	public class SetupChannelLoad : CommandBase
	{
		#region enums

		/// <summary>
		/// Enumerated type used for specifying a module's channel type.
		/// </summary>
		public enum ChannelTypes
		{
			/// <summary>Indicates Full bridge.</summary>
			FullBridge,
			/// <summary>Indicates Half bridge.</summary>
			HalfBridge,
			/// <summary>Indicates diagnostic full bridge.</summary>
			Diagnostic
		}

		/// <summary>
		/// Gets or sets whether or not the filter is on or off for a module.  There may be differences between how older
		/// (8-channel) modules and newer (20) channel modules work.
		/// </summary>
		public enum FilterOptions
		{
			/// <summary>
			/// Turns the module filter on.
			/// </summary>
			Filter,
			/// <summary>
			/// Turns the module filter off.
			/// </summary>
			BypassFilter
		}

		/// <summary>
		/// Gets or sets whether or not a module offsets the incoming data on start.
		/// </summary>
		public enum OffsetOptions
		{
			/// <summary>
			/// Turns auto offset for a module channel.  This usually correlates a zero load state for the physical channel to 0 bits in the
			/// module's memory.
			/// </summary>
			AutoOffset,

			/// <summary>
			/// Turns off auto offset.  This usually correlates a zero load state for the physical channel to 26214 bits in the module's
			/// memory.
			/// </summary>
			DoNotOffset
		}

		/// <summary>
		/// Enumerated type used for specifying a module's channel sensitivity unit.
		/// </summary>
		public enum SensitivityUnits
		{
			/// <summary>Volts</summary>
			Volts,
			/// <summary>Engineering Units</summary>
			EngineeringUnits
		}

		/// <summary>
		/// Gets or sets a value of how a module handles shunts for a channel.
		/// </summary>
		public enum ShuntModes
		{
			/// <summary>
			/// Turns on the module's shunt resistance for a channel.
			/// </summary>
			ShuntResistance,

			/// <summary>
			/// Turns on internal shunt emulation for a channel.
			/// </summary>
			EmulateShunt,

			/// <summary>
			/// Indicates no shunt emulation will be performed for a channel.
			/// </summary>
			None
		}

		#endregion

		#region properties
		private SetupChannelLoadCommandString _commandString
		{
			get
			{
				return ( ( (TDASCommandPacketBase)baseCommand ).GetCommandStringObject( 0 ) ) as SetupChannelLoadCommandString;
			}

		}

		/// <summary>
		/// Gets or sets the module channel.
		/// </summary>
		public int Channel
		{
			get
			{
				// Reads only one digit; the setter keeps the channel to one digit.
				return Int32.Parse( new string( _commandString.Channel, 1 ) );
			}
			set
			{
				if( value < 1 || value > 8 )
				{
					throw new Exception( "channel must be between 1 and 8" );
				}

				// The channel is stored as its single digit character.
				_commandString.Channel = value.ToString()[0];
			}
		}

		/// <summary>
		/// Gets or sets the channel into which the module is wired.
		/// </summary>
		public ChannelTypes ChannelType
		{
			get
			{
				switch( _commandString.ChannelType )
				{
					case 'F':
						return ChannelTypes.FullBridge;
					case 'H':
						return ChannelTypes.HalfBridge;
					case 'D':
						return ChannelTypes.Diagnostic;
					default:
						throw new Exception( "unknown channel type " + _commandString.ChannelType.ToString() );
				}
			}
			set
			{
				switch( value )
				{
					case ChannelTypes.Diagnostic:
						_commandString.ChannelType = 'D';
						break;
					case ChannelTypes.FullBridge:
						_commandString.ChannelType = 'F';
						break;
					case ChannelTypes.HalfBridge:
						_commandString.ChannelType = 'H';
						break;
					default:
						throw new Exception( "Unknown channel type : " + value.ToString() );
				}
			}
		}

		/// <summary>
		/// Gets or sets whether or not a module has a filter turned on or off.
		/// </summary>
		public FilterOptions FilterOption
		{
			get
			{
				switch( _commandString.FilterOption )
				{
					case 'B':
						return FilterOptions.BypassFilter;
					case 'F':
						return FilterOptions.Filter;
				}

				throw new Exception( "unknown FilterOption " + _commandString.FilterOption.ToString() );
			}
			set
			{
				switch( value )
				{
					case FilterOptions.Filter:
						_commandString.FilterOption = 'F';
						break;
					case FilterOptions.BypassFilter:
						_commandString.FilterOption = 'B';
						break;
					default:
						throw new Exception( "unknown FilterOption " + value.ToString() );
				}
			}
		}

		/// <summary>
		/// Gets or sets whether or not a module is set to autooffset channel inputs.
		/// </summary>
		public OffsetOptions OffsetOption
		{
			get
			{
				switch( _commandString.OffsetOption )
				{
					case 'N':
						return OffsetOptions.DoNotOffset;
					case 'Y':
						return OffsetOptions.AutoOffset;
				}

				throw new Exception( "unknown OffsetOption " + _commandString.OffsetOption.ToString() );
			}
			set
			{
				switch( value )
				{
					case OffsetOptions.AutoOffset:
						_commandString.OffsetOption = 'Y';
						break;
					case OffsetOptions.DoNotOffset:
						_commandString.OffsetOption = 'N';
						break;
					default:
						throw new Exception( "unknown OffsetOption " + value.ToString() );
				}
			}
		}

		/// <summary>
		/// Gets or sets the module's shunt emulation parameters.
		/// </summary>
		public ShuntModes ShuntMode
		{
			get
			{
				switch( _commandString.ShuntMode )
				{
					case 'N':
						return ShuntModes.None;
					case 'E':
						return ShuntModes.EmulateShunt;
					case 'S':
						return ShuntModes.ShuntResistance;
				}

				throw new Exception( "unknown ShuntMode " + _commandString.ShuntMode.ToString() );
			}
			set
			{
				switch( value )
				{
					case ShuntModes.None:
						_commandString.ShuntMode = 'N';
						break;
					case ShuntModes.EmulateShunt:
						_commandString.ShuntMode = 'E';
						break;
					case ShuntModes.ShuntResistance:
						_commandString.ShuntMode = 'S';
						break;
					default:
						throw new Exception( "unknown ShuntMode " + value.ToString() );
				}
			}
		}

		/// <summary>
		/// Configures excitation settings for a channel.  Not all modules have this setting.
		/// </summary>
		public double ExcitationSetting
		{
			// Parses as an integer, so only the whole values the setter writes can be read back.
			get
			{ return Int32.Parse( new string( _commandString.ExcitationSetting ) ); }
			set
			{
				// Exact comparisons: 2.5 or 4.9999 throws. A setting of 10 is sent as two
				// characters.
				if( 0 == value )
					_commandString.ExcitationSetting = new char[] { '0' };
				else if( 2.0 == value )
					_commandString.ExcitationSetting = new char[] { '2' };
				else if( 5.0 == value )
					_commandString.ExcitationSetting = new char[] { '5' };
				else if( 10.0 == value )
					_commandString.ExcitationSetting = new char[] { '1', '0' };
				else
					throw new Exception( "Excitation must be 0, 2, 5, or 10 - requested was " + value.ToString() );
			}
		}

		/// <summary>
		/// Configures a module's channel gain.
		/// </summary>
		public double Gain
		{
			get
			{ return double.Parse( new string( _commandString.Gain ), CultureInfo.InvariantCulture ); }
			set
			{ _commandString.Gain = string.Format( CultureInfo.InvariantCulture, "{0:0.0}", value ).ToCharArray(); }
		}

		/// <summary>
		/// Gets or sets the module channel's Shunt Position.
		/// </summary>
		public int ShuntPosition
		{
			get
			{ return _commandString.iShuntPosition; }
			set
			{ _commandString.iShuntPosition = value; }
		}

		/// <summary>
		/// Gets or sets the module channel's Shunt EU Value.
		/// </summary>
		public double ShuntEUValue
		{
			get
			{ return double.Parse( new string( _commandString.EquivalentShuntInEU ), CultureInfo.InvariantCulture ); }
			set
			{ _commandString.EquivalentShuntInEU = value.ToString( "F6", CultureInfo.InvariantCulture ).ToCharArray(); }
		}

		/// <summary>
		/// Gets or sets the sensitivity of the module channel.
		/// </summary>
		public double Sensitivity
		{
			get
			{ return double.Parse( new string( _commandString.Sensitivity ), CultureInfo.InvariantCulture ); }
			set
			{ _commandString.Sensitivity = value.ToString( "F6", CultureInfo.InvariantCulture ).ToCharArray(); }
		}

		/// <summary>
		/// Gets or sets the sensitivity unit of measurement of the module channel.
		/// </summary>
		public SensitivityUnits SensitivityUnit
		{
			get
			{
				switch( _commandString.SensitivityUnit )
				{
					case 'E':
						return SensitivityUnits.EngineeringUnits;
					case 'V':
						return SensitivityUnits.Volts;
				}

				throw new Exception( "Unknown SensitivityUnit " + _commandString.SensitivityUnit.ToString() );
			}
			set
			{
				switch( value )
				{
					case SensitivityUnits.EngineeringUnits:
						_commandString.SensitivityUnit = 'E';
						break;
					case SensitivityUnits.Volts:
						_commandString.SensitivityUnit = 'V';
						break;
					default:
						throw new Exception( "unknown SensitivityUnit " + value.ToString() );
				}
			}
		}

		/// <summary>
		/// Gets or sets the module channel EU Unit of Measurement.
		/// </summary>
		public string EUUnit
		{
			get
			{ return new string( _commandString.EUString ); }
			set
			{
				// validate max of 16 characters
				if( value.Length > 16 )
					throw new Exception( "EU Units must be than 16 characters" );

				// if it contains a space, it must be in quotes... this is okay for it to convert into a
				// command, since the apostrophe doesn't need to be interpreted as anything else.
				if( ( value.Contains( ' ' ) && !value.Contains( '\"' ) ) )
					throw new Exception( "spaces must be within quotes" );

				_commandString.EUString = value.ToCharArray();
			}
		}

		/// <summary>
		/// Gets or sets the module channel's Channel Number.
		/// </summary>
		public string ChannelNumber
		{
			get
			{ return new string( _commandString.ChannelNumber ); }
			set
			{
				// validate max of 4 characters
				if( value.Length > 4 )
					throw new Exception( "Channel number must be 4 characters or less" );

				// if it contains a space, it must be in quotes... this is okay for it to convert into a
				// command, since the apostrophe doesn't need to be interpreted as anything else.
				if( ( value.Contains( ' ' ) && !value.Contains( '\"' ) ) )
					throw new Exception( "spaces must be within quotes" );

				_commandString.ChannelNumber = value.ToCharArray();
			}
		}

		/// <summary>
		/// Gets or sets the module channel location.
		/// </summary>
		public string Location
		{
			get
			{ return new string( _commandString.Location ); }
			set
			{
				// validate max of 16 characters
				if( value.Length > 16 )
					throw new Exception( "Location must be less than 16 characters" );

				// if it contains a space, it must be in quotes... this is okay for it to convert into a
				// command, since the apostrophe doesn't need to be interpreted as anything else.
				if( ( value.Contains( ' ' ) && !value.Contains( '\"' ) ) )
					throw new Exception( "spaces must be within quotes" );

				_commandString.Location = value.ToCharArray();
			}
		}

		public int ModuleIndex
		{
			get { return ( (TDASCommandPacketBase)baseCommand ).ModuleIndex; }
			set { ( (TDASCommandPacketBase)baseCommand ).ModuleIndex = value; }
		}

		#endregion

		#region constructor

		public SetupChannelLoad( ICommunication sock )
			: base( sock )
		{
			TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new SetupChannelLoadCommandString() );

			this.baseCommand = baseCommand;

			baseCommand.RebuildBytes = true;

		}

		public SetupChannelLoad( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
			TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new SetupChannelLoadCommandString() );

			this.baseCommand = baseCommand;

			baseCommand.RebuildBytes = true;
		}

		#endregion

		#region command logic

		protected override void ProcessData()
		{
			base.ProcessData();

			// Any "err" anywhere in the response, in any case, throws rather than returning a
			// status.
			if( ResponseData.ToLower().Contains( "err" ) )
			{
				throw new Exception( "SetupChannelLoad failed - " + ResponseData );
			}
		}

		#endregion
	}
}
