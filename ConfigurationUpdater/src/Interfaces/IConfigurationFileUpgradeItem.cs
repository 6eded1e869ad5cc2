/*
 * One upgrade step for a target version; Initialize receives the context before Execute runs.
 */
using System;

namespace ConfigurationUpdater.Interfaces
{
    interface IConfigurationFileUpgradeItem
    {
        Version TargetVersion { get; }
        void Initialize(IUpdateContext context);
        void Execute();
    }
}
