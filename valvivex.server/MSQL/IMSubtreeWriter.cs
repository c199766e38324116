namespace MSQL
{
    /// <summary>
    /// Rozhraní zápis MSM
    /// </summary>
    public interface IMSubtreeWriter
    {
        /// <summary>
        /// Vytvoří MSM string
        /// </summary>
        /// <returns></returns>
        string ToMsmString();

        /// <summary>
        /// Zapíše kořen
        /// </summary>
        /// <param name="rootValue"></param>
        void WriteRoot(MSQL.MLang.MValue rootValue);

        /// <summary>
        /// Zapíše podřízenou hodnotu
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="v"></param>
        void WriteSubvalue(MSQL.MLang.MValue[] keys, string v);

        /// <summary>
        /// Uzaví subtree
        /// </summary>
        void WriteEnd();
    }
}
