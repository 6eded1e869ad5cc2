/*
 * Builds a configuration files container from a source path.
 */
namespace ConfigurationUpdater.Interfaces
{
    internal interface IConfigurationFilesReader
    {
        IConfigurationFilesContainer Construct(string sourcePath);
    }
}
