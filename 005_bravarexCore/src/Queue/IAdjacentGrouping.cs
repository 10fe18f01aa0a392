namespace bravarex.Core.Queue
{
    /// <summary>
    /// A sequence marked for grouping of adjacent elements only (GroupBy in LinqExtensions).
    /// </summary>
    internal interface IAdjacentGrouping<T> : IEnumerable<T>
    {
    }
}
