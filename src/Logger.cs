using System;
using System.IO;

namespace SPAxnCOMwrapDT
{
	public enum LogLevel { None = 0, Error = 1, Info = 2 }

	// Appends one line an entry to the error log file: time, name, level and message. The wrapper
	// and the server may write to the same file, so it is opened for each entry and shared.
	public class Logger
	{
		private string name;
		private string filename;
		private LogLevel level;

		public Logger(string name, string filename, LogLevel level)
		{
			this.name = name;
			this.filename = filename;
			this.level = level;
			Directory.CreateDirectory(Path.GetDirectoryName(filename));
		}

		public void Info(string message)
		{
			Write(LogLevel.Info, message);
		}

		// The stack trace, when there is one, goes on the next line
		public void Error(string message, string stackTrace)
		{
			if (!String.IsNullOrEmpty(stackTrace))
				message += Environment.NewLine + stackTrace;
			Write(LogLevel.Error, message);
		}

		private void Write(LogLevel entryLevel, string message)
		{
			if (entryLevel > level)
				return;
			lock (this)
			{
				using (StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
					writer.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, name, entryLevel, message));
			}
		}
	}
}
