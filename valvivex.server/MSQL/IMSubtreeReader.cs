using System.Collections.Generic;

namespace MSQL
{
    /// <summary>
    /// Rozhraní čtení MSM
    /// </summary>
    public interface IMSubtreeReader
    {
        /// <summary>
        /// Kořen stromu hodnot
        /// </summary>
        string Root { get; }

        /// <summary>
        /// Pole všech hodnot (cesta + hodnota)
        /// </summary>
        IEnumerable<KeyValuePair<string[], string>> Values { get; }
    }
}
