using System;
using System.IO;

namespace RALMEDEX.Utilities.Logging
{
    /// <summary>
    /// Appends messages to one text file, creating its folder. The path is taken relative to the
    /// working directory, with a backslash read as a folder separator.
    /// </summary>
    public class TextLogger
    {
        private readonly string _path;
        private readonly Action<Exception> _exceptionHandler;
        private readonly object _lock = new object();

        public TextLogger(string path, Action<Exception> exceptionHandler)
        {
            _path = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            _exceptionHandler = exceptionHandler;
        }

        public void LogMessage(string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.AppendAllText(_path, message);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _exceptionHandler(ex);
            }
        }
    }
}
