using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the trim to Parcel coefficient for which the street is no longer generated.
    /// </summary>
    public sealed class RailTrimToParcelCoefficient : ParameterContinuous
    {
        /// <summary>
        /// The description text repeats the one from RailSimplificationTolerance and does not
        /// describe this coefficient.
        /// </summary>
        public override double ValueDefault { get { return 0.8; } }
        public override Unit Unit { get { return Unit.Coefficient; } }
        public override UserMode Exposure { get { return UserMode.Expert; } }
        public override string Description { get { return "Defines the maximum tolerance for Axis simplification."; } }
        public override Guid Guid { get { return new Guid("91362e08-49dd-403f-9cd1-b9c0134190f1"); } }
    }
}
