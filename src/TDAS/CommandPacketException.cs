/*
 * Exception for command packets that keeps an ERROR_CODES value in the Data dictionary under
 * "ErrorCode", next to a text description.
 */
using System;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class CommandPacketException : Exception
    {
        public enum ERROR_CODES
        {
            TOO_MANY_COMMANDS,
            TOO_MANY_BYTES,
            UNKNOWN
        };
        public CommandPacketException(ERROR_CODES errorCode, string description) : base(description)
        {
            Data["ErrorCode"] = errorCode;
        }

        /// <summary>
        /// Returns UNKNOWN when the "ErrorCode" entry is missing from Data.
        /// </summary>
        public ERROR_CODES ErrorCode
        { get { if (Data.Contains("ErrorCode")) { return (ERROR_CODES)Data["ErrorCode"]; } else return ERROR_CODES.UNKNOWN; } }
    }
}
