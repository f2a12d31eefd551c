/*
 * Pairs project data with an input model and hands each operation to one of them: elements come
 * from InputModel, properties come from ProjectData, and ElementScene combines both. Cloning and
 * tolerance comparison cover both parts, and JSON conversion round-trips the pair through
 * Newtonsoft.
 */
namespace NextDesignerElements
{
    using System.Collections.Generic;
    using Extensions;
    using Newtonsoft.Json;
    using NextDesignerGeometry.Extensions;
    using NextDesignerGeometry.Interfaces;
    using NextDesignerMathematics.Converters;
    using NextDesignerMathematics.Interfaces;

    public class Input:IComparableWithinTolerance, IJsonConvertable, IElementSceneConvertable, IProperties, IClone<Input>
    {
        public ProjectData ProjectData { get; }
        public InputModel InputModel { get; }

        /// <summary>
        /// Newtonsoft binds JSON properties to these parameters by name, so FromJson depends on the
        /// parameter names matching ProjectData and InputModel.
        /// </summary>
        [JsonConstructor]
        public Input(ProjectData projectData, InputModel inputModel)
        {
            this.ProjectData = projectData;
            this.InputModel = inputModel;
        }

        public Input Clone()
        {
            // Both parts go through their own Clone calls rather than being shared with the
            // original.
            return new Input(this.ProjectData.Clone(false), this.InputModel.Clone());
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Input FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Input>(jsonString);
        }

        public List<Element> ToElements()
        {
            return this.InputModel.ToElements();
        }

        public Dictionary<string, string> ToProperties()
        {
            return this.ProjectData.ToProperties();
        }

        public ElementScene ToElementScene()
        {
            return new ElementScene(this.ToElements(), this.ToProperties());
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Null, or any object that is not an Input, gives false rather than throwing.
            var anotherInput = another as Input;
            return anotherInput != null && (this.ToleranceEquals(anotherInput));
        }

        private bool ToleranceEquals(Input another)
        {
            // The comparison stops at the first part that differs. ProjectData is compared
            // numerically and InputModel through its own ToleranceEquals.
            if (!this.ProjectData.NumericalToleranceEquals(another.ProjectData)) return false;
            if (!this.InputModel.ToleranceEquals(another.InputModel)) return false;
            return true;
        }

    }
}
