using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the number of rays shot from each division point when dividing a Parcel.
    /// </summary>
    public sealed class ParcelDivisionSampleCount : ParameterDiscrete
    {
        /// <summary>
        /// Rays shot per division point when halving a Parcel by area. Raising it slows division
        /// but widens the variety of cuts.
        /// </summary>
        public override int ValueDefault { get { return 5; } }
        public override Unit Unit { get { return Unit.Count; } }
        public override UserMode Exposure { get { return UserMode.ND_Developer; } }
        public override string Description { get { return "Defines the number of rays that are shot from each division point in the process of dividing the Parcel into halves by area.\r\nHigher count is slower but allows more variance."; } }
        public override Guid Guid { get { return new Guid("eda83263-6730-4f55-9cc8-98a819c14cfe"); } }
    }
}
