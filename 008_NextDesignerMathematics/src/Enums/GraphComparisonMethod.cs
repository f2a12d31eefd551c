namespace NextDesignerMathematics.Enums
{
    /// <summary>
    /// Selects how two graphs are compared.
    /// </summary>
    public enum GraphComparisonMethod
    {
        /// <summary>
        /// Nodes positions with numerical tolerance
        /// Node and Edge data completly contained within different generic
        /// </summary>
        NodesByEqualEdgesByNumericalToleranceWithoutData,

        /// <summary>
        /// Only for integers, fast, and only check node edges
        /// </summary>
        NodesByEqualEdgesIntegersCheckOnly,
    }
}
