/*
 * Bit flags for upgrade steps; All sets the 0x1, 0x2 and 0x4 bits.
 */
namespace Lantedor.Installation.Upgrades
{
    [System.Flags]
    public enum UpgradeStep
    {
        None = 0,
        Server = 0x1,
        DirectoryServer = 0x2,
        Client = 0x3,
        Common = 0x4,
        All = 0x7
    }
}
