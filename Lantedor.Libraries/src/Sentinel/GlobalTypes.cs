using System.Collections;

namespace Lantedor.Sentinel.Common.Config.Define
{
    /// <summary>
    /// Groups of directory entity types.
    /// </summary>
    public static class GlobalTypes
    {
        /// <summary>
        /// Directory entity-type ids (the <c>Entity.Type</c> column) of the entities that form the
        /// partition hierarchy. The product's real ids are not known from this tree: these are
        /// chosen values, read only by the uncalled PartitionUpgradeToolValidation.
        /// </summary>
        private enum HierarchicalEntityType
        {
            /// <summary>An area.</summary>
            Area = 2,
            /// <summary>A partition.</summary>
            Partition = 14,
        }

        /// <summary>
        /// Gets the entity-type ids of the partition hierarchy, as boxed <see cref="int"/>s.
        /// </summary>
        public static IEnumerable HierarchichalEntityTypes
        {
            get
            {
                yield return (int)HierarchicalEntityType.Area;
                yield return (int)HierarchicalEntityType.Partition;
            }
        }
    }
}
