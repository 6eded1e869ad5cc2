/*
 * Pairs the update info with the configuration files container that upgrade steps work on.
 */
namespace ConfigurationUpdater.Interfaces
{
    internal interface IUpdateContext
    {
        IConfigurationFilesUpdateInfo UpdateInfo { get; }
        IConfigurationFilesContainer Container { get; }
    }
}
