/*
 * A description attribute that keeps a unit resource key in Unit and leaves the base description
 * at its default.
 */
using System.ComponentModel;
using System.Resources;

namespace NextDesignerWPF.Localization
{
    public class UnitAttribute : DescriptionAttribute
    {
        public string Unit { get; }
        public UnitAttribute(string resourceKey) : base()
        {

            Unit = resourceKey;
        }

        public UnitAttribute() : base() { }
    }
}
