namespace WsSMOCh
{
    /// <summary>
    /// An interface to all parameter-based query execution
    /// </summary>
    interface IParamQuery
    {
        /// <summary>
        /// Executes a query on a specified database.
        /// </summary>
        IResult Execute(string dbName, int timeout);

        /// <summary>
        /// Get the dll's queries' names
        /// </summary>
        string Name { get; }
    }
}
