/*
 * Encodes one text command. Subclasses supply the command text and, optionally, parameter bytes,
 * and GetBytes joins the ASCII command text, the parameters and a trailing CR LF into one array.
 * GetBytes caches that array and Length reads the same cache. RebuildBytes clears the cache, so
 * parameter changes made after a build reach the next one.
 */
using System.IO;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public abstract class CommandString
    {
        #region FIELDS
        byte[] _bytes;
        /// <summary>
        /// ExpectsData and RackCommand both start true; subclasses switch RackCommand off for
        /// commands addressed to a module.
        /// </summary>
        bool _bExpectsData = true;
        bool _bRackCommand = true;

        #endregion FIELDS

        protected abstract string _CommandString { get; }
        protected abstract string _CommandDescription { get; }
        #region PROPERTIES

        public bool ExpectsData
        {
            get { return _bExpectsData; }
            set { _bExpectsData = value; }
        }

        public virtual byte[] GetParameters()
        {
            return new byte[0];
        }

        public bool RackCommand
        {
            get { return _bRackCommand; }
            set { _bRackCommand = value; }
        }

        public virtual string GetCommandPortion()
        {
            return _CommandString;
        }
        public string GetCommandDescription()
        {
            return _CommandDescription;
        }

        /// <summary>
        /// Builds and caches the bytes on first read, so the count includes CR LF: "SS" gives 4.
        /// </summary>
        public int Length { get { if (_bytes == null)_bytes = GetBytes(); return _bytes.Length; } }

        public void RebuildBytes()
        {
            _bytes = null;
        }

        #endregion PROPERTIES

        public byte[] GetBytes()
        {
            if (_bytes == null)
            {
                var commandStream = new MemoryStream();
                commandStream.Write(Encoding.ASCII.GetBytes(_CommandString), 0, _CommandString.Length);
                byte[] parameters = GetParameters();
                if (parameters.Length != 0)
                {
                    commandStream.Write(parameters, 0, parameters.Length);
                }
                commandStream.Write(new byte[] { 13, 10 }, 0, 2); //Trailing \r\n
                _bytes = commandStream.ToArray();
            }

            return _bytes;
        }

    }
}
