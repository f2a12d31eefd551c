/*
 * Abstract base that makes each goal class build its default ranges for each space type.
 */
using System.Collections.Generic;

namespace CallaNex.Buildings.Kernel.Goals
{
    public abstract class GoalBase
    {
        public abstract Dictionary<NextDesignerElements.Enums.SpaceType, NextDesignerMathematics.Interfaces.IInterval> SetDefault();
    }
}
