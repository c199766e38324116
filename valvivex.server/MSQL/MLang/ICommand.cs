namespace MSQL.MLang
{
    /// <summary>
    /// Rozhraní příkazu
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Jméno
        /// </summary>
        string Name { get; }
    }
}
