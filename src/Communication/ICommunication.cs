namespace RALMEDEX.DASLib.Communication
{
    /// <summary>
    /// The byte link to one rack. The library's caller creates it and hands it to every command.
    /// </summary>
    public interface ICommunication
    {
        string SerialNumber { get; }
        string ConnectString { get; }

        void Send(byte[] data);

        /// <summary>
        /// Copies the bytes that have arrived into buffer, waiting up to timeoutMillisec for the
        /// first of them; returns how many were copied, 0 when none came in time.
        /// </summary>
        int Receive(byte[] buffer, int timeoutMillisec);
    }
}
