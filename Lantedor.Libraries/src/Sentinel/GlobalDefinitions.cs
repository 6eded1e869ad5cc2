namespace Lantedor.Sentinel.Common.Config.Define
{
    /// <summary>
    /// Names shared by every component of the product.
    /// </summary>
    public static class GlobalDefinitions
    {
        /// <summary>
        /// The product's Windows event log, also its event source (replaces the older
        /// "Lantedor Security Suite" and "Lantedor Security Center" logs).
        /// </summary>
        public const string EventLogName = "Lantedor Observability";
    }
}
