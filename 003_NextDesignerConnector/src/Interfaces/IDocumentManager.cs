/*
 * Holds one active project and the operations around it: loading, saving or creating a project,
 * adding, updating and removing its elements, and reading stored solutions and their generations.
 * The project is swapped either through the ActiveProject setter or through SetActiveDocument.
 * Listeners learn of switches and edits through two events that share one argument type. Solutions
 * can be read in three ways: written into a channel, fetched one at a time by guid, or grouped per
 * generation.
 */
using Connector.DataModels.EventArgs;
using NextDesignerConnector.DataModels;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface IDocumentManager
    {
        Project ActiveProject { get; set; }

        bool IsReady { get; }

        bool IsBusy { get; set; }

        string IconPaths { get; }

        HashSet<SolutionData> SolutionsData { get; }

        /// <summary>
        /// Three UpdateElement overloads update a whole zone, only its geometry or only its
        /// parameters; the last two identify the element by a nullable guid.
        /// </summary>
        Task UpdateElement(Zone element);

        Task UpdateElement(Guid? element, IGeometryElement geometry);

        Task UpdateElement(Guid? element, ParameterGroup parameters);

        OptimizationSettings OptimalisationSettings { get; set; }

        List<SolutionGeneratorSettings> GeneratorSettings { get; set; }

        Task SaveActiveProject();

        /// <summary>
        /// The cancellation source is optional and defaults to null.
        /// </summary>
        Task<Project> LoadProject(string path, CancellationTokenSource cancelationTokenSource = null);

        void CreateNewProject(DradalioProjectInfo projectInfo);

        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentModified;

        /// <summary>
        /// The bool result reports the outcome of the switch, separately from the ActiveProject
        /// setter.
        /// </summary>
        bool SetActiveDocument(Project document);

        bool IsActiveProjectChange { get; set; }

        void AddElement(IElementConvertable element);

        /// <summary>
        /// Removal is keyed by both the guid and a type name string.
        /// </summary>
        void RemoveElement(Guid? guid, string typeName);

        ParameterGroup GetActiveProjectData();

        string ExportPath { get; }

        IElementConvertable GetSelectedElement(Guid elementGUID);

        /// <summary>
        /// Loaded solutions are written into the caller's channel, so the caller can read them as
        /// they arrive rather than waiting for a full list.
        /// </summary>
        Task LoadSolutions(string path, Channel<Solution> channel);

        Task<Solution> LoadSolution(Guid guid);

        Task<List<GenerationData>> GetGenerationsData();

        Task<SolutionData> GetSolutionData(Guid guid);

        Task<List<SolutionData>> GetSolutionData(GenerationData generation);

        Task<string> GetExistingSolutionIconPath(Guid guid);

        int GetCurrentGenerationsID(string path);
    }

}
