/*
 * Records one generation run: its name, GUID, path, solution count, and the paths and GUIDs of its
 * solutions, with a creation time. The parameterless and six-argument constructors stamp the time
 * with local DateTime.Now, while the seven-argument constructor keeps a supplied date. The setter
 * is private, so only the constructors set it.
 */
using System;
using System.Collections.Generic;

namespace NextDesignerConnector.DataModels
{
    public class GenerationData
    {
        public String Name { set; get; }
        public Guid Guid { set; get; }
        public String Path { set; get; }
        public int NumberOfSolutions { set; get; }
        public List<string> SolutionPaths { set; get; }
        public List<Guid> SolutionGuids { set; get; }
        public DateTime CreationDate { get; private set; }

        public GenerationData()
        {
            this.CreationDate = DateTime.Now;
        }
        /// <summary>
        /// The solution count is stored as given and is not compared with the lengths of the two
        /// lists.
        /// </summary>
        public GenerationData(string name, Guid guid, string path, int numberOfSolutions, List<string> solutionPaths, List<Guid> solutionGuids)
        {
            this.Name = name;
            this.Guid = guid;
            this.Path = path;
            this.NumberOfSolutions = numberOfSolutions;
            this.SolutionPaths = solutionPaths;
            this.SolutionGuids = solutionGuids;
            this.CreationDate = DateTime.Now;
        }
        public GenerationData(string name, Guid guid, string path, int numberOfSolutions, List<string> solutionPaths, List<Guid> solutionGuids, DateTime creationDate)
        {
            this.Name = name;
            this.Guid = guid;
            this.Path = path;
            this.NumberOfSolutions = numberOfSolutions;
            this.SolutionPaths = solutionPaths;
            this.SolutionGuids = solutionGuids;
            this.CreationDate = creationDate;
        }
    }
}
