using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Lantedor.Installation.Upgrades
{
	/// <summary>
	/// Runs three passes in a fixed order. Each pass catches and logs its own errors, so one failed
	/// file or folder never stops the rest of the upgrade.
	/// </summary>
	public abstract class OptionsFilesUpgradeTo53 : ConfigurationFileUpgradeItem
	{
		/// <summary>
		/// Reset for each user before that user's folder is scanned; true means a temporary
		/// snapshot file is written, converted, then deleted.
		/// </summary>
		private bool m_shouldCreateDefaultSnapshotFile = false;
		/// <summary>
		/// Set by the machine pass from the first machine snapshot file; the local pass reads it,
		/// so the machine pass must run first.
		/// </summary>
		private bool m_shouldUseUserFolderForVault = true;

		/// <summary>
		/// List of file names of the options files to upgrade.
		/// </summary>
		public abstract IList<string> FilesSource { get; }

		/// <summary>
		/// List of file names of the options files from machine pgogram files to be upgraded and copied to local.
		/// </summary>
		public abstract IList<string> FilesSourceFromMachineToLocal { get; }

		/// <summary>
		/// Gets KnownFolder for current folder
		/// </summary>
		/// <param name="hwndOwner">Set this to <see cref="IntPtr.Zero"/></param>
		/// <param name="nFolder">Folder Id (CSIDL) value from shlobj.</param>
		/// <param name="hToken">Set this to <see cref="IntPtr.Zero"/></param>
		/// <param name="dwFlags">Flags that indicate which folder paths to obtain: 0 for current, 1 for default</param>
		/// <param name="lpszPath">Buffer to receive the null-terminated string for the folder's path.</param>
		/// <returns>Returns zero on success. Returns E_FAIL if the knownFolder cannot be found.</returns>
		[DllImport("shfolder.dll", CharSet = CharSet.Auto)]
		private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

		/// <summary>
		/// Machine pass first: it decides whether vaults point at each user's Snapshots folder, and
		/// the local pass depends on that choice.
		/// </summary>
		public override void Execute(InstallationType installationType)
		{
			UpgradeMachinePersistence();
			UpgradeLocalPersistence();
			UpgradeFromMachineToLocalPersistence();
		}

		/// <summary>
		/// Copies each file flat into newPath, so subfolder structure is lost. An empty list does
		/// nothing and never creates the folder.
		/// </summary>
		private void CopyFiles(IList<string> filePaths, string newPath)
		{
			if (filePaths.Count > 0)
			{
				if (!Directory.Exists(newPath))
				{
					Directory.CreateDirectory(newPath);
				}

				foreach (string filePath in filePaths)
				{
					try
					{
						string fileName = Path.GetFileName(filePath);
						if (!string.IsNullOrEmpty(fileName))
						{
							string newFilePath = Path.Combine(newPath, fileName);

							// this legacy file needs to be upgraded but when used internally we shouldnt 
							// override the new version file of it since it may be newer than the legacy version
							if (newFilePath.Contains("Patterns.xml") && !newFilePath.Contains("Patterns-upgraded.xml") && !File.Exists(Path.Combine(newPath, "Patterns-upgraded.xml")))
							{
								Log($"Upgrading Patterns.xml '{filePath}' to '{newFilePath}'");
								File.Copy(filePath, newFilePath, overwrite: true);

								// Many upgrades can call upgrade of the type OptionsFilesUpgradeTo53
								// but because the gcext patterns.xml upgrade doesnt hold any version information
								// we need to make sure we upgrade it only once else our customization can get reset
								// otherwise (on securityDesk open)
								// create this file to mark the upgrade as done.
								File.Create(Path.Combine(newPath, "Patterns-upgraded.xml")).Dispose();
							}
							else
								File.Copy(filePath, newFilePath, overwrite: UserConfigToOverride.Contains(fileName));

							// 649710 Solution for SnapshotOptionsExtension.xml in machine folder, not needed anymore,
							// since we will not save anything new in machine programfiles folders
							if (new FileInfo(newFilePath).Name.ToLower() == "SnapshotOptionsExtension.xml".ToLower())
							{
								File.Delete(newFilePath);
							}

							// 649710 If the file is VaultOptionsExtension.xml, we delete it because we rebuild it from SnapshotOptionExtension.xml
							if (new FileInfo(filePath).Name.ToLower() == "VaultOptionsExtension.xml".ToLower())
							{
								File.Delete(filePath);
							}

							Log($"Copied '{filePath}' to '{newFilePath}'");
						}
					}
					catch (Exception ex)
					{
						Log("Exception while copying {0}: {1}", filePath, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Throws if path does not exist; callers catch this, which in the machine pass skips the
		/// whole pass.
		/// </summary>
		private IList<string> GetFiles(string path, string pattern)
		{
			return new List<string>(Directory.GetFiles(path, pattern, SearchOption.AllDirectories));
		}

		/// <summary>
		/// Keeps one path per file name, picking the one with the latest creation time. On a tie
		/// the later entry wins, e.g. two files at 10:00 give the second one.
		/// </summary>
		private IList<string> GetLatestConfigFiles(IEnumerable<string> files)
		{
			Dictionary<string, FileItem> latestFilesMap = new Dictionary<string, FileItem>();

			foreach (string filePath in files)
			{
				string fileName = Path.GetFileName(filePath);
				if (!string.IsNullOrEmpty(fileName))
				{
					FileItem newFileItem = new FileItem(filePath);
					FileItem currentFileItem;
					if (latestFilesMap.TryGetValue(fileName, out currentFileItem))
					{
						if (newFileItem.Time >= currentFileItem.Time)
						{
							latestFilesMap[fileName] = newFileItem;
						}
					}
					else
					{
						latestFilesMap.Add(fileName, newFileItem);
					}
				}
			}

			List<string> latestFilePaths = new List<string>(latestFilesMap.Count);

			foreach (KeyValuePair<string, FileItem> latestFileItem in latestFilesMap)
			{
				latestFilePaths.Add(latestFileItem.Value.FilePath);
			}

			return latestFilePaths;
		}

		/// <summary>
		/// Finds every profile folder next to the current user's, applies the same local-data
		/// subpath to each, converts the snapshot settings to vault settings, then copies the
		/// newest files to the 5.3 folder.
		/// </summary>
		private void UpgradeLocalPersistence()
		{
			try
			{
				Log("Upgrade local persistence");
				string userLocalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				StringBuilder path = new StringBuilder(260);
				// Folder id 40 gives the profile folder; its parent is the folder holding all user
				// profiles.
				SHGetFolderPath(IntPtr.Zero, 40, IntPtr.Zero, 0, path); // CSIDL_PROFILE, SHGFP_TYPE_CURRENT
				string defaultVaultFolder = "";
				string profilePath = path.ToString();
				string users = Path.GetDirectoryName(profilePath);

				// Foreach user
				if (users != null)
				{
					foreach (string userDir in Directory.GetDirectories(users))
					{
						// Path to the Local Folder
						string userEnd = userLocalApplicationDataPath.Replace(profilePath + "\\", "");
						string pathUser = Path.Combine(userDir, userEnd);
						string userLocalSecurityCenter52 = Path.Combine(pathUser, "Lantedor Security Center 5.2");

						// 643910 Add vault target folder in Snapshot folder by default
						if (m_shouldUseUserFolderForVault)
						{
							// When the flag is false, this keeps the value from an earlier user,
							// or stays empty for the first one.
							defaultVaultFolder = Path.Combine(pathUser, @"Lantedor Inc.\Security Desk\5.2.0.0\Snapshots");
						}

						// Fetch files
						var files = new List<string>();

						m_shouldCreateDefaultSnapshotFile = false;
						if (Directory.Exists(userLocalSecurityCenter52))
						{
							// 568974 If we don't have a SnapshotOptionsExtension, we create a fake one with the value of the client's vault preferences
							bool snapshotFileFound = false;
							foreach (string fileName in FilesSource)
							{
								try
								{
									IList<string> foundFiles = GetFiles(userLocalSecurityCenter52, fileName);
									if (foundFiles != null && foundFiles.Count > 0)
									{
										foreach (string file in foundFiles)
										{
											if (new FileInfo(file).Name.ToLower() == "SnapshotOptionsExtension.xml".ToLower())
											{
												snapshotFileFound = true;
											}
											files.Add(file);
										}
									}
								}
								catch (Exception exc)
								{
									Log("Error while fetching machine files. Exception: " + exc.Message);
								}
							}

							if (!snapshotFileFound)
							{
								m_shouldCreateDefaultSnapshotFile = true;
							}
						}

						try
						{
							KeyValuePair<string, string> prevNewFileSnapshot = new KeyValuePair<string, string>();
							// Only set when the 5.2 folder exists but has no snapshot file; a
							// missing folder leaves it false and no file is written.
							if (m_shouldCreateDefaultSnapshotFile)
							{
								try
								{
									StringBuilder sb = new StringBuilder();
									sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
									sb.AppendLine($"<SnapshotOptionsExtension xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
									sb.AppendLine($"  <SnapshotFolder>{defaultVaultFolder}</SnapshotFolder>");
									sb.AppendLine($"</SnapshotOptionsExtension>");
									File.WriteAllText(Path.Combine(userLocalSecurityCenter52, "SnapshotOptionsExtension.xml"), sb.ToString());
									files.Add(Path.Combine(userLocalSecurityCenter52, "SnapshotOptionsExtension.xml"));
								}
								catch (Exception exc)
								{
									Log("Unable to create empty default SnapshotOptionsExtension.xml. Exception:" + exc.Message);
								}
							}
							foreach (string filePath in files)
							{
								if (new FileInfo(filePath).Name.ToLower() == "SnapshotOptionsExtension.xml".ToLower())
								{
									// Recopy the file under another name in the same folder
									// Take the file start from his 'SnapshotOptionsExtension': account for the <User> tag when converting a client to admin console
									string userVaultFilePath = Path.Combine(Path.GetDirectoryName(filePath), "VaultOptionsExtension.xml");

									File.Copy(filePath, userVaultFilePath, true);// Rename and replace

									// 568974 Change any mention of Snapshot with Vault in the xml we want to create
									string vaultFileXml = File.ReadAllText(userVaultFilePath);
									if (m_shouldUseUserFolderForVault)
									{
										try // Check the folder string and update it if needed
										{
											// An empty element is replaced with the user path;
											// otherwise the text between the open and close tags
											// is replaced. If those tags are missing, Remove
											// throws and the catch keeps the text unchanged.
											int userSnapshotStart = vaultFileXml.IndexOf("<SnapshotFolder />", StringComparison.InvariantCultureIgnoreCase);
											if (userSnapshotStart != -1)
											{
												// Replace changes every occurrence of that
												// substring, not only the one found.
												vaultFileXml = vaultFileXml.Replace(vaultFileXml.Substring(userSnapshotStart, "<SnapshotFolder />".Length), "<SnapshotFolder>" + defaultVaultFolder + "</SnapshotFolder>");
											}
											else
											{
												int adminSnapshotStart = vaultFileXml.IndexOf("<SnapshotFolder>", StringComparison.InvariantCultureIgnoreCase) + "<SnapshotFolder>".Length;
												int adminSnapshotEnd = vaultFileXml.IndexOf("</SnapshotFolder>", StringComparison.InvariantCultureIgnoreCase);
												vaultFileXml = vaultFileXml.Remove(adminSnapshotStart, adminSnapshotEnd - adminSnapshotStart).Insert(adminSnapshotStart, defaultVaultFolder);
											}
										}
										catch (Exception exc)
										{
											Log("Unable to use default vault path. Exception: " + exc.Message);
										}
									}
									// The root is renamed first, so the later "SnapshotFolder" and
									// "SnapshotFormat" renames do not clash with it.
									vaultFileXml = vaultFileXml.Replace("SnapshotOptionsExtension", "VaultOptionsExtension");
									vaultFileXml = vaultFileXml.Replace("SnapshotFolder", "VaultFolderPath");
									vaultFileXml = vaultFileXml.Replace("SnapshotFormat", "VaultSnapshotFormat");
									File.WriteAllText(userVaultFilePath, vaultFileXml);

									prevNewFileSnapshot = new KeyValuePair<string, string>(filePath, userVaultFilePath);

									// Only the first snapshot file is converted, even when several
									// subfolders each hold one.
									break;
								}
							}
							//  Replace the hit in 'files'
							try
							{
								if (!string.IsNullOrEmpty(prevNewFileSnapshot.Key))
								{
									// Swaps the snapshot path for the vault path so that the vault
									// file, not the snapshot, is the one copied to 5.3.
									files[files.IndexOf(prevNewFileSnapshot.Key)] = prevNewFileSnapshot.Value;
								}
							}
							catch (Exception exc)
							{
								Log("Error while replacing user local files. Exception: " + exc.Message);
							}

							if (m_shouldCreateDefaultSnapshotFile)
							{
								try
								{
									// Removed from the 5.2 folder; the vault copy made from it is
									// still in the copy list.
									File.Delete(Path.Combine(userLocalSecurityCenter52, "SnapshotOptionsExtension.xml"));// the file is created only to mimic the machine SnapshotOptionsExtension
								}
								catch (Exception exc)
								{
									Log("Unable to delete temp SnapshotOptionsExtension.xml file. Exception: " + exc.Message);
								}
							}
						}
						catch (Exception exc)
						{
							Log("Error while manipulating SnapshotOptionsExtension.xml file. Exception: " + exc.Message);
						}
						// Performing copy
						try
						{
							IList<string> latestVersionFilesPath = GetLatestConfigFiles(files);
							string userLocalSecurityCenter53 = Path.Combine(pathUser, "Lantedor Security Center 5.3");

							//All local config files are copied in the 'User' local folder
							CopyFiles(latestVersionFilesPath, userLocalSecurityCenter53);
						}
						catch (Exception exc)
						{
							Log("Error while copy user local files. Exception: " + exc.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log($"Exception in UpgradeLocalPersistence: {ex.Message}");
			}
		}

		/// <summary>
		/// Reads the 5.2 common-data folder plus the first Patterns.xml found among the installed
		/// client folders, then copies the newest of each to 5.3.
		/// </summary>
		private void UpgradeMachinePersistence()
		{
			try
			{
				Log("Upgrade machine persistence");
				var files = new List<string>();

				// Get files from program files
				string pathMachine52 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lantedor Security Center 5.2");
				foreach (string fileName in FilesSource)
				{
					IList<string> foundFiles = GetFiles(pathMachine52, fileName);
					if (foundFiles != null)
					{
						files.AddRange(foundFiles);
					}
				}

				// Get Patterns.xml from program files
				try
				{
					IList<string> directories = ConfigurationFolderHelper.GetInstalledVersionsPath(InstallationType.Client);
					if (directories.Count > 0)
					{
						foreach (string installedVersionPath in directories)
						{
							Log("Version found: " + installedVersionPath);
							string possiblePatternPath = Path.Combine(installedVersionPath, "Patterns.xml");
							if (File.Exists(possiblePatternPath))
							{
								Log("Old patterns file located at " + possiblePatternPath);
								files.Add(possiblePatternPath);
								break;
							}
						}
					}
				}
				catch (Exception exc)
				{
					Log("Error while fetching patterns.xml from program files. Exception: " + exc.Message);
				}

				try
				{
					bool firstSnapshotFound = false;
					foreach (string filepath in files)
					{
						if (new FileInfo(filepath).Name.ToLower() == "SnapshotOptionsExtension.xml".ToLower())
						{
							firstSnapshotFound = true;
							string firstSnapshotFile = File.ReadAllText(filepath);
							// Case-insensitive substring test; a different spacing or layout of
							// this element is not detected.
							if (firstSnapshotFile.ToLower().Contains("<UseUserFolder>false</UseUserFolder>".ToLower()))
							{
								m_shouldUseUserFolderForVault = false;
							}
							break;
						}
					}
					if (!firstSnapshotFound)
					{
						m_shouldUseUserFolderForVault = true;
					}
				}
				catch (Exception exc)
				{
					Log("Error while fetching machine files. Exception: " + exc.Message);
				}

				IList<string> latestVersionFilesPath = GetLatestConfigFiles(files);

				//Path to machine program based option files to be upgraded and copied to local.
				//All machine config files are copied in the 'All'* local folders
				string pathMachine53 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lantedor Security Center 5.3");

				CopyFiles(latestVersionFilesPath, pathMachine53);
			}
			catch (Exception ex)
			{
				Log($"Exception in UpgradeMachinePersistence: {ex.Message}");
			}
		}

		/// <summary>
		/// Copies the same newest machine files into every user's local 5.3 folder. A user folder
		/// that fails is logged and skipped.
		/// </summary>
		private void UpgradeFromMachineToLocalPersistence()
		{
			try
			{
				Log("Upgrade from machine persistence to local persistence");
				var files = new List<string>();

				// Get current existing version of configurations files from machine program ex : Lantedor Security Center 5.2
				string pathMachine52 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lantedor Security Center 5.2");
				foreach (string fileName in FilesSourceFromMachineToLocal)
				{
					IList<string> foundFiles = GetFiles(pathMachine52, fileName);
					if (foundFiles != null)
					{
						files.AddRange(foundFiles);
					}
				}

				// Remove everything that is not the latest version
				IList<string> latestVersionFilesPath = GetLatestConfigFiles(files);

				string userLocalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

				StringBuilder path = new StringBuilder(260);
				SHGetFolderPath(IntPtr.Zero, 40, IntPtr.Zero, 0, path); // CSIDL_PROFILE, SHGFP_TYPE_CURRENT
				string profilePath = path.ToString();
				string users = Path.GetDirectoryName(profilePath);

				// Foreach user
				if (users != null)
				{
					foreach (string userDir in Directory.GetDirectories(users))
					{
						// Path to the Local Folder
						string userEnd = userLocalApplicationDataPath.Replace(profilePath + "\\", "");
						string pathUser = Path.Combine(userDir, userEnd);

						// Performing copy
						try
						{
							// Path to Local 5.3 folder to move the option file into in the Local Application data
							string userLocalSecurityCenter53 = Path.Combine(pathUser, "Lantedor Security Center 5.3");
							CopyFiles(latestVersionFilesPath, userLocalSecurityCenter53);
						}
						catch (Exception exc)
						{
							Log("Error while copying file from machine to user local folder. Exception: " + exc.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log($"Exception in UpgradeFromMachineToLocalPersistence: {ex.Message}");
			}
		}

		sealed class FileItem
		{
			public FileItem(string filePath)
			{
				FilePath = filePath;
				// Uses creation time, not last-write time, so a file that was edited but not
				// recreated can lose to an older copy.
				Time = File.GetCreationTime(filePath);
			}

			public DateTime Time { get; private set; }
			public string FilePath { get; private set; }

			public override string ToString()
			{
				return FilePath;
			}
		}
	}
}
