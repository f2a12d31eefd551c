/*
 * Decimal-place choices that double.ToStringReport turns into format strings.
 */
namespace NextDesignerMathematics.Enums
{
    public enum DoubleStringReportType
    {
        Two,
        Three,
        Ten
    }
}
