namespace Connector.DataModels
{
    /// <summary>
    /// Base of the records listed in data grids.
    /// </summary>
    public class BasicDataModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public object Data { get; set; }
        public bool IsSelected { get; set; }
    }
}
