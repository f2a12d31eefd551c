/*
 * Declares an on/off parameter exposed only at ND_Developer level. It defaults to false, so by
 * default samples are generated only on the walls parallel to the axes.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingGenerateSamplesOnTheGableWalls : ParameterSwitch
    {
        public override bool ValueDefault => false;
        public override Unit Unit => Unit.Toggle;
        public override UserMode Exposure => UserMode.ND_Developer;
        public override string Description => "If turned on, analytical samples will be generated not only on the walls parallel to the axes, but also on the gable walls.";
        public override Guid Guid => new Guid("aa3904c9-f121-43fe-855a-1f8b8800dec0");
    }
}
