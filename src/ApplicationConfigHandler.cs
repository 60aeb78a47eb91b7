/*
 * Reads and writes the application settings kept in configs\NeSCUS.xml under the program's base
 * directory. The constructor loads the whole document once. Each property then finds one child of
 * the root config element and converts its text. Every setter writes the text back and saves the
 * whole file at once, so callers never need a separate Save after changing a property. If an
 * element is missing, SelectSingleNode returns null and both the getter and the setter throw
 * NullReferenceException.
 */
using System;
using System.Xml;

namespace NeSCUS
{
	public class ApplicationConfigHandler
	{
		/// <summary>
		/// Holds the whole settings document in memory; every property reads and edits this copy,
		/// and only Save writes it to disk.
		/// </summary>
		private XmlDataDocument m_appConfigXml;

		/// <summary>
		/// Paths are evaluated from the document node, so "config/versionCount" selects the
		/// versionCount child of a root element named config.
		/// </summary>
		private static string m_strMainElement = "config/";
		private static string m_strVersionCountElement = m_strMainElement + "versionCount";
		private static string m_strStartTime = m_strMainElement + "startTime";
		private static string m_strLastLoginTime = m_strMainElement + "lastLogin";
		private static string m_strIntervalDays = m_strMainElement + "intervalDays";
		private static string m_strIntervalHours = m_strMainElement + "intervalHours";
		private static string m_strBrowser = m_strMainElement + "browser";
		private static string m_strTelnetProgram = m_strMainElement + "telnetProgram";
		private static string m_strTFTPRoot = m_strMainElement + "tftproot";
		private static string m_strTFTPServer = m_strMainElement + "tftServer";
		private static string m_strEnableLogging = m_strMainElement + "enableLogging";
		private static string m_strNewUpdates = m_strMainElement + "newUpdates";
		private static string m_strIdleTimeout = m_strMainElement + "idleTimeout";

		/// <summary>
		/// Computed once when the class is first used; the constructor and Save both append
		/// NeSCUS.xml to it, so reading and writing always target the same file.
		/// </summary>
		private static string m_strFilepaths = AppDomain.CurrentDomain.BaseDirectory + @"configs\";

        public ApplicationConfigHandler()
        {
			m_appConfigXml = new XmlDataDocument();
			// With no resolver, loading does not fetch external DTDs or entities that the file
			// refers to.
			m_appConfigXml.XmlResolver = null;
			// Throws if the file is missing or not well-formed XML, so no instance exists without
			// a loaded document.
			m_appConfigXml.Load(m_strFilepaths + "NeSCUS.xml");
        }

		public void Save()
		{
			m_appConfigXml.Save(m_strFilepaths + "NeSCUS.xml");
		}

		public int VersionCount
		{
			// Empty or non-numeric text makes Convert.ToInt32 throw FormatException; the same
			// applies to every integer setting below.
			get {return Convert.ToInt32(m_appConfigXml.SelectSingleNode(m_strVersionCountElement).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strVersionCountElement).InnerText = value.ToString(); Save();}
		}

		public string TFTPServer
		{
			get {return m_appConfigXml.SelectSingleNode(m_strTFTPServer).InnerText;}
			set {m_appConfigXml.SelectSingleNode(m_strTFTPServer).InnerText = value; Save();}
		}

		public bool EnableLogging
		{
			// Convert.ToBoolean accepts "True" or "False" in any letter case, and bool.ToString
			// writes "True" or "False", so values saved by the setter always read back.
			get {return Convert.ToBoolean(m_appConfigXml.SelectSingleNode(m_strEnableLogging).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strEnableLogging).InnerText = value.ToString(); Save();}
		}

		public int NewUpdates
		{
			get {return Convert.ToInt32(m_appConfigXml.SelectSingleNode(m_strNewUpdates).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strNewUpdates).InnerText = value.ToString(); Save();}
		}

		public int IdleTimeout
		{
			get {return Convert.ToInt32(m_appConfigXml.SelectSingleNode(m_strIdleTimeout).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strIdleTimeout).InnerText = value.ToString(); Save();}
		}

		public DateTime LastStartTime
		{
			get 
			{
				// An empty stored value gives midnight on 1 January 1900, a fixed date that
				// callers can tell apart from a real start time.
				DateTime dtDummyDate = new DateTime(1900,1,1,0,0,0);
				string strTime = m_appConfigXml.SelectSingleNode(m_strStartTime).InnerText;
				if (strTime != "")
					return Convert.ToDateTime(strTime);
				else
					return dtDummyDate;
			}
			// Only hours and minutes are stored, for example "14:05". Convert.ToDateTime turns
			// that into 14:05 on the day it is read, so the date of the value that was set is
			// lost.
			set {m_appConfigXml.SelectSingleNode(m_strStartTime).InnerText = value.ToString("HH:mm"); Save();}
		}

		public DateTime LastLoginTime
		{
			get 
			{
				string strTime = m_appConfigXml.SelectSingleNode(m_strLastLoginTime).InnerText;
				// Unlike LastStartTime, an empty value falls back to the current time instead of
				// the 1900 date.
				if (strTime != "")
					return Convert.ToDateTime(strTime);
				else
					return DateTime.Now;
			}
			// Written with the current culture's default format and parsed back with the same
			// culture, so the text reads back correctly only while that culture stays the same.
			set {m_appConfigXml.SelectSingleNode(m_strLastLoginTime).InnerText = value.ToString(); Save();}
		}

		public int IntervalDays
		{
			get {return Convert.ToInt32(m_appConfigXml.SelectSingleNode(m_strIntervalDays).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strIntervalDays).InnerText = value.ToString(); Save();}
		}

		public int IntervalHours
		{
			get {return Convert.ToInt32(m_appConfigXml.SelectSingleNode(m_strIntervalHours).InnerText);}
			set {m_appConfigXml.SelectSingleNode(m_strIntervalHours).InnerText = value.ToString(); Save();}
		}

		public string BrowserProgram
		{
			get {return m_appConfigXml.SelectSingleNode(m_strBrowser).InnerText;}
			set {m_appConfigXml.SelectSingleNode(m_strBrowser).InnerText = value; Save();}
		}

		public string TelnetProgram
		{
			get {return m_appConfigXml.SelectSingleNode(m_strTelnetProgram).InnerText;}
			set {m_appConfigXml.SelectSingleNode(m_strTelnetProgram).InnerText = value; Save();}
		}

		public string TFTPRoot
		{
			get {return m_appConfigXml.SelectSingleNode(m_strTFTPRoot).InnerText;}
			set {m_appConfigXml.SelectSingleNode(m_strTFTPRoot).InnerText = value; Save();}
		}

	} // class ApplicationConfigHandler
} // namespace NeSCUS
