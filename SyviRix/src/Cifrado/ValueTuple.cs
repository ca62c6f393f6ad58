/*
 * A minimal immutable pair that the DER parser uses for its results. The constructor is internal,
 * so code in other assemblies builds pairs through ValueTuple.New.
 */
namespace Cifrado
{ 
    public class ValueTuple<T1, T2>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }

        internal ValueTuple(T1 first, T2 second)
        {
            this.Item1 = first;
            this.Item2 = second;
        }
    }

    public static class ValueTuple
    {
        public static ValueTuple<T1, T2> New<T1, T2>(T1 first, T2 second) => new ValueTuple<T1, T2>(first, second);
    }
}
