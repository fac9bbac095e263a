// Stand-in for HALCON's HTuple (HALCON is not to be had here): a tuple of integers, reals,
// strings or pointers with the arithmetic, conversions and Tuple* members CircleAOI uses.
using System;
using System.Linq;

namespace HalconDotNet
{
    [Serializable]
    public class HTuple : IDisposable
    {
        internal object[] V;

        public HTuple() { V = new object[0]; }
        public HTuple(int v) { V = new object[] { (long)v }; }
        public HTuple(long v) { V = new object[] { v }; }
        public HTuple(double v) { V = new object[] { v }; }
        public HTuple(string v) { V = new object[] { v }; }
        public HTuple(IntPtr v) { V = new object[] { v }; }
        public HTuple(bool v) { V = new object[] { v ? 1L : 0L }; }
        public HTuple(HTuple t) { V = t == null ? new object[0] : (object[])t.V.Clone(); }
        public HTuple(params double[] v) { V = v.Select(x => (object)x).ToArray(); }
        public HTuple(params int[] v) { V = v.Select(x => (object)(long)x).ToArray(); }
        internal HTuple(object[] v) { V = v; }

        public int Length => V.Length;
        public HTuple this[int i] => new HTuple(new[] { V[i] });
        public double D => ToD(V.Length == 1 ? V[0] : throw new HTupleAccessException("tuple has " + V.Length + " values"));
        public int I => (int)L;
        public long L => V.Length == 1 && !(V[0] is string) ? (V[0] is double d ? (long)d : Convert.ToInt64(V[0])) : throw new HTupleAccessException("not one integer");
        /// <summary>
        /// Here S returns the text of any single value, including a number, whereas HALCON's S
        /// throws HTupleAccessException when the value is not a string.
        /// </summary>
        public string S => V.Length == 1 ? V[0].ToString() : throw new HTupleAccessException("not one string");
        internal double[] DArr => V.Select(ToD).ToArray();

        static double ToD(object o) => o is IntPtr p ? (double)p.ToInt64() : o is string ? throw new HTupleAccessException("string in numeric tuple") : Convert.ToDouble(o);

        public static implicit operator HTuple(int v) => new HTuple(v);
        public static implicit operator HTuple(long v) => new HTuple(v);
        public static implicit operator HTuple(double v) => new HTuple(v);
        public static implicit operator HTuple(string v) => new HTuple(v);
        public static implicit operator HTuple(IntPtr v) => new HTuple(v);
        public static implicit operator HTuple(double[] v) => new HTuple(v);
        public static implicit operator HTuple(int[] v) => new HTuple(v);
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator int(HTuple t) => t.I;
        public static implicit operator IntPtr(HTuple t) => t.V.Length == 1 && t.V[0] is IntPtr p ? p : new IntPtr(t.L);

        static HTuple Op(HTuple a, HTuple b, Func<long, long, long> fi, Func<double, double, double> fd, Func<object, object, string> str = null)
        {
            int n = a.Length == 1 ? b.Length : b.Length == 1 ? a.Length : Math.Min(a.Length, b.Length);
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1) throw new HTupleAccessException("tuple lengths differ");
            var r = new object[n];
            for (int i = 0; i < n; i++)
            {
                object x = a.V[a.Length == 1 ? 0 : i], y = b.V[b.Length == 1 ? 0 : i];
                r[i] = x is long lx && y is long ly ? (object)fi(lx, ly) : x is string || y is string ? (object)(str ?? throw new HTupleAccessException("string in arithmetic"))(x, y) : fd(ToD(x), ToD(y));
            }
            return new HTuple(r);
        }
        public static HTuple operator +(HTuple a, HTuple b) => Op(a, b, (x, y) => x + y, (x, y) => x + y, (x, y) => x.ToString() + y);
        public static HTuple operator -(HTuple a, HTuple b) => Op(a, b, (x, y) => x - y, (x, y) => x - y);
        public static HTuple operator *(HTuple a, HTuple b) => Op(a, b, (x, y) => x * y, (x, y) => x * y);
        public static HTuple operator /(HTuple a, HTuple b) => Op(a, b, (x, y) => x / y, (x, y) => x / y);
        public static HTuple operator +(HTuple a, double b) => a + new HTuple(b);
        public static HTuple operator -(HTuple a, double b) => a - new HTuple(b);
        public static HTuple operator *(HTuple a, double b) => a * new HTuple(b);
        public static HTuple operator /(HTuple a, double b) => a / new HTuple(b);
        public static HTuple operator +(HTuple a, int b) => a + new HTuple(b);
        public static HTuple operator -(HTuple a, int b) => a - new HTuple(b);
        public static HTuple operator *(HTuple a, int b) => a * new HTuple(b);
        public static HTuple operator /(HTuple a, int b) => a / new HTuple(b);
        public static HTuple operator *(double a, HTuple b) => new HTuple(a) * b;
        public static HTuple operator *(int a, HTuple b) => new HTuple(a) * b;

        public int TupleLength() => V.Length;
        public HTuple TupleAdd(HTuple b) => this + b;
        public HTuple TupleConcat(HTuple b) => new HTuple(V.Concat(b.V).ToArray());
        public HTuple TupleSelect(HTuple index) => new HTuple(index.V.Select(i => V[Convert.ToInt32(i)]).ToArray());
        public HTuple TupleRad() => new HTuple(DArr.Select(d => d * Math.PI / 180).ToArray());
        public HTuple TupleNotEqual(HTuple b) => new HTuple(!V.SequenceEqual(b.V, new ValueComparer()));
        public HTuple TupleGreater(HTuple b) => new HTuple(Compare(b) > 0);
        public HTuple TupleMax() => new HTuple(new[] { NonEmpty.OrderBy(ToD).Last() });
        public HTuple TupleMin() => new HTuple(new[] { NonEmpty.OrderBy(ToD).First() });
        public HTuple TupleMean() => new HTuple(NonEmpty.Select(ToD).Average());
        public HTuple TupleSortIndex() => new HTuple(Enumerable.Range(0, V.Length).OrderBy(i => ToD(V[i])).ToArray());

        object[] NonEmpty => V.Length > 0 ? V : throw new HTupleAccessException("empty tuple");
        int Compare(HTuple b)
        {
            for (int i = 0; i < Math.Min(V.Length, b.V.Length); i++)
            {
                int c = V[i] is string || b.V[i] is string ? string.CompareOrdinal(V[i].ToString(), b.V[i].ToString()) : ToD(V[i]).CompareTo(ToD(b.V[i]));
                if (c != 0) return c;
            }
            return V.Length.CompareTo(b.V.Length);
        }
        class ValueComparer : System.Collections.Generic.IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => x is string || y is string ? Equals(x.ToString(), y.ToString()) && x is string && y is string : ToD(x) == ToD(y);
            public int GetHashCode(object o) => 0;
        }

        /// <summary>HDevelop-style loop test: true while this value has not passed end in the step's direction.</summary>
        public bool Continue(HTuple end, HTuple step) => step.D >= 0 ? D <= end.D : D >= end.D;

        public void Dispose() { }
        public override string ToString() => V.Length == 1 ? V[0].ToString() : "[" + string.Join(",", V) + "]";
    }

    public class HTupleAccessException : Exception
    {
        public HTupleAccessException(string message) : base(message) { }
    }
}
