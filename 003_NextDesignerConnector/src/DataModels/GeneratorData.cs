/*
 * Groups a solution generator's status as public fields: its report text, progress and solution
 * counts, task status and the data of its solutions.
 */
using System;
using System.Collections.Generic;
using Connector.Enums;

namespace NextDesignerConnector.DataModels
{
    public class GeneratorData
    {
        public String GeneratorReport;
        public int TotalSolutionsGenerated;
        public double TotalSolutionsProgress;
        public int SolutionsInPool;
        public int SolutionsInRepository;
        public int SolutionsDataInRepository;
        public TaskStatus GeneratorStatus;
        public List<SolutionData> data;
 
    }
}
