using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
	/// <summary>
	/// Carries no parameters, so the wire text is just the command keyword.
	/// </summary>
	internal class RackTriggerCommandString : CommandString
	{
		#region command strings

		protected override string _CommandDescription
		{
			get
			{
				return "TRIG";
			}
		}

		protected override string _CommandString
		{
			get
			{
				return "TRIG";
			}
		}

		#endregion

        /// <summary>
        /// Constructor - Should always be a rack based command...
        /// </summary>
        public RackTriggerCommandString()
        {
            // Marked as a rack command so the trigger goes to the whole rack rather than to one
            // module index.
            RackCommand = true;
        }
	}

	/// <summary>
	/// Sends a trigger command to a rack of TDAS modules to acquire and stream data.  
	/// </summary>
	public class RackTriggerCommand : CommandBase
	{
		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RackTriggerCommand"/> class.
		/// The <see cref="RackTriggerCommand"/> is used to start specified TDAS racks. 
		/// See the TDAS Communication Protocols RALMEDEX document for more information.
		/// </summary>
		/// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
		/// to communicate with TDAS hardware.</param>
		public RackTriggerCommand( ICommunication sock )
			: base( sock )
		{
            // The trigger packet is rebuilt on each send, like the other TDAS commands in this
            // library.
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new RackTriggerCommandString());
			baseCommand.RebuildBytes = true;
			this.baseCommand = baseCommand;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RackTriggerCommand"/> class.
		/// The <see cref="RackTriggerCommand"/> is used to start TDAS racks. 
		/// See the TDAS Communication Protocols RALMEDEX document for more information.
		/// </summary>
		/// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
		/// to communicate with TDAS hardware.</param>
		/// <param name="msTimeout">The millisecond timeout to use when communicating.</param>
		public RackTriggerCommand( ICommunication sock, int msTimeout )
			: base( sock, msTimeout )
		{
            // Identical packet setup to the one-argument constructor; keep the two in step when
            // changing either.
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new RackTriggerCommandString() );
			baseCommand.RebuildBytes = true;
			this.baseCommand = baseCommand;
		}

		#endregion
	}
}
