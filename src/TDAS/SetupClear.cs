/*
 * Sends SETUP CLEAR to a TDAS unit and keeps the text of its reply. SetupClearCommandString
 * supplies the command text and sets RackCommand false. SetupClear wraps it in a packet whose
 * ModuleIndex it exposes. ProcessData decodes the reply as ASCII and keeps the part between the
 * echo and the last line terminator.
 */
namespace RALMEDEX.DASLib.Command.TDAS
{
	using System.Text;

	using RALMEDEX.DASLib.Communication;
    using RALMEDEX.DASLib.Command;

	internal class SetupClearCommandString : CommandString
	{
		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "Setup Clear - SETUP CLEAR";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "SETUP CLEAR";
			}
		}

		#endregion

        /// <summary>
        /// Constructor - Commands are assumed to be Rack based unless otherwise insructed
        /// to communicate at the module level.
        /// </summary>
        public SetupClearCommandString()
        {
            RackCommand = false;
        }
	}

	public class SetupClear : CommandBase
	{
		#region properties

		/// <summary>
		/// The index is stored on the packet itself, so setting it changes the packet that is sent.
		/// </summary>
		public int ModuleIndex
		{
			get { return ( (TDASCommandPacketBase)baseCommand ).ModuleIndex; }
			set { ( (TDASCommandPacketBase)baseCommand ).ModuleIndex = value; }
		}

		#endregion

		#region constructor

		public SetupClear( ICommunication sock )
			: base( sock )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new SetupClearCommandString());
			this.baseCommand = baseCommand;
			baseCommand.RebuildBytes = true;
		}

		public SetupClear( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new SetupClearCommandString());
			this.baseCommand = baseCommand;
			baseCommand.RebuildBytes = true;
		}

		#endregion

		#region command logic

		protected override void ProcessData()
		{
            TDASCommandPacketBase response = (baseResponse as TDASCommandPacketBase);
			if ( null == response )
				return;

			string strResponse =
					Encoding.ASCII.GetString(
						  response.ToBytes()
							 );

            TDASCommandPacketBase command = (baseCommand as TDASCommandPacketBase);

			int iStart = strResponse.IndexOf( "SETUP: CLEAR" );
			int iEnd = strResponse.LastIndexOf( "\r\n" );
			// The cut starts this many characters after the start of the echo: the length of the
			// packet's first command string plus 2.
			int tagOffset = command.GetCommandString( 0 ).Length + 2;

			// The slice runs from that point up to, but not including, the last "\r\n". It relies
			// on the echo being found and the terminator coming after it.
			_responseData =
					strResponse.Substring(
						  iStart + tagOffset,
						  iEnd - iStart - tagOffset
							 );
		}
		#endregion
	}
}
