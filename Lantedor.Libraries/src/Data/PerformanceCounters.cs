using System.Diagnostics;

namespace Lantedor.Data.Logging
{
    /// <summary>
    /// The product's Windows performance-counter categories, installed and removed by setup.
    /// </summary>
    public static class PerformanceCounters
    {
        /// <summary>The category of the data logging counters.</summary>
        private const string CategoryName = "Lantedor Data Logging";

        /// <summary>Help text of the category.</summary>
        private const string CategoryHelp = "Entries the Security Center services log to their databases.";

        /// <summary>
        /// Gets the counters of the category.
        /// </summary>
        private static CounterCreationDataCollection CreateCounterData()
        {
            return new CounterCreationDataCollection
            {
                new CounterCreationData("Entries logged", "Entries logged since the service started.", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData("Entries logged/sec", "Entries logged per second.", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData("Entries queued", "Entries waiting to be written.", PerformanceCounterType.NumberOfItems32),
            };
        }

        /// <summary>
        /// Deletes the product's categories that exist.
        /// </summary>
        public static void DeleteCategories()
        {
            if (PerformanceCounterCategory.Exists(CategoryName))
            {
                PerformanceCounterCategory.Delete(CategoryName);
            }
        }

        /// <summary>
        /// Creates the product's categories and their counters where they do not exist yet.
        /// </summary>
        public static void CreateCounters()
        {
            if (!PerformanceCounterCategory.Exists(CategoryName))
            {
                PerformanceCounterCategory.Create(CategoryName, CategoryHelp, PerformanceCounterCategoryType.MultiInstance, CreateCounterData());
            }
        }
    }
}
