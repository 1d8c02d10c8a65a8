namespace RALMEDEX.DASLib.Command
{
    public enum PacketState
    {
        PACKET_COMPLETE,
        NEED_MORE_DATA
    }

    /// <summary>
    /// What an Execute callback asks for after a complete packet.
    /// </summary>
    public enum CommandReceiveAction
    {
        CONTINUE_READING,
        STOP_READING
    }

    /// <summary>
    /// What an Execute callback is told each time the packet is complete.
    /// </summary>
    public interface ICommandReport
    {
        byte[] ReceivedBytes { get; }
        object State { get; }
    }
}
