/*
 * Checks that a Logger at Error level leaves out Info entries and ends each Error line with the
 * name, level and message. A non-empty stack trace goes on its own next line, and an empty one
 * adds no line.
 */
using System;
using System.IO;
using Xunit;

namespace SPAxnCOMwrapDT.Tests
{
	public class LoggerTests
	{
		[Fact]
		public void EntriesAboveTheLevelAreLeftOutAndStackTracesGoOnTheNextLine()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "log.txt");
			Logger logger = new Logger("test", file, LogLevel.Error);
			logger.Info("not written");
			logger.Error("failed", "");
			logger.Error("failed again", "at Somewhere()");
			string[] lines = File.ReadAllLines(file);
			Assert.Equal(3, lines.Length);
			Assert.EndsWith("test Error: failed", lines[0]);
			Assert.EndsWith("test Error: failed again", lines[1]);
			Assert.Equal("at Somewhere()", lines[2]);
		}
	}
}
