/*
 * Contract for the application's paths (executable location, resources, settings files, solution
 * results, example project) and its version. It also covers typed settings read and stored by
 * type, and a readiness state with an asynchronous check.
 */
using System;
using System.Threading.Tasks;
using Connector.Enums;

namespace Connector.Interfaces
{
    /// <summary>
    /// Application paths and settings files.
    /// </summary>
    public interface ISettings
    {
        bool IsReady { get; }
        bool Check { get; set; }
        Task GetCheckSettings();
        Task<bool> CheckIfReady();
        string GetPathToExcecutingLocation();
        string GetPathToRecource(ResourceTypeEnum type);
        string GetPathToSettings();
        /// <summary>
        /// The overloads name the settings location by nothing, by a type or by a file name.
        /// </summary>
        string GetPathToSettings(Type type);
        string GetPathToSettings(string fileName);
        string GetPathToSolutionsResult();
        string GetPathToSolutionsResult(string fileName);
        string GetPathToExampleProject();
        string GetApplicationVersion();
        Task<T> GetSettings<T>();
        Task StoreSettings<T>(object setting);
    }
}
