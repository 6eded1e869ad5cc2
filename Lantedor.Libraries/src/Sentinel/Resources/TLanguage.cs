using System.Globalization;
using System.Resources;

namespace Lantedor.Sentinel.Resources
{
    /// <summary>
    /// The product's translated strings, looked up by string id in the saved culture.
    /// </summary>
    public static class TLanguage
    {
        /// <summary>The string table: resources named by string id, with satellite assemblies per culture.</summary>
        private static readonly ResourceManager s_strings = new ResourceManager("Lantedor.Sentinel.Resources.Strings", typeof(TLanguage).Assembly);

        /// <summary>
        /// Gets the text of a string id in the culture saved by <see cref="TBaseResource.SaveCulture"/>.
        /// </summary>
        /// <param name="stringId">The string id (a field of <see cref="RE.L.S"/>).</param>
        /// <returns>The translated text, or null when the table has no such id.</returns>
        /// <exception cref="MissingManifestResourceException">No string table is deployed.</exception>
        public static string GetString(int stringId)
        {
            return s_strings.GetString(stringId.ToString(CultureInfo.InvariantCulture), TBaseResource.GetCulture());
        }
    }
}
