using System.Collections.Generic;

namespace Lantedor.Installation.Upgrades
{
	/// <summary>
	/// Adds language and workspace files to the 5.2 list; these three files are also copied from
	/// the machine folder to every user.
	/// </summary>
	public sealed class SecurityCenterOptionsFilesUpgradeTo53 : OptionsFilesUpgradeTo53
	{
		public override IList<string> FilesSource => m_securityCenterFilenames;

		/// <summary>
		/// List of file names of the options files from machine pgogram files to be upgraded and copied to local.
		/// Vault and snapshot is not included since we dont want to lose the old version configuration settings, 
		/// that we need when doing deeper upgrades
		/// Patterns.xml is not included since we need to keep track on the old version.
		/// </summary>
		public override IList<string> FilesSourceFromMachineToLocal => m_securityCenterProgramToLocalFilenames;

		private readonly List<string> m_securityCenterFilenames = new List<string>
		{
			"AlarmOptionsExtension.xml",
			"ConfigTool.WindowOptionsExtension.xml",
			"ConfigToolGeneralOptionsExtension.xml",
			"ConversationOptionsExtension.xml",
			"CredentialReaderOptionsExtension.xml",
			"DiagnosticOptionsExtension.xml",
			"EventsOptionsExtension.xml",
			"ExportOptionsExtension.xml",
			"ExternalDevicesOptionsExtension.xml",
			"GeneralOptionsExtension.xml",
			"LoginOptionsExtension.xml",
			"NetworkOptionsExtension.xml",
			"PeopleCountingOptionsExtension.xml",
			"PerformanceOptionsExtension.xml",
			"PeripheralsOptions.xml",
			"SecurityDesk.WindowOptionsExtension.xml",
			"ShortcutsOptionsExtension.xml",
			"SnapshotOptionsExtension.xml",
			"UnitDiscoveryOptionsExtension.xml",
			"UserInteractionOptionsExtension.xml",
			"VideoOptionsExtension.xml",
			"VisitorOptionsExtension.xml",
			"VisualsOptionsExtension.xml",
			"Language.xml",
			"SecurityDesk.Workspace.Settings",
			"ConfigTool.Workspace.Settings"
		};

		private readonly List<string> m_securityCenterProgramToLocalFilenames = new List<string>
		{
			"Language.xml",
			"SecurityDesk.Workspace.Settings",
			"ConfigTool.Workspace.Settings"
		};
	}
}
