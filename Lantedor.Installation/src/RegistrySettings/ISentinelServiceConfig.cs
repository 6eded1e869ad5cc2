using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// <para>Sentinel service configuration based on SecurityCenterConfig.xml.</para>
    /// </summary>
    public interface ISentinelServiceConfig
    {
        #region Methods

        /// <summary>
        /// When it is true, sentinel is active.
        /// </summary>
        bool Active { get; set; }

        #endregion
    }
}
