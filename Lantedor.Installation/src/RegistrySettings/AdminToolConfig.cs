namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// Admin tool configuration settings
	/// </summary>
	public class AdminToolConfig
	{
		/// <summary>
		/// Default timeout of SQL commands
		/// </summary>
		public const int DefaultSqlCommandTimeout = 600;

		/// <summary>
		/// IgnoreMinMaxInfo
		/// </summary>
		public bool IgnoreMinMaxInfo
		{
			get { return m_bIgnoreMinMaxInfo; }
			set { m_bIgnoreMinMaxInfo = value; }
		}

		/// <summary>
		/// Kept in the CurrentUser hive under the AdminTool subkey, so each Windows user has a
		/// separate value. It starts as false.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser,
								@"Software\Lantedor\Synergis 3.0",
								"AdminTool",
								"IgnoreMinMaxInfo")]
		public bool m_bIgnoreMinMaxInfo = false;

		public AdminToolConfig()
		{
		}

		~AdminToolConfig()
		{
		}
	}
}
