/*
 * Both checks return true and set their reason to an empty string, whatever solution is passed.
 */
using NextDesignerElements;

namespace CallaNex.Optimization
{
    public static class SolutionValidator
    {
        public static bool IsValidForDisplay(Solution solution, out string whyNot)
        {
            whyNot = "";
            return true;
        }

        public static bool IsValidForResults(Solution solution, out string whyNot)
        {
            whyNot = "";
            return true;
        }
    }
}
