/*
 * Declares asynchronous operations for creating and opening projects, running the generator,
 * fetching scenes by ViewTypeEnum and solution Guid, baking solutions, and adding, removing or
 * updating elements. Completion and progress are reported through EventHandler callbacks carrying
 * TaskComplete, TaskStatus or FileLoaded arguments, and many of these handlers default to null.
 * Long operations accept an optional CancellationTokenSource.
 */
using Connector.DataModels;
using Connector.DataModels.EventArgs;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Factories;
using NextDesignerElements;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface IApplicationService
    {
        Task CreateProject(DradalioProjectInfo projectInfo, EventHandler<TaskCompleteEventArgs> handler = null);

        string GetFolderPath(EventHandler<TaskCompleteEventArgs> handler = null);

        Task OpenProjectFile(EventHandler<FileLoadedEventArgs> handler, CancellationTokenSource cancelationTokenSource = null);

        Task OpenExampleFile(ExampleProjectEnum exampleProjectEnum, EventHandler<FileLoadedEventArgs> handler);

        /// <summary>
        /// Because the parameter is a ViewTypeEnum, an alias such as SunResult arrives as the same
        /// value as SunResultsView.
        /// </summary>
        Task<ElementScene> GetSolutionModel(ViewTypeEnum typeName, Guid solutionGUID);

        Task<ElementScene> GetInputModelView(ViewTypeEnum typeName);

        Task RunGenerator(EventHandler<TaskStatusEventArgs> handler, CancellationTokenSource cancelationToken = null);

        Task BakeSolution(Guid solutionGUID, EventHandler<TaskCompleteEventArgs> handler = null);

        void OpenSolutionDirectory();
        
        Task ImportInputModel(EventHandler<TaskStatusEventArgs> handler = null, bool surroundingOnly = false);

        /// <summary>
        /// T must be a reference type implementing IElementConvertable. The next overload adds a
        /// parent Guid, and AddNewElements returns several elements.
        /// </summary>
        Task<T> AddNewElement<T>(EventHandler<TaskStatusEventArgs> handler) where T : class, IElementConvertable;

        Task<T> AddNewElement<T>(Guid parentGuid, EventHandler<TaskStatusEventArgs> handler) where T : class, IElementConvertable;

        Task<IEnumerable<T>> AddNewElements<T>(Guid parentGuid, EventHandler<TaskStatusEventArgs> handler) where T : class, IElementConvertable;

        Task RemoveElement(Guid? guid, string typeName, EventHandler<TaskCompleteEventArgs> handler);

        Task UpdateElement(Zone zone, EventHandler<TaskCompleteEventArgs> handler = null);

        /// <summary>
        /// Obsolete without a message makes each call to this overload a compiler warning, not an
        /// error.
        /// </summary>
        [Obsolete]
        Task UpdateElement(Guid? elementGuid, object parameterToUpdate, EventHandler<TaskCompleteEventArgs> handler = null);

        event EventHandler<ActiveDocumentChangedEventArgs> ProjectOpened;

        bool IsGeneratorReady { get; }
    }
}
