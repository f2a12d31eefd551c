/*
 * Extends ParameterInterval with an observable WrappedValue property, which the MVVM toolkit
 * generates from _wrappedValue. The constructor passes name, visibility and the optional unit type
 * to the base.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;

namespace NextDesignerWPF.Model
{
    [ObservableObject]
    public partial class ParameterIntervalExtended : ParameterInterval
    {
        [ObservableProperty]
        private WrappedInterval1D _wrappedValue;

        public void UpdateWarpped()
        {
            
        }

        public void UpdateValue()
        {
            
        }

        public ParameterIntervalExtended(string name, UserMode visibility, UnitType? unitType = null)
            : base(name, visibility, unitType){
        }
    }
}
