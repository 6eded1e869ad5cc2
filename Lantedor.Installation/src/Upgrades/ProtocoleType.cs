/*
 * Connection kinds Serial, Usb and Ethernet, with None as zero.
 */
namespace Lantedor.Installation.Upgrades
{
    public enum ProtocoleType
    {
        None,
        Serial,
        Usb,
        Ethernet
    }
}
