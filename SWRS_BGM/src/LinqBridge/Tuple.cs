namespace LinqBridge
{
    /// <summary>
    /// A pair compared by value, with System.Tuple's equality.
    /// </summary>
    public class Tuple<T1, T2> : System.Tuple<T1, T2>
    {
        public Tuple(T1 first, T2 second) : base(first, second)
        {
        }

        public T1 First { get { return this.Item1; } }
        public T2 Second { get { return this.Item2; } }
    }
}
