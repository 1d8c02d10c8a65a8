/*
 * Sends the TEST PREPARE STATUS query to a TDAS unit and turns the reply into a yes/no flag.
 * QueryTestPrepareCommandString supplies the command text, and QueryTestPrepare wraps it in a
 * TDASCommandPacketBase. After a reply arrives, ProcessData cuts the answer out of the ASCII text
 * and sets On.
 */
using System;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
	public class QueryTestPrepareCommandString : CommandString
	{
		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "TEST PREPARE STATUS";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "TEST PREPARE STATUS";
			}
		}

		#endregion
	}

	public class QueryTestPrepare : CommandBase
	{
		bool _bOn = false;

		const string EXPECTED_RESPONSE = "TEST: PREPARE STATUS? ";  // this includes an extra space since we have the parameter terminator in the response

		private QueryTestPrepareCommandString _CommandString
		{
			get
			{
				return ( ( (TDASCommandPacketBase)baseCommand ).GetCommandStringObject( 0 ) as QueryTestPrepareCommandString );
			}
		}

		public bool On
		{
			get
			{
				// ProcessData only runs while _responseData is null, so the first read after a
				// reply parses it. If the reply is not a TDASCommandPacketBase, _responseData
				// stays null and On stays false; each later read tries again.
				if( null == _responseData )
					ProcessData();

				return _bOn;
			}
		}


		public int ModuleIndex
		{
			get { return ( (TDASCommandPacketBase)baseCommand ).ModuleIndex; }
			set { ( (TDASCommandPacketBase)baseCommand ).ModuleIndex = value; }
		}

		public QueryTestPrepare( ICommunication sock )
			: base( sock )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new QueryTestPrepareCommandString());
			this.baseCommand = baseCommand;
			baseCommand.RebuildBytes = true;
		}

		public QueryTestPrepare( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new QueryTestPrepareCommandString());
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

            int iStart = strResponse.IndexOf(EXPECTED_RESPONSE);
			// Example: for "TEST: PREPARE STATUS? YES\r\n", iStart is 0 and the echo is 22
			// characters long, so iFrom is 22. iEnd is 25, which takes 3 characters and gives
			// "YES".
			int iEnd = strResponse.LastIndexOf( "\r\n" );

			// A reply without the echo, such as an error line, is kept whole; one without the
			// terminator gives "".
			int iFrom = iStart < 0 ? 0 : iStart + EXPECTED_RESPONSE.Length;
			_responseData =
					strResponse.Substring(
						  iFrom,
						  Math.Max( iEnd - iFrom, 0 )
							 );

            // Trimming and upper-casing make " yes" or "Y" count as on. Any answer that does not
            // start with Y, including "", gives false.
            if (_responseData.Trim().ToUpper().StartsWith("Y"))
                _bOn = true;
            else
                _bOn = false;
		}
		#endregion
	}
}
