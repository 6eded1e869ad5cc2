/*
 * Supplies a fixed set of 23 options-file names and exposes it through the FilesSource override as
 * the input of this upgrade step.
 */
using System.Collections.Generic;

namespace Lantedor.Installation.Upgrades
{
	public sealed class SecurityCenterOptionsFilesUpgradeTo52 : OptionsFilesUpgradeTo52
	{
		public override IList<string> FilesSource
		{
			get
			{
				// Returns the same list instance on every call, so a caller that adds or removes
				// entries changes what later reads see.
				return m_securityCenterFilenames;
			}
		}

		/// <summary>
		/// Holds bare file names, not paths; it matches the 5.3 list except that Language.xml and
		/// both Workspace.Settings files are absent.
		/// </summary>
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
		};
	}
}
