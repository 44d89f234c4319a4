namespace Morph.FSContracts
{
    public sealed partial class ColumnProfile
    {
        // The record's fields under the names the compiled analyzers read them by, in field order.
        internal int[] qm => CountBuckets;
        internal int qn => MaxCountValue;
        internal int qo => TextCountValue;
        internal int qp => NumCountValue;
        internal int qq => IntegerCountValue;
        internal int qr => NonIntegerCountValue;
        internal int qs => DateCountValue;
        internal int qt => DateTimeCountValue;
        internal int qu => BoolCountValue;
        internal int qv => ErrorCountValue;
        internal int qw => NullCountValue;
    }
}
