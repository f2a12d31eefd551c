/*
 * Declares an Advanced-mode integer option whose default of 0 is listed as Flat in its own
 * description. The explicit constructor only chains to the base constructor and adds nothing.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingRoofType : ParameterDiscrete
    {
        public override int ValueDefault => 0;
        public override Unit Unit => Unit.Option;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the rooftype of a building.\n0 - Flat\n1 - Gable\n2 - Hip";
        public override Guid Guid => new Guid("de1f5e0e-6ee4-45f4-846e-c1796c5fff2a");

        public BuildingRoofType() : base()
        {
        }
    }
}
