namespace MSQL.MLang
{
    /// <summary>
    /// Rozhraní funkce
    /// </summary>
    public interface IFunction : IExpression, IArgument
    {
        /// <summary>
        /// Jméno
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Parametry
        /// </summary>
        IArgument[] Parameters { get; }
    }
}
