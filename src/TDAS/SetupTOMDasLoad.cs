namespace RALMEDEX.DASLib.Command.TDAS
{
	using System;
	using System.Globalization;
	using System.Text;
	using System.Linq;

	using RALMEDEX.DASLib.Communication;

	internal class SetupTOMDasLoadCommandString : CommandString
	{
		#region fields

		/// <summary>
		/// The arm mode is held as the enum name text because that text is what GetParameters
		/// writes into the command.
		/// </summary>
		private string _armMode = Enum.GetName( typeof( SetupTOMDASLoad.ARMMode ), SetupTOMDASLoad.ARMMode.DIAGW );
		private long _sampleRate = 10000;
		private bool _bIsDummyArm = false;
	    /// <summary>
	    /// Upper bound for HardwareAAFilter; the setter accepts 0 or 250 through this value
	    /// inclusive.
	    /// </summary>
	    private readonly int MaxAAFilterRateHz = 2900;
	    /// <summary>
	    /// The default of 3000 is above MaxAAFilterRateHz and bypasses the setter, so an unset
	    /// filter is sent as 3000 even though the setter would refuse that value.
	    /// </summary>
	    private int _hardwareAAFilter = 3000;
		private long _outputRate;
		private double _preTriggerTimeInSeconds;
		private double _postTriggerTimeInSeconds;
		private double _waitTime = 10.0;
		private string _triggerType = Enum.GetName( typeof( SetupTOMDASLoad.TriggerTypes ), SetupTOMDASLoad.TriggerTypes.BUS );
		private string _testId;
		private string _testConfig;
		private double _capacitorDischarge = 80.0;

		#endregion

		#region properties

		public string ArmMode
		{
			get { return _armMode; }
			set { _armMode = value; }
		}

		public long SampleRate
		{
			get { return _sampleRate; }
			set { _sampleRate = value; }
		}

        public bool IsDummyArm
		{
			get { return _bIsDummyArm; }
			set { _bIsDummyArm = value; }
		}

		public long OutputRate
		{
			get { return _outputRate; }
			set { _outputRate = value; }
		}

		public int HardwareAAFilter
		{
			get { return _hardwareAAFilter; }
		    set
		    {
		        // Zero is accepted as a separate case; any other value outside 250..2900 throws,
		        // so 100 or 3000 both fail.
		        if ((0 == value) || ((250 <= value) && (MaxAAFilterRateHz >= value)))
		        {
		            _hardwareAAFilter = value;
		        } 
                else 
                    throw new NotSupportedException("Invalid AAFilter rate for TDAS Pro - " + value );
		    }
		}

		public double PreTriggerTimeInSeconds
		{
			get { return _preTriggerTimeInSeconds; }
			// A negative pre-trigger time is stored as its magnitude, so -0.5 and 0.5 both send
			// 0.5.
			set { _preTriggerTimeInSeconds = Math.Abs( value ); }
		}

		public double PostTriggerTimeInSeconds
		{
			get { return _postTriggerTimeInSeconds; }
			set { _postTriggerTimeInSeconds = value; }
		}

		public double WaitTime
		{
			get { return _waitTime; }
			set { _waitTime = value; }
		}

		public string TriggerType
		{
			get { return _triggerType; }
			set { _triggerType = value; }
		}

		public string TestId
		{
			get { return _testId; }
			set
			{
				string testId = value;
				// A value with a space is wrapped in quotes so it stays one token in the
				// space-separated command; a value already starting with a quote is left alone.
				if ( testId.Contains( ' ' ) && !testId.StartsWith( "\"" ) )
				{
					testId = string.Format( "\"{0}\"", testId );
				}
				// The length check runs after quoting, so a 239-character id with a space becomes
				// 241 characters and throws.
				if ( testId.Length > 240 )
				{
					throw new OverflowException( "too many characters in test id, must be < 240" );
				}
				_testId = testId;
			}
		}

		public string TestConfig
		{
			get { return _testConfig; }
			set
			{
				string testConfig = value;
				// The config is cut before it is quoted, to 238 characters where the two quotes
				// added below will make it 240.
				int limit = ( testConfig.Contains( ' ' ) && !testConfig.StartsWith( "\"" ) ) ? 238 : 240;
				if ( testConfig.Length > limit )
				{
					testConfig = testConfig.Substring( 0, limit );
				}
				if ( testConfig.Contains( ' ' ) && !testConfig.StartsWith( "\"" ) )
				{
					testConfig = string.Format( "\"{0}\"", testConfig );
				}
				if ( testConfig.Length > 240 )
				{
					throw new OverflowException( "too many characters in test id, must be < 240" );
				}
				_testConfig = testConfig;
			}
		}

		public double CapacitorDischarge
		{
			get { return _capacitorDischarge; }
			set { _capacitorDischarge = value; }
		}

		#endregion

		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "SetupDASLoad - SDL (TOM)";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "SETUP DAS LOAD";
			}
		}

		#endregion

		#region parameters

		public override byte[] GetParameters()
		{
			// Parameter order is fixed by position: arm mode, sample rate, output rate, filter,
			// pre, post, wait, trigger, discharge, id, config. Reordering changes what the
			// hardware reads. Numbers take a '.' decimal point whatever the culture.
			String strCmd = string.Format(CultureInfo.InvariantCulture, " {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10}", 
                IsDummyArm ? "DIAGW" : ArmMode, 
                SampleRate.ToString(), 
                OutputRate, 
                HardwareAAFilter, 
                PreTriggerTimeInSeconds, 
                PostTriggerTimeInSeconds, 
                WaitTime, 
                TriggerType, 
                CapacitorDischarge, 
                TestId, 
                TestConfig );

			return Encoding.ASCII.GetBytes( strCmd );
		}

		#endregion
	}

	/// <summary>
	/// Sends all the channel setup and DAS Load requests to a specified rack of TDAS modules)
	/// <see cref="SetupTOMDASLoad.ModuleIndex"/>
	/// </summary>
	public class SetupTOMDASLoad : CommandBase
	{
		/// <summary>
		/// Arm Mode Enum
		/// </summary>
		public enum ARMMode
		{
			WAIT,
			TAPE,
			DIAGW
		}

		/// <summary>
		/// Trigger Type Enum
		/// </summary>
		public enum TriggerTypes
		{
			HW,
			LV,
			BUS
		}

		#region properties

        public bool IsDummyArm
        {
            get { return _CommandString.IsDummyArm; }
            set { _CommandString.IsDummyArm = value; }
        }

		public int ModuleIndex
		{
			get { return ( (TDASCommandPacketBase)baseCommand ).ModuleIndex; }
			set { ( (TDASCommandPacketBase)baseCommand ).ModuleIndex = value; }
		}

		public ARMMode ArmMode
		{
			// Enum.Parse throws if the stored text is not an ARMMode name; the setter only ever
			// stores valid names.
			get { return (ARMMode)Enum.Parse( typeof( ARMMode ), _CommandString.ArmMode ); }
			set { _CommandString.ArmMode = value.ToString(); }
		}

		public long SampleRate
		{
			get { return _CommandString.SampleRate; }
			set { _CommandString.SampleRate = value; }
		}

		public long OutputRate
		{
			get { return _CommandString.OutputRate; }
			set { _CommandString.OutputRate = value; }
		}

        /// <summary>
        /// Sets the hardware AAFilter setting. Is only valid when using TDAS Pro hardware.
        /// The value must be 0, or between 250 and the maximum AAFilter rate.
        /// </summary>
		public int HardwareAAFilter
		{
			get { return _CommandString.HardwareAAFilter; }
			set { _CommandString.HardwareAAFilter = value; }
		}

		public double PreTriggerSeconds
		{
			get { return _CommandString.PreTriggerTimeInSeconds; }
			set { _CommandString.PreTriggerTimeInSeconds = value; }
		}

		public double PostTriggerSeconds
		{
			get { return _CommandString.PostTriggerTimeInSeconds; }
			set { _CommandString.PostTriggerTimeInSeconds = value; }
		}

		public double PostADWaitTime
		{
			get { return _CommandString.WaitTime; }
			set { _CommandString.WaitTime = value; }
		}

		public TriggerTypes TriggerType
		{
			get { return (TriggerTypes)Enum.Parse( typeof( TriggerTypes ), _CommandString.TriggerType ); }
			set { _CommandString.TriggerType = value.ToString(); }
		}

		public string TestId
		{
			get { return _CommandString.TestId; }
			set { _CommandString.TestId = value; }
		}

		public string TestConfig
		{
			get { return _CommandString.TestConfig; }
			set { _CommandString.TestConfig = value; }
		}

		private SetupTOMDasLoadCommandString _CommandString
		{
			get
			{
				// Returns null if the packet's first command-string object is another type, and
				// the property accessors would then throw.
				return ( ( (TDASCommandPacketBase)baseCommand ).GetCommandStringObject( 0 ) ) as SetupTOMDasLoadCommandString;
			}

		}

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SetupTOMDASLoad"/> class.
		/// The <see cref="SetupTOMDASLoad"/> is used to setup the load configuration including armmode, samplerate,
		/// outputrate, aafilter, pre/post trigger times, wait time, test id, test config, capacitor discharge
		/// and trigger mode..
		/// See the TDAS Communication Protocols RALMEDEX document for more information.
		/// </summary>
		/// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
		/// to communicate with TDAS hardware.</param>
		public SetupTOMDASLoad( ICommunication sock )
			: base( sock )
		{
			TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new SetupTOMDasLoadCommandString() );
			baseCommand.RebuildBytes = true;
			this.baseCommand = baseCommand;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetupTOMDASLoad"/> class.
		/// 
		/// The <see cref="SetupTOMDASLoad"/> is used to setup the acquisition of data.
		/// See the TDAS Communication Protocols RALMEDEX document for more information.
		/// </summary>
		/// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
		/// to communicate with TDAS hardware.</param>
		/// <param name="msTimeout">The millisecond timeout to use when communicating.</param>
		public SetupTOMDASLoad( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
			TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new SetupTOMDasLoadCommandString() );
			baseCommand.RebuildBytes = true;
			this.baseCommand = baseCommand;
		}

		#endregion

		#region command logic

		/// <summary>
		/// Processes the data received by communicatoin operations.
		/// 
		/// Used to determine whether or not an error occured.
		/// </summary>
		protected override void ProcessData()
		{
			if ( null == baseResponse )
				return;

			String strResponse =
				   Encoding.ASCII.GetString(
						 baseResponse.ToBytes() 
							);

			// A reply without the marker, such as an error line, is kept whole.
			int iStart = strResponse.IndexOf( "SETUP: DAS LOAD" );
			int nEnd = strResponse.LastIndexOf( "\r\n" );

			// Skips 7 characters past the start of the marker, which is fewer than the marker's
			// length, so part of the marker text stays in the response data.
			int iFrom = iStart < 0 ? 0 : iStart + 7;
			_responseData =
				   strResponse.Substring(
						 iFrom,
						 Math.Max( nEnd - iFrom, 0 )
									);
		}

		/// <summary>
		/// Check the ResponseData for an error code and returns true if an error occurrs.
		/// </summary>
		/// <returns><b>true</b> if an error occurs, <b>false</b> otherwise.</returns>
		public bool IsErrored()
		{
			if ( null == _responseData )
				ProcessData();

			// Any occurrence of ERR marks the response as failed, including one inside echoed text
			// such as a test id.
			if ( _responseData != null && _responseData.Contains( "ERR" ) )
				return true;

			return false;
		}

		/// <summary>
		/// Gets the error string from the response.
		/// </summary>
		/// <returns>The error string returned by TDAS or an empty string if no error occurred.</returns>
		public String GetErrorString()
		{
			if ( null == _responseData )
				ProcessData();

			int i = ( ResponseData == null ) ? -1 : ResponseData.IndexOf( "ERR" );

			// A reply that ends with "ERR" gives "".
			if ( 0 <= i )
				return ResponseData.Substring( Math.Min( i + 4, ResponseData.Length ) );

			return "";
		}

		#endregion
	}
}
