/*
 * Groups uniquely identified analytic elements with extra obstruction meshes, the names of the
 * analyses to run and a model name. The element list is checked on every assignment: it must not
 * be empty and its Guids must be distinct. The model turns its contents into a merged ElementScene
 * for display, a Scene of blocking meshes, hierarchy elements and a property dictionary. Two
 * tolerance comparisons are offered, one that matches element Guids and one that ignores them.
 * Clone copies elements with their own Guids kept, so the uniqueness rule still holds for the
 * copy.
 */
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class AnalyticModel : IElementSceneConvertable, IJsonConvertable, IComparableWithinTolerance, IProperties, ICloneElementWithGuidOrWithout<AnalyticModel>
    {
        /// <summary>
        /// Set only through AnalyticElements, so it always holds a list that has passed the checks
        /// below.
        /// </summary>
        private List<AnalyticElement> _analyticElements;

        public List<AnalyticElement> AnalyticElements
        {
            get
            {
                return _analyticElements;
            }

            private set
            {
                // An empty list is rejected, so every model holds at least one element.
                if (value.Count == 0 || value == null)
                {
                    throw new ArgumentException("Analytic Model cannot be empty");
                }

                // The check compares the Guid count with the distinct count. For example, three
                // elements where two share a Guid give 2 distinct against 3, and the setter
                // throws.
                var uniqueIds = value.Select(x => x.Guid).ToList();

                if (uniqueIds.Distinct().Count() != uniqueIds.Count)
                {
                    throw new ArgumentException("All Elements should have unique GUIDs");
                }

                _analyticElements = value;
            }
        }

        /// <summary>
        /// Meshes that block analysis but belong to no analytic element. Every constructor either
        /// copies the given list or starts an empty one.
        /// </summary>
        public List<Mesh> Obstructions { get; }

        /// <summary>
        /// The two longer constructors store the caller's list as given; the others start with an
        /// empty list.
        /// </summary>
        public List<string> NamesOfAnalysesToBeUsed { get; set; }

        public Guid Guid { get; }

        public string Name { get; set; }

        /// <summary>
        /// Used by Json.NET, so a deserialized model keeps its Guid and name and goes through the
        /// same element checks.
        /// </summary>
        [JsonConstructor]
        public AnalyticModel(List<AnalyticElement> analyticElements, List<Mesh> obstructions, List<string> namesOfAnalysesToBeUsed, Guid guid, string name)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = obstructions.ToList();
            NamesOfAnalysesToBeUsed = namesOfAnalysesToBeUsed;
            Guid = guid;
            Name = name;
        }

        /// <summary>
        /// The shorter constructors fill in whatever they are not given: the name "No name", an
        /// empty analysis list, no obstructions, or a new Guid.
        /// </summary>
        public AnalyticModel(List<AnalyticElement> analyticElements, List<Mesh> obstructions, List<string> namesOfAnalysesToBeUsed, Guid guid)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = obstructions.ToList();
            NamesOfAnalysesToBeUsed = namesOfAnalysesToBeUsed;
            Guid = guid;
            Name = "No name";

        }

        public AnalyticModel(List<AnalyticElement> analyticElements, List<Mesh> obstructions, Guid guid)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = obstructions.ToList();
            NamesOfAnalysesToBeUsed = new List<string>();
            Guid = guid;
            Name = "No name";
        }

        public AnalyticModel(List<AnalyticElement> analyticElements, List<Mesh> obstructions)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = obstructions.ToList();
            NamesOfAnalysesToBeUsed = new List<string>();
            Guid = Guid.NewGuid();
            Name = "No name";
        }

        public AnalyticModel(List<AnalyticElement> analyticElements, Guid guid)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = new List<Mesh> { };
            NamesOfAnalysesToBeUsed = new List<string>();
            Guid = guid;
            Name = "No name";

        }

        public AnalyticModel(List<AnalyticElement> analyticElements)
        {
            AnalyticElements = analyticElements.ToList();
            Obstructions = new List<Mesh> { };
            NamesOfAnalysesToBeUsed = new List<string>();
            Guid = Guid.NewGuid();
            Name = "No name";
        }

        /// <summary>
        /// The names are copied into a new list so the clone can change its analyses independently.
        /// Elements are cloned with their own Guids, while the model's Guid is renewed only when
        /// asked.
        /// </summary>
        public AnalyticModel Clone(bool createNewGuid = false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;

            List<string> namesOfAnalysesToBeUsed = new List<string>();

            foreach (var nameOfAnalysesToBeUsed in NamesOfAnalysesToBeUsed)
            {
                namesOfAnalysesToBeUsed.Add(nameOfAnalysesToBeUsed);
            }

            return new AnalyticModel(AnalyticElements.Select(x => x.Clone(false)).ToList(), Obstructions.Select(x => x.Clone()).ToList(), namesOfAnalysesToBeUsed, guid, Name);
        }

        public override string ToString()
        {
            return $"{Name} Analytic Model for {GetStringForAllNames()} with {AnalyticElements.Count} Analytic Elements and {Obstructions.Count} Obstructions";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AnalyticModel FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<AnalyticModel>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            AnalyticModel anotherAnalyticModel = another as AnalyticModel;

            return (anotherAnalyticModel != null && ToleranceEquals(anotherAnalyticModel));
        }

        /// <summary>
        /// Entries are keyed by class and member name. The analyses appear as one joined string,
        /// and the elements and obstructions only as counts.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndPropertyKey(nameof(Name)), Name},
                {this.ToClassAndOutputKey(nameof(NamesOfAnalysesToBeUsed)), GetStringForAllNames()},
                {this.ToClassAndOutputKey(nameof(AnalyticElements) + "Count"), AnalyticElements.Count.ToString()},
                {this.ToClassAndOutputKey(nameof(Obstructions) + "Count"), Obstructions.Count.ToString()},
            };
        }

        /// <summary>
        /// Each element adds its own scene: its mesh plus its samples.
        /// </summary>
        public ElementScene ToElementScene()
        {
            List<ElementScene> elementScenes = new List<ElementScene>();

            foreach (var analyticElement in AnalyticElements)
            {
                elementScenes.Add(analyticElement.ToElementScene());
            }

            // Obstructions form one extra scene, which is added only when there is at least one
            // obstruction.
            if (Obstructions.Count > 0)
            {
                List<Element> obstructions = new List<Element>();

                foreach (var obstruction in Obstructions)
                {
                    obstructions.Add(new Element(obstruction, NextDesignerElements.Settings.ColorSettings.ObstructionColor));
                }

                elementScenes.Add(new ElementScene(obstructions));
            }

            // Merges all scenes into one element list and attaches the model's properties to the
            // result.
            return new ElementScene(ElementScene.Merge(elementScenes).Elements, ToProperties());
        }

        /// <summary>
        /// Collects the meshes that block analysis: every obstruction first, then the mesh of each
        /// element flagged IsObstacle. Elements without the flag are left out. The meshes are added
        /// as stored, not cloned.
        /// </summary>
        public Scene ToScene()
        {
            List<Mesh> meshes = new List<Mesh>();

            foreach (var obstruction in Obstructions)
            {
                meshes.Add(obstruction);
            }

            foreach (var analyticElement in AnalyticElements)
            {
                if (analyticElement.IsObstacle)
                {
                    meshes.Add(analyticElement.Mesh);
                }
            }

            return new Scene(meshes);
        }

        /// <summary>
        /// Lists the elements in the same order as AnalyticElements.
        /// </summary>
        public List<IHierarchyElement> ToHierarchyElements()
        {
            List<IHierarchyElement> hierarchyElements = new List<IHierarchyElement>();

            foreach (var analyticElement in AnalyticElements)
            {
                hierarchyElements.Add(analyticElement);
            }

            return hierarchyElements;
        }

        /// <summary>
        /// Ignores both the model's Guid and the elements' Guids. Elements are compared with their
        /// Guid-free comparison, but their ParentGuid values must still match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuids(AnalyticModel another)
        {
            if (Name != another.Name)
            {
                return false;
            }

            if (another.NamesOfAnalysesToBeUsed.Count != NamesOfAnalysesToBeUsed.Count)
            {
                return false;
            }

            // Analysis names are compared by position, so the same names in a different order
            // count as different.
            for (int i = 0; i < another.NamesOfAnalysesToBeUsed.Count; i++)
            {
                if (another.NamesOfAnalysesToBeUsed[i] != NamesOfAnalysesToBeUsed[i])
                {
                    return false;
                }
            }

            if (another.AnalyticElements.Count != AnalyticElements.Count)
            {
                return false;
            }

            // Elements are also paired by index, so reordering the elements makes the models
            // unequal.
            for (int i = 0; i < another.AnalyticElements.Count; i++)
            {
                if (!another.AnalyticElements[i].ToleranceEqualsWithoutGuid(AnalyticElements[i]))
                {
                    return false;
                }
            }

            if (another.Obstructions.Count != Obstructions.Count)
            {
                return false;
            }

            for (int i = 0; i < another.Obstructions.Count; i++)
            {
                if (!another.Obstructions[i].ToleranceEquals(Obstructions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ignores only the model's own Guid. Each element is compared through its public
        /// ToleranceEquals, which requires matching element Guids.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(AnalyticModel another)
        {
            if (Name != another.Name)
            {
                return false;
            }

            if (another.NamesOfAnalysesToBeUsed.Count != NamesOfAnalysesToBeUsed.Count)
            {
                return false;
            }

            for (int i = 0; i < another.NamesOfAnalysesToBeUsed.Count; i++)
            {
                if (another.NamesOfAnalysesToBeUsed[i] != NamesOfAnalysesToBeUsed[i])
                {
                    return false;
                }
            }

            if (another.AnalyticElements.Count != AnalyticElements.Count)
            {
                return false;
            }

            for (int i = 0; i < another.AnalyticElements.Count; i++)
            {
                if (!another.AnalyticElements[i].ToleranceEquals(AnalyticElements[i]))
                {
                    return false;
                }
            }

            if (another.Obstructions.Count != Obstructions.Count)
            {
                return false;
            }

            for (int i = 0; i < another.Obstructions.Count; i++)
            {
                if (!another.Obstructions[i].ToleranceEquals(Obstructions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the Guid check to ToleranceEqualsWithoutGuid. It is reached only through the public
        /// overload, after the cast has succeeded.
        /// </summary>
        private bool ToleranceEquals(AnalyticModel another)
        {
            if (Guid != another.Guid)
            {
                return false;
            }

            return ToleranceEqualsWithoutGuid(another);
        }

        /// <summary>
        /// Joins the names with ", ". For example, ["A", "B"] gives "A, B" and an empty list gives
        /// "No analysis". It is used by both ToString and ToProperties.
        /// </summary>
        private string GetStringForAllNames()
        {
            if (NamesOfAnalysesToBeUsed.Count == 0)
            {
                return "No analysis";
            }

            string analyses = NamesOfAnalysesToBeUsed.First();

            for (int i = 1; i < NamesOfAnalysesToBeUsed.Count; i++)
            {
                analyses += ", " + NamesOfAnalysesToBeUsed[i];
            }

            return analyses;
        }
    }
}
