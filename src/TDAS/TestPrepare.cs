/*
 * Sends TEST PREPARE ON or TEST PREPARE OFF to a TDAS unit and keeps the reply text. TestPrepare's
 * On and ModuleIndex write through to the command-string object and the packet built in the
 * constructor. GetParameters reads On each time it is called. ProcessData slices the reply after
 * its echo, the same way SetupClear does.
 */
using System;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
	public class TestPrepareCommandString : CommandString
	{
		#region fields

		/// <summary>
		/// Defaults to true, so a new command sends ON unless On is cleared.
		/// </summary>
		private bool _bOn = true;

		#endregion

		#region properties

		public bool On
		{
			get { return _bOn; }
			set { _bOn = value; }
		}

		#endregion

		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "TestPrepare ";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "TEST PREPARE";
			}
		}

		#endregion

		#region parameters

		public override byte[] GetParameters()
		{
			// The leading space separates the parameter from the command text "TEST PREPARE".
			if( On )
				return Encoding.ASCII.GetBytes( " ON" );

			return Encoding.ASCII.GetBytes( " OFF" );
		}

		#endregion
	}

	public class TestPrepare : CommandBase
	{
		private TestPrepareCommandString _CommandString
		{
			get
			{
				// The as-cast gives null if the packet's first command-string object is some other
				// type.
				return ( ( (TDASCommandPacketBase)baseCommand ).GetCommandStringObject( 0 ) as TestPrepareCommandString );
			}
		}

		public bool On
		{
			get { return _CommandString.On; }
			set { _CommandString.On = value; }
		}

		public int ModuleIndex
		{
			get { return ( (TDASCommandPacketBase)baseCommand ).ModuleIndex; }
			set { ( (TDASCommandPacketBase)baseCommand ).ModuleIndex = value; }
		}

		public TestPrepare( ICommunication sock )
			: base( sock )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new TestPrepareCommandString());
			this.baseCommand = baseCommand;
			baseCommand.RebuildBytes = true;
		}

		public TestPrepare( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new TestPrepareCommandString());
			this.baseCommand = baseCommand;
			baseCommand.RebuildBytes = true;
		}
		#region command logic

		protected override void ProcessData()
		{
            TDASCommandPacketBase response = (baseResponse as TDASCommandPacketBase);
			if( null == response )
				return;

			string strResponse =
					Encoding.ASCII.GetString(
						  response.ToBytes()
							 );

            TDASCommandPacketBase command = (baseCommand as TDASCommandPacketBase);

			int iStart = strResponse.IndexOf( "TEST: PREPARE" );
			int iEnd = strResponse.LastIndexOf( "\r\n" );
			// The cut starts this many characters after the echo: the length of the first command
			// string plus 2.
			int tagOffset = command.GetCommandString( 0 ).Length + 2;

			// The slice ends just before the last "\r\n" in the reply. It expects both the echo
			// and the terminator after it to be present.
			_responseData =
					strResponse.Substring(
						  iStart + tagOffset,
						  iEnd - iStart - tagOffset
							 );
		}

		#endregion
	}
}
