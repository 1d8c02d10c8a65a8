using System;
using System.Globalization;
using System.Text;
using System.Threading;
using RALMEDEX.DASLib.Communication;

namespace DASLib.Tests
{
    /// <summary>
    /// A link whose rack answers every command with one given reply, for the replies that the
    /// stand-in never gives.
    /// </summary>
    class OneReplyLink : ICommunication
    {
        readonly byte[] _reply;
        byte[] _pending;

        public OneReplyLink(string reply)
        {
            _reply = Encoding.ASCII.GetBytes(reply);
        }

        public string SerialNumber { get { return "ONE-REPLY"; } }
        public string ConnectString { get { return "one-reply"; } }

        public void Send(byte[] data)
        {
            _pending = _reply;
        }

        public int Receive(byte[] buffer, int timeoutMillisec)
        {
            if (_pending == null)
            {
                Thread.Sleep(timeoutMillisec);
                return 0;
            }
            _pending.CopyTo(buffer, 0);
            _pending = null;
            return _reply.Length;
        }
    }

    /// <summary>
    /// Puts de-DE, whose decimal separator is a comma, in place of the current culture until
    /// disposed: the job tests with decimals run under it, since the rack writes and reads a '.'.
    /// </summary>
    sealed class CommaCulture : IDisposable
    {
        readonly CultureInfo _saved = CultureInfo.CurrentCulture;

        public static CommaCulture Use()
        {
            var use = new CommaCulture();
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            return use;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _saved;
        }
    }
}
