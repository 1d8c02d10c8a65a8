using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
	/// <summary>
	/// A command used to start TDAS racks.
	/// </summary>
	public class RackStartCommand : CommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RackStartCommand"/> class.
		/// The <see cref="RackStartCommand"/> is used to start TDAS racks. 
		/// See the TDAS Communication Protocols RALMEDEX document for more information.
		/// </summary>
		/// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
		/// to communicate with TDAS hardware.</param>
		public RackStartCommand( ICommunication sock )
			: base( sock )
		{
            // The packet content comes entirely from RackStartCommandString; this command adds no
            // parameters of its own.
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase(new RackStartCommandString());
			// RebuildBytes is set so the packet bytes are regenerated from the command string
			// object rather than reused from an earlier build.
			baseCommand.RebuildBytes = true;
			this.baseCommand = baseCommand;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="RackStartCommand"/> class.
        /// The <see cref="RackStartCommand"/> is used to start TDAS racks. 
        /// See the TDAS Communication Protocols RALMEDEX document for more information.
        /// </summary>
        /// <param name="sock">An instance of <see cref="ICommunication"/> that this command uses 
        /// to communicate with TDAS hardware.</param>
        /// <param name="msTimeout">The millisecond timeout to use when communicating.</param>
        public RackStartCommand( ICommunication sock, int msTimeout )
            : base( sock, msTimeout )
        {
            // Same packet setup as the single-argument constructor; only the timeout passed to the
            // base differs.
            TDASCommandPacketBase baseCommand = new TDASCommandPacketBase( new RackStartCommandString() );
            baseCommand.RebuildBytes = true;
            this.baseCommand = baseCommand;
        }

	}
}
