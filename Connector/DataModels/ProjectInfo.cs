namespace Connector.DataModels
{
    /// <summary>
    /// Name, description and folder of a project. FilePath is the same folder as Path.
    /// </summary>
    public class ProjectInfo
    {
        public ProjectInfo()
        {
        }

        public ProjectInfo(string name, string description, string path)
        {
            Name = name;
            Description = description;
            Path = path;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string FilePath => Path;

        public override string ToString()
        {
            return $"{Name} ({Path})";
        }
    }
}
