/*
 * Extends the base project info with a list of analysis settings, passing name, description and
 * path to the base constructor and storing the list as given.
 */
using NextDesignerAnalysis.Interfaces;
using System.Collections.Generic;
using System.Security.Policy;

namespace NextDesignerConnector.DataModels
{
    public class DradalioProjectInfo : Connector.DataModels.ProjectInfo
    {
        public List<IAnalysis> AnalysisSettings { get; set; }
        public DradalioProjectInfo(string name, string description, string path, List<IAnalysis> analisysSettings) : base(name,description,path)
        {
            AnalysisSettings = analisysSettings;
        }
    }
}
