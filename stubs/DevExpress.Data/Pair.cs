// Stand-in for an unserved library, written from its callers: an immutable pair of values.
namespace DevExpress.XtraPrinting.Native
{
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }
        public TSecond Second { get; }
    }
}
