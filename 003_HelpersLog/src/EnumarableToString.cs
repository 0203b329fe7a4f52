#region

using System.Collections.Generic;
using System.Linq;

#endregion

namespace Helpers.Common
{
    /// <summary>
    /// Turns collections into one line of text for log messages.
    /// </summary>
    public static class EnumarableToString
    {
        /// <summary>
        /// Each key with its value, separated by a comma, for example "name=bob, qty=3".
        /// </summary>
        public static string ToLog<TKey, TValue>(IDictionary<TKey, TValue> collection)
        {
            return string.Join(", ", collection.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
