/*
 * Appends timestamped lines to NeSCUS_log.txt in the base directory. LogError always writes; Log
 * writes only when the enableLogging setting is true.
 */
using System;
using System.IO;
using System.Text; 

namespace NeSCUS
{
	public class Logger
	{
		public static string LogFile = "NeSCUS_log.txt";

		public static void Log(string strMessage)
		{
			// The settings file is reloaded on every call, so a change to enableLogging applies to
			// the next message.
			ApplicationConfigHandler appConfigHandler = new ApplicationConfigHandler();
			if (appConfigHandler.EnableLogging)
				LogError("Log: " + strMessage);
		}

		public static void LogError(string strMessage)
		{
			StreamWriter sWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + LogFile, true, Encoding.GetEncoding("windows-1252"));
			sWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + strMessage);
			sWriter.Flush();
			sWriter.Close();
		}
	}

}
