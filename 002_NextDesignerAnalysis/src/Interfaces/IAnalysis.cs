using NextDesignerAnalysis.Enums;
using NextDesignerElements;
using System;


namespace NextDesignerAnalysis.Interfaces
{
    /// <summary>
    /// Interface declares Analysis classes
    /// </summary>
    public interface IAnalysis
    {
        /// <summary>
        /// Method calculates the Results of Analysis of given <paramref name="analyticModel"/>
        /// </summary>
        /// <param name="analyticModel">Analytic Model to analyze</param>
        /// <param name="analysisType">Type of Analysis - if Rapid - faster method, more data but without scene visualization, 
        /// if With Result Results - slower method, less data but with scene visualization</param>
        /// <returns>Results Model with Results of Analysis Algorithm</returns>
        ResultModel Analyze(AnalyticModel analyticModel, AnalysisType analysisType);
    }
}
