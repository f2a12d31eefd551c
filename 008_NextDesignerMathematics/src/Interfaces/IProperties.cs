/*
 * Contract for types that expose themselves as string key/value pairs.
 */
using System.Collections.Generic;

namespace NextDesignerMathematics.Interfaces
{
    public interface IProperties
    {
        Dictionary<string, string> ToProperties();
    }
}
