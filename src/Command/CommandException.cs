/*
 * Carries a reason code with its message; FailedValidation is the only reason defined.
 */
using System;

namespace RALMEDEX.DASLib.Command
{
    public enum CommandErrorReason
    {
        FailedValidation
    }

    public class CommandException : Exception
    {
        public CommandErrorReason Reason { get; }

        public CommandException(CommandErrorReason reason, string message) : base(message)
        {
            Reason = reason;
        }
    }
}
