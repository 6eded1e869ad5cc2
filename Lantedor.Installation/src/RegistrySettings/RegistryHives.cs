namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// The registry hive a <see cref="RegistryKeyLocationAttribute"/> field is kept in.
    /// </summary>
    public enum RegistryHives
    {
        LocalMachine,
        CurrentUser
    }
}
