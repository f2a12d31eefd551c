/*
 * Holds a scene as a list of mesh-based elements plus scene properties. Both constructors assign
 * through the Elements setter, which rejects an empty list or duplicate element GUIDs with
 * ArgumentException, so every instance holds at least one element and its GUIDs are unique.
 */
using NextDesignerElements.Extensions;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using NextDesignerGeometry.Interfaces;

namespace NextDesignerConnector.DataModels
{
     public class ElementSceneMeshBased
    {

        private List<ElementMeshBased> _elements;
        public List<ElementMeshBased> Elements
        {
            get { return _elements; }
            private set
            {
                if (value.Count == 0)
                    throw new ArgumentException("Element Scene should have at least 1 Element");
                // Example: three elements with GUIDs g1, g2, g1 give three list entries but only
                // two distinct ones, so the setter throws.
                var guidList = value.Select(x => x.Guid).ToList();
                if (guidList.Distinct().Count() != guidList.Count)
                    throw new ArgumentException("All Elements in Element Scene should have unique GUIDs");
                _elements = value;
            }
        }
        public Dictionary<string, string> Properties { get; set; }

        public ElementSceneMeshBased(ElementScene elementScene) 
        {
            // Each scene element is wrapped in ElementMeshBased, whose constructor converts its
            // geometry to a render mesh.
            this.Elements = elementScene.Elements.Select(x => new ElementMeshBased(x)).ToList().ToList() ;
            this.Properties = elementScene.Properties;
        }
        public ElementSceneMeshBased(List<ElementMeshBased> elements, Dictionary<string, string> properties)
        {
            Elements = elements;
            Properties = properties;
        }
    }
}
