/*
 * Bundles a document's GUID, name, path, parcel, building mass groups and generator settings as
 * public fields set by the constructor, and implements IDocument.
 */
using System;
using System.Collections.Generic;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;
using NextDesignerGeometry.Extensions;

namespace NextDesignerConnector.DataModels
{
    public class NextDesingerDocument : IDocument
    {
        public Guid Guid;
        public string Name;
        public string Path;
        public Parcel Parcel;
        public List<BuildingMassesGroup> BuildingMassesGroups;
        public List<SolutionGeneratorSettings> BuildingMassGeneratorSettings;
        /// <summary>
        /// The only settable property; the constructor leaves it null until a caller assigns a
        /// scene.
        /// </summary>
        public ElementScene ElementScene  { get; set; }



        public NextDesingerDocument(Guid guid, string name, string path, Parcel parcel, List<BuildingMassesGroup> buildingMassesGroups, List<SolutionGeneratorSettings> buildingMassGeneratorSettings)
        {
            this.Guid = guid;
            this.Name = name;
            this.Path = path;
            this.Parcel = parcel;
            // The lists are stored by reference, so later changes the caller makes to them show up
            // in the document.
            this.BuildingMassesGroups = buildingMassesGroups;
            this.BuildingMassGeneratorSettings = buildingMassGeneratorSettings;
        }
    }
}
