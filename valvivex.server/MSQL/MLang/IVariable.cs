namespace MSQL.MLang
{
    /// <summary>
    /// Rozhraní proměnné
    /// </summary>
    public interface IVariable : IExpression, IArgument, ILValue
    {
        /// <summary>
        /// Indexy
        /// </summary>
        IExpression[] Indexes { get; }

        /// <summary>
        /// Jméno
        /// </summary>
        string Name { get; }
    }
}
