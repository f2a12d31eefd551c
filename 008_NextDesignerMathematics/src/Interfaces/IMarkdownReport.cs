/*
 * Contract for types that render themselves as a Markdown report string.
 */
namespace NextDesignerMathematics.Interfaces
{
    public interface IMarkdownReport
    {
        string ToMarkdownReport();
    }
}
