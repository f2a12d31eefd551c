/*
 * An observable project record. Its name, location and description raise change notifications when
 * set. The model can be shown as a multi-line text summary or converted into the connector's
 * ProjectInfo.
 */
using Connector.DataModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NextDesignerWPF.Model
{
    [ObservableObject]
    public partial class ProjectInfoModel
    {
        /// <summary>
        /// The CommunityToolkit source generator turns each field like this one into a public
        /// property, here Name, that raises PropertyChanged.
        /// </summary>
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private string _location;

        [ObservableProperty]
        private string _description;

        public override string ToString()
        {
            System.Text.StringBuilder sb = new();

            sb.AppendLine("Project: ");
            sb.AppendLine("Name: " + Name);
            sb.AppendLine("Location: " + Location);
            sb.AppendLine("Description: " + Description);

            return sb.ToString();
        }

        /// <summary>
        /// Location is copied to ProjectInfo's Path; the name and description are copied unchanged.
        /// </summary>
        public ProjectInfo ToProjectInfo()
        {
            return new()
            {
                Path = Location,
                Description = Description,
                Name = Name
            };
        }
    }
}
