/*
 * Loads a bundled example project as a Solution. The preset is mapped to a resource key and
 * resolved to a path through ISettings. The data service then reads InitialSolution.json under
 * that path and parses it with Solution.FromJson.
 */
using System.Threading.Tasks;
using Connector.DataModels;
using Connector.Enums;
using Connector.Interfaces;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;

namespace NextDesignerConnector.Factories;

public class ExampleProjectService
{
    protected IDataService _dataService;
    protected ISettings _settings;

    public ExampleProjectService(IDataService dataService, ISettings settings)
    {
        _dataService = dataService;
        _settings = settings;
    }

    public async Task<Solution> LoadExampleProject(ExampleProjectEnum exampleProject)
    {
        string exampleProjectResourceKey = _settings.GetPathToRecource(
            ExampleProjectInputFactory.GetResourceKey(exampleProject));
        return await _dataService.LoadDataAsync<Solution>(exampleProjectResourceKey + "/InitialSolution.json",
            (str) => Solution.FromJson(str), true);
    }
}
