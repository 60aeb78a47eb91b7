/*
 * Tests that ApplicationConfigHandler values set through one handler are seen by a handler built
 * later, and that whether Logger.Log writes depends on EnableLogging set through such a handler.
 */
using System;
using System.IO;
using NeSCUS;
using Xunit;

namespace NeSCUS.Tests
{
	public class SettingsAndLogTests : AppFolderTest
	{
		[Fact]
		public void SettingsSetThroughOneHandlerAreReadByANewOne()
		{
			ApplicationConfigHandler appConfig = new ApplicationConfigHandler();
			DateTime dtLogin = new DateTime(2026, 12, 1, 8, 15, 30);
			appConfig.VersionCount = 5;
			appConfig.TFTPServer = "localhost";
			appConfig.EnableLogging = true;
			appConfig.NewUpdates = 3;
			appConfig.IdleTimeout = 7;
			appConfig.LastLoginTime = dtLogin;
			appConfig.IntervalDays = 2;
			appConfig.IntervalHours = 6;
			appConfig.BrowserProgram = "firefox";
			appConfig.TelnetProgram = "nc";
			appConfig.TFTPRoot = "/tmp/tftp";
			// A second handler built afterwards must read back every value, including the seconds
			// of the login time.
			appConfig.Save();

			ApplicationConfigHandler reread = new ApplicationConfigHandler();
			Assert.Equal(5, reread.VersionCount);
			Assert.Equal("localhost", reread.TFTPServer);
			Assert.True(reread.EnableLogging);
			Assert.Equal(3, reread.NewUpdates);
			Assert.Equal(7, reread.IdleTimeout);
			Assert.Equal(dtLogin, reread.LastLoginTime);
			Assert.Equal(2, reread.IntervalDays);
			Assert.Equal(6, reread.IntervalHours);
			Assert.Equal("firefox", reread.BrowserProgram);
			Assert.Equal("nc", reread.TelnetProgram);
			Assert.Equal("/tmp/tftp", reread.TFTPRoot);
		}

		[Fact]
		public void EmptyStartTimeIs1900AndStartTimeKeepsOnlyHoursAndMinutes()
		{
			ApplicationConfigHandler appConfig = new ApplicationConfigHandler();
			Assert.Equal(new DateTime(1900, 1, 1), appConfig.LastStartTime);

			appConfig.LastStartTime = new DateTime(2020, 5, 6, 14, 30, 45);
			// Seconds are dropped and the day becomes today: 14:30:45 on any day reads back as
			// today at 14:30.
			Assert.Equal(DateTime.Today.AddHours(14).AddMinutes(30), new ApplicationConfigHandler().LastStartTime);
		}

		[Fact]
		public void LogWritesOnlyWhileLoggingIsEnabledAndLogErrorAlways()
		{
			// Logging is off in the shipped settings, so this line must not be written, while
			// LogError writes regardless.
			Logger.Log("hidden");
			Logger.LogError("failure");
			new ApplicationConfigHandler().EnableLogging = true;
			Logger.Log("shown");

			// Exactly two lines: the error line ends with its text alone, and a Log line puts
			// "Log:" before its text.
			string[] strLines = File.ReadAllLines(AppFolder + Logger.LogFile);
			Assert.Equal(2, strLines.Length);
			Assert.EndsWith(": failure", strLines[0]);
			Assert.EndsWith(": Log: shown", strLines[1]);
		}
	}
}
