/*
 * Declares an on/off parameter exposed only at ND_Developer level. It defaults to true, so the
 * extra sample check runs unless a developer switches it off.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingTryRemoveInvalidSamples : ParameterSwitch
    {
        public override bool ValueDefault => true;
        public override Unit Unit => Unit.Toggle;
        public override UserMode Exposure => UserMode.ND_Developer;
        public override string Description => "If turned on, an additional check is performed to make sure all analytical samples are properly generated.";
        public override Guid Guid => new Guid("f8d57441-52e9-46ee-a179-23866bcc3d2f");
    }
}
