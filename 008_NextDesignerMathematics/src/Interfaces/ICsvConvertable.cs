/*
 * Contract for types that produce their own CSV text form.
 */
namespace NextDesignerMathematics.Interfaces
{
    public interface ICsvConvertable
    {
        string ToCsv();
    }
}
