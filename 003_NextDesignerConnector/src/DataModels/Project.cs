/*
 * Holds a project's name, description, path, settings, input model, project data, analysis
 * settings and solutions, and tracks changes through IsModified. Every constructor, and each
 * assignment to Solutions, calls OnModified, which sets the flag to true. IsEmpty checks that the
 * input and its zone lists are present, and GetFilePath maps a property name to a JSON file under
 * ProjectPath.
 */
using Connector.DataModels;
using Newtonsoft.Json;
using NextDesignerAnalysis.Interfaces;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;
using CallaNex.Config;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Policy;
using System.Xml.Schema;
using File = System.IO.File;

namespace NextDesignerConnector.DataModels
{
    public class Project
    {
        public string Name;
        public string Description;
        public List<CallaNex.Config.SettingsBase> Settings { get; set; }
        public string ProjectPath { get; set; }
        public int CurrentGenerationID { get; set; }

        public List<IAnalysis> AnalysisSettings;

        public Solution InitialSolution { get; set; }

        public ProjectData ProjectData { get; set; }

        public InputModel InputModel { get; set; }

        public bool IsModified { set; get; }

        private List<Solution> _solutions;

        public List<Solution> Solutions
        {
            get { return _solutions; }
            set
            {
                _solutions = value;

                OnModified();
            }
        }
        public Project()
        {
            OnModified();
        }
        public Project(DradalioProjectInfo projectInfo)
        {
            this.ProjectPath = projectInfo.FilePath;
            this.Description = projectInfo.Description;
            this.Name = projectInfo.Name;
            this.AnalysisSettings = projectInfo.AnalysisSettings;
            InputModel = new InputModel();
            Solutions = new List<Solution>();
            OnModified();
        }
        public Project(Input input, string path)
        {
            this.ProjectPath = path;
            this.Description = "";
            this.Name = input.ProjectData.ProjectName;
            this.AnalysisSettings = new List<IAnalysis>();
            this.InputModel = input.InputModel;
            this.ProjectData = input.ProjectData;
            Solutions = new List<Solution>();
            OnModified();
        }
        public ProjectInfo GetProjectInfo()
        {
            // Returns a base ProjectInfo, so the analysis settings are not carried over.
            return new ProjectInfo(Name, Description, ProjectPath);
        }


      
        public bool IsEmpty()
        {
            if (InputModel == null)
                return true;

            if (ProjectData == null)
                return true;

            // With the null-conditional operator, a null CheckZones list gives null, which is not
            // equal to 0, so only an existing empty list counts as empty. The same holds for
            // BuildingZones below.
            if (InputModel.CheckZones?.Count == 0)
                return true;

            if (InputModel.BuildingZones?.Count == 0)
                return true;
            return false;
        }
        public string GetFilePath(string propertyName)
        {
            string file = null;
            // Solutions has no single file and throws NotSupportedException. Any other name maps
            // to its own file; for example, "Settings" gives ProjectPath combined with
            // Settings.json.
            if (propertyName == nameof(Solutions))
            {
                throw new NotSupportedException();
            }
            else
            {
                file = propertyName + ".json";
            }
            // Path.Combine throws ArgumentNullException when ProjectPath is null, so ProjectPath
            // must be set before this is called.
            return Path.Combine(ProjectPath, file);
        }
        public void OnModified()
        {
            IsModified = true;
        }
    }
}
