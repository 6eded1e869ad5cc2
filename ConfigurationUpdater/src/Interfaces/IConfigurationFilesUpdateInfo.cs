/*
 * Describes an update for one installation type between a source and a target, each a path with a
 * version; the version of either side can be replaced afterwards.
 */
using System;
using ConfigurationUpdater.Constants_and_Enums;

namespace ConfigurationUpdater.Interfaces
{
    public interface IConfigurationFilesUpdateInfo
    {
        (string path, Version version) Source { get; }
        (string path, Version version) Target { get; }
        InstallationType InstallationType { get; }
        void ValidateData();
        void UpdateSourceVersion(Version version);
        void UpdateTargetVersion(Version version);
    }
}
