using System.Collections.Generic;
using System.Linq;

namespace PelmeDor.Synchronisation
{
    public class FilterParameterHelper
    {
        /// <summary>
        /// Builds a filter parameters string of the correct format.
        /// </summary>
        /// <param name="filterParameters">A <see cref="List<FilterParameter>"/> containing the filter paramerers.</param>
        /// <returns>A string of the format "key1=value1;key2=value2".</returns>
        public static string GetFilterParametersAsString(List<FilterParameter> filterParameters)
        {
            // An empty list gives an empty string; the separator goes only between items, for
            // example "a=1;b=2".
            string s = "";

            for (int i = 0; i < filterParameters.Count; i++)
            {
                s += filterParameters[i].Key + "=" + filterParameters[i].Value;
                if (i < filterParameters.Count - 1) s += ";";
            }

            return s;
        }

        /// <summary>
        /// Gets the value of a filter parameter from a <see cref="List<FilterParameter>"/>.
        /// </summary>
        /// <param name="key">The filter parameter key to lookup.</param>
        /// <returns>The value of the filter parameter with the key specified.</returns>
        public static string GetValue(List<FilterParameter> filterParameters, string key)
        {
            foreach (FilterParameter fp in filterParameters)
            {
                // The first matching key wins. The entity name is not checked, so the caller must
                // pass a list that is already filtered by entity.
                if (fp.Key == key) return fp.Value;
            }

            // A null result means the key is absent, as distinct from a value that is present but
            // empty.
            return null;
        }
    }
}
