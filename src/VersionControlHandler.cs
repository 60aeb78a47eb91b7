using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace NeSCUS
{
	/// <summary>
	/// Structure contains all information of one version of a configuration
	/// </summary>
	public struct VersionOfConfiguration
	{
		/// <summary>
		/// Version-Date of the version
		/// </summary>
		public DateTime Version
		{
			get { return m_dtVersion; }
			set { m_dtVersion = value; }
		}

		/// <summary>
		/// Version-Date of the updated configuration
		/// </summary>
		public DateTime UpdatedVersion
		{
			get { return m_dtUpdatedVersion; }
			set { m_dtUpdatedVersion = value; }
		}

		/// <summary>
		/// Filename of the version (Path + filename)
		/// </summary>
		public string Filename
		{
			get { return m_strFilename; }
			set { m_strFilename = value; }
		}

		/// <summary>
		/// Filename of the updated configuration
		/// </summary>
		public string UpdatedFilename
		{
			get { return m_strUpdatedFilename; }
			set { m_strUpdatedFilename = value; }
		}

		/// <summary>
		/// IP-Address of the switch
		/// </summary>
		public string IP
		{
			get { return m_strIP; }
			set { m_strIP = value; }
		}

		/// <summary>
		/// Name of the system
		/// </summary>
		public string SystemName
		{
			get { return m_strSystemName; }
			set { m_strSystemName = value; }
		}

		/// <summary>
		/// Switch-Id of the switch
		/// </summary>
		public int SwitchId
		{
			get { return m_iSwitchId; }
			set { m_iSwitchId = value; }
		}

		private string m_strFilename;
		private DateTime m_dtVersion;
		private string m_strUpdatedFilename;
		private DateTime m_dtUpdatedVersion;
		private string m_strIP;
		private string m_strSystemName;
		private int m_iSwitchId;
	}

	/// <summary>
	/// Handles the stored versions of switch configurations.
	/// </summary>
	public class VersionControlHandler
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public VersionControlHandler(ApplicationConfigHandler appConfig, SwitchConfigHandler switchConfig)
		{
			m_appConfig = appConfig;
			m_switchConfig = switchConfig;
		}

		/// <summary>
		/// Read-Only property of versions-store path
		/// </summary>
		public static string VersionStore()
		{
			return m_strVersionStore;
		}

		/// <summary>
		/// Clears every field
		/// </summary>
		public void ClearFields()
		{
			m_iSwitchId = 0;
			m_nVersionCount = 0;
			m_strFirstVersion = "";
			m_strLatestVersion = "";
			m_strUpdatedFile = "";
		}

		/// <summary>
		/// Checks for a new version of a switch configuration
		/// </summary>
		/// <param name="iSwitchId">Switch-ID to find the right versions</param>
		/// <param name="strFilename">Filename of the new file to compare with</param>
		public bool CheckForNewVersion(int iSwitchId, string strFilename)
		{
			// Clear all fields before check
			ClearFields();

			// Get all versions of the switch
			string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, iSwitchId.ToString() + "-*" + m_strFileExtension);

			string strLatestVersion = "";
			// These sentinel dates lie outside any real version date, so the first file found
			// replaces both of them.
			DateTime dtLatestVersion = new DateTime(1900,1,1,0,0,0);
			string strFirstVersion = "";
			DateTime dtFirstVersion = new DateTime(3000,1,1,0,0,0);
			bool bHasChanged = false;

			// Get out Latest and First version
			foreach(string strVersionFile in strVersionFiles)
			{
				// Convert filename into a version-date
				string strTemp = strVersionFile.Replace(m_strFileExtension, "");
				// This strips the full store path, the switch id and the dash, leaving only the
				// timestamp. Any matching file whose remainder is not in this format makes
				// ParseExact throw FormatException.
				strTemp = strTemp.Replace(m_strVersionStore + iSwitchId.ToString() + "-", "");
				DateTime dtTempVersion = DateTime.ParseExact(strTemp, "yyyy-MM-dd-HH-mm-ss", null);
			
				if(dtTempVersion < dtFirstVersion)
				{
					dtFirstVersion = dtTempVersion;
					strFirstVersion = strVersionFile;
				}

				// Get out latest version
				if(dtTempVersion > dtLatestVersion)
				{
					// Save information about the latest version
					dtLatestVersion = dtTempVersion;
					strLatestVersion = strVersionFile;
				}
			}

			// Compare both files
			if(strLatestVersion.Length > 0)
			{
				LineDifference[] ld = FileDiff.Compare(strLatestVersion, strFilename);
				// A null or empty diff result counts as unchanged. With no stored version at all,
				// the file always counts as new.
				if(ld != null && ld.Length > 0)
				{
					for(int i = 0; i < ld.Length; i++)
					{
						if(ld[i].LinesEqual == false)
						{
							bHasChanged = true;
							break;
						}
					}
				}
			}
			else
			{
				bHasChanged = true;
			}

			// Save information if the file has changed
			if(bHasChanged)
			{
				m_iSwitchId = iSwitchId;
                m_nVersionCount = strVersionFiles.Length;
				m_strFirstVersion = strFirstVersion;
				m_strLatestVersion = strLatestVersion;
				m_strUpdatedFile = strFilename;
			}

			return bHasChanged;
		}

		/// <summary>
		/// Deletes all versions of a single switch
		/// </summary>
		/// <param name="iSwitchId">SWitch-ID of the switch which has to be deleted out of system</param>
		public int DeleteVersionsOfSwitch(int iSwitchId)
		{
			int iVersionCount = 0;
			// The "12-*" pattern needs the dash right after the id, so switch 1 does not pick up
			// the files of switch 12.
			string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, iSwitchId.ToString() + "-*" + m_strFileExtension);

			foreach(string strVersionFile in strVersionFiles)
			{
				// Stored versions are read-only, and File.Delete fails on read-only files, so the
				// attribute is reset first.
				System.IO.File.SetAttributes(strVersionFile, System.IO.FileAttributes.Normal);
				System.IO.File.Delete(strVersionFile);
				iVersionCount++;
			}

			return iVersionCount;
		}
		
		/// <summary>
		/// Deletes older versions of switch configuration than given
		/// </summary>
		public int DeleteOlderVersionsOfSwitchConfigurations(int nCount)
		{
			int iDeletedFiles = 0;

			int iSwitchID = 0;
			string strModelName = "";
			string strIP = "";
			string strSystemName = "";
			string strUserID = "";
			string strEnablePassword = "";
			string strLoginPassword = "";
			XmlNode nodeBackupCommand = null;
			XmlNode nodeRestoreCommand = null;
			DateTime dtLastUpdate = DateTime.Now;
			DateTime dtLastCheck = DateTime.Now;
			
			ArrayList versions = new ArrayList();
			// The return value of getFirstSwitch is used as the number of switches to visit.
			int iCount = m_switchConfig.getFirstSwitch();
			for(int i = 0; i < iCount; i++)
			{
				m_switchConfig.getNextSwitch();
				m_switchConfig.getCurrentSwitch(ref iSwitchID, ref strModelName, ref strIP, ref strSystemName, ref strUserID, 
				                                  ref strEnablePassword, ref strLoginPassword, ref nodeBackupCommand, 
				                                  ref nodeRestoreCommand, ref dtLastUpdate, ref dtLastCheck);
			
				// Get all versions of the switch
				string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, iSwitchID.ToString() + "-*" + m_strFileExtension);

				// Test if files have to be deleted
				if(strVersionFiles.Length > nCount)
				{
					foreach(string strVersionFile in strVersionFiles)
					{
						// Convert version back to date and save information about this file
						string strTemp = strVersionFile.Replace(m_strFileExtension, "");
						strTemp = strTemp.Replace(m_strVersionStore + iSwitchID.ToString() + "-", "");
						DateTime dtTempVersion = DateTime.ParseExact(strTemp, "yyyy-MM-dd-HH-mm-ss", null);
						VersionOfConfiguration voc = new VersionOfConfiguration { Version = dtTempVersion, Filename = strVersionFile };
						versions.Add(voc);
					}

					// Convert Arraylist to array and sort it
					VersionOfConfiguration[] sortVersions = (VersionOfConfiguration[])versions.ToArray(typeof(VersionOfConfiguration));
					
					//To get out first version
					SortConfigurations(ref sortVersions);
					
					// The sort puts the oldest files first, so only the newest nCount files
					// survive. Example: 7 files with nCount 5 deletes indices 0 and 1.
					for(int j = 0; j < (sortVersions.Length - nCount); j++)
					{
						System.IO.File.SetAttributes(sortVersions[j].Filename, System.IO.FileAttributes.Normal);
						System.IO.File.Delete(sortVersions[j].Filename);
						iDeletedFiles++;
					}
					
					versions.Clear();
				}
				
				
			}

			// Return count of all deleted files
			return iDeletedFiles;	
		}

		/// <summary>
		/// Creates a new version of a configuration
		/// </summary>
		public DateTime CreateNewVersion()
		{
			// This needs a preceding CheckForNewVersion that returned true. Otherwise ClearFields
			// has left the id at 0, and an exception is thrown.
			if(m_iSwitchId > 0 && m_strUpdatedFile.Length > 0)
			{
				DateTime dtVersion = DateTime.Now;

				// The name has a resolution of one second. A second version in the same second
				// maps to the same name, and File.Move then throws because the target exists.
				string strFilename = m_strVersionStore + m_iSwitchId.ToString() + "-" + dtVersion.ToString("yyyy-MM-dd-HH-mm-ss") + m_strFileExtension;
				// Moving removes the downloaded file from its original location.
				System.IO.File.Move(m_strUpdatedFile, strFilename);
				System.IO.File.SetAttributes(strFilename, System.IO.FileAttributes.ReadOnly);

				// To ensure, that ID configured count of versions are not exceeded 
				// one old version has to be deleted after creating a new one.
				if(m_appConfig.VersionCount <= m_nVersionCount)
				{
					System.IO.File.SetAttributes(m_strFirstVersion, System.IO.FileAttributes.Normal);	
					System.IO.File.Delete(m_strFirstVersion);
				}

				return dtVersion;
			}
			else
			{
				throw(new System.IO.FileLoadException("File hasn't been changed, so we cannot create new version (SwitchId: " + m_iSwitchId + ", File: " + m_strUpdatedFile));
			}
		}

		/// <summary>
		/// Will find all configurations of a switch
		/// </summary>
		public VersionOfConfiguration[] GetVersionsOfSwitch(int iSwitchId)
		{
			int iModelId = 0;
			string strModelName = "";
			string strIP = "";
			string strSystemName = "";
			string strSystemLocation = "";
			string strCommunityName = "";
			string strUserID = "";
			string strEnablePassword = "";
			string strLoginPassword = "";
			DateTime dtLastUpdate = DateTime.Now;
			DateTime dtLastCheck = DateTime.Now;

			// This call only fills the system name and IP that are copied into each entry.
			m_switchConfig.handleSwitchConfiguration(false, iSwitchId.ToString(), ref iSwitchId, ref iModelId, ref strModelName, ref strIP, ref strSystemName, 
														ref strSystemLocation, ref strCommunityName, ref strUserID, ref strEnablePassword, ref strLoginPassword, 
														ref dtLastUpdate, ref dtLastCheck);

			// Get all versions of the switch
			string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, iSwitchId.ToString() + "-*" + m_strFileExtension);
			int i = 0;
			VersionOfConfiguration[] versions = new VersionOfConfiguration[strVersionFiles.Length];

			// Sort out information of all versions
			foreach(string strVersionFile in strVersionFiles)
			{
				// Convert filename into a version-date
				string strTemp = strVersionFile.Replace(m_strFileExtension, "");
				strTemp = strTemp.Replace(m_strVersionStore + iSwitchId.ToString() + "-", "");
				DateTime dtTempVersion = DateTime.ParseExact(strTemp, "yyyy-MM-dd-HH-mm-ss", null);
				
				// Save information about the file
				versions[i].Version = dtTempVersion;
				versions[i].SystemName = strSystemName;
                versions[i].IP = strIP;
				versions[i].SwitchId = iSwitchId;
				versions[i++].Filename = strVersionFile;
			}

			// Sort Array
			SortConfigurations(ref versions);

			// Return all versions
			return versions;
		}

		/// <summary>
		/// Sorts an array of versions
		/// </summary>
		/// <param name="versions">Reference of array of versions</param>
		public void SortConfigurations(ref VersionOfConfiguration[] versions)
		{
			// This sorts in place by Version, oldest first, by exchanging elements. The order
			// among equal dates is not kept, and an empty array is left as it is.
			VersionOfConfiguration voc;
			
			for(int i = 0; i < versions.Length; i++)
			{
				for(int j = i; j < versions.Length; j++)
				{
					if(versions[i].Version > versions[j].Version)
					{
						voc = versions[j];
						versions[j] = versions[i];
						versions[i] = voc;
					}
				}
			}
		}

		/// <summary>
		/// Finds the previous version of a switch configuration
		/// </summary>
		/// <param name="iSwitchId">Switch-ID to find right versions</param>
		public string GetPreviousVersionOfConfiguration(int iSwitchId, DateTime dtVersion, out DateTime dtPreviousVersion)
		{
			// Get all versions of the switch
			string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, iSwitchId.ToString() + "-*" + m_strFileExtension);

			// With no strictly earlier version, this returns an empty string and the 1900 sentinel
			// date.
			string strPreviousVersion = "";
			dtPreviousVersion = new DateTime(1900,1,1,0,0,0);

			// Get out previous version
			foreach(string strVersionFile in strVersionFiles)
			{
				// Convert filename into a version date
				string strTemp = strVersionFile.Replace(m_strFileExtension, "");
				strTemp = strTemp.Replace(m_strVersionStore + iSwitchId.ToString() + "-", "");
				DateTime dtTempVersion = DateTime.ParseExact(strTemp, "yyyy-MM-dd-HH-mm-ss", null);
			
				// Compare version dates
				if(dtTempVersion < dtVersion && dtTempVersion > dtPreviousVersion)
				{
					// Save information about the closest earlier version
					dtPreviousVersion = dtTempVersion;
					strPreviousVersion = strVersionFile;
				}
			}

			// Return informations about previous version
			return strPreviousVersion;
		}

		/// <summary>
		/// For each switch updated after dtStartingFrom, each newer version is paired with its
		/// predecessor. Version holds the predecessor's date, so the result is ordered by that
		/// date. A first-ever version has an empty Filename and the 1900 date, so it sorts to the
		/// front.
		/// </summary>
		public VersionOfConfiguration[] GetAllUpdatedSwitches(DateTime dtStartingFrom)
		{
			int id = 0;
			string strIP = "";
			string strModelName = "";
			string strUserID = "";
			string strSystemName = "";
			string strEnablePassword = "";
			string strLoginPassword = "";
			XmlNode nodeBackupCommand = null;
			XmlNode nodeRestoreCommand = null;
			DateTime dtLastUpdate = DateTime.Now;
			DateTime dtLastCheck = DateTime.Now;
			DateTime dtPreviousVersion = DateTime.Now;

			ArrayList versions = new ArrayList();
			int iCount = m_switchConfig.getFirstSwitch();
			for(int i = 0; i < iCount; i++)
			{
				m_switchConfig.getNextSwitch();
				m_switchConfig.getCurrentSwitch(ref id, ref strModelName, ref strIP, ref strSystemName, ref strUserID, 
												  ref strEnablePassword, ref strLoginPassword, ref nodeBackupCommand, 
												  ref nodeRestoreCommand, ref dtLastUpdate, ref dtLastCheck);
				
				// Get all versions of updated switches
				if(dtLastUpdate > dtStartingFrom)
				{
					// Get all versions of the switch
					string[] strVersionFiles = System.IO.Directory.GetFiles(m_strVersionStore, id.ToString() + "-*" + m_strFileExtension);
					string strPreviousBackupFile = "";

					// Get out updated versions
					foreach(string strVersionFile in strVersionFiles)
					{
						// Convert filename into a version-date
						string strTemp = strVersionFile.Replace(m_strFileExtension, "");
						strTemp = strTemp.Replace(m_strVersionStore + id.ToString() + "-", "");
						DateTime dtUpdatedVersion = DateTime.ParseExact(strTemp, "yyyy-MM-dd-HH-mm-ss", null);
			
						if(dtUpdatedVersion > dtStartingFrom)
						{
							strPreviousBackupFile = GetPreviousVersionOfConfiguration(id, dtUpdatedVersion, out dtPreviousVersion);
							VersionOfConfiguration voc = new VersionOfConfiguration { Version = dtPreviousVersion, Filename = strPreviousBackupFile };
							voc.IP = strIP;
							voc.SwitchId = id;
							voc.SystemName = strSystemName;
							voc.UpdatedFilename = strVersionFile;
							voc.UpdatedVersion = dtUpdatedVersion;
							versions.Add(voc);
						}
					}
				}
			}

			// Convert Arraylist to array and sort it
			VersionOfConfiguration[] sortVersions = (VersionOfConfiguration[])versions.ToArray(typeof(VersionOfConfiguration));
			SortConfigurations(ref sortVersions);
				
			// Return updated configurations
			return sortVersions;
		}

		/// <summary>
		/// Path to version stored files
		/// </summary>
		private static string m_strVersionStore = AppDomain.CurrentDomain.BaseDirectory + "versions" + Path.DirectorySeparatorChar;

		/// <summary>
		/// Switch-Id of updated switch
		/// </summary>
		private int m_iSwitchId = 0;

		/// <summary>
		/// Count of all version of a switch configuration
		/// </summary>
		private int m_nVersionCount = 0;
		
		/// <summary>
		/// Filename of the fist version (first filename)
		/// </summary>
		private string m_strFirstVersion = "";

		/// <summary>
		/// Filename of latest version
		/// </summary>
		private string m_strLatestVersion = "";

		/// <summary>
		/// Filename of updated switch configuration
		/// </summary>
		private string m_strUpdatedFile = "";

		/// <summary>
		/// Default file extension
		/// </summary>
		private string m_strFileExtension = ".txt";

		/// <summary>
		/// These defaults are replaced by the instances passed to the constructor.
		/// </summary>
		private ApplicationConfigHandler m_appConfig = new ApplicationConfigHandler();
		private SwitchConfigHandler m_switchConfig = new SwitchConfigHandler();
	}
}
