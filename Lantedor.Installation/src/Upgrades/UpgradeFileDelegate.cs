/*
 * Callback that takes a file name and returns a bool result.
 */
namespace Lantedor.Installation.Upgrades
{
    internal delegate bool UpgradeFileDelegate(string filename);
}
