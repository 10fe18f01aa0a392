namespace bravarex.Core.Utility
{
    /// <summary>
    /// Wraps a state slice so that DistinctUntilChanged compares it by reference: the store builds a new slice on every change.
    /// </summary>
    public readonly struct ReferenceWrapper<T> : IEquatable<ReferenceWrapper<T>> where T : class
    {
        public ReferenceWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public bool Equals(ReferenceWrapper<T> other) => ReferenceEquals(Value, other.Value);

        public override bool Equals(object obj) => obj is ReferenceWrapper<T> other && Equals(other);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Value);
    }
}
