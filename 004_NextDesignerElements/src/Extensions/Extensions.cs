/*
 * Extension helpers that turn elements into render objects and solutions into ratings. They build
 * "Type_Member" keys and translate elements, scenes and data tables through a .resx resource file.
 * The translation methods follow one rule: only strings containing "_" are looked up in the
 * resources, and any lookup that returns null throws an ArgumentException. Each translating method
 * returns new objects and leaves its input unchanged. ToDataTableProperties builds a two-column
 * table whose column names contain "_", so passing it on to GetTranslated(DataTable) renames those
 * columns as well.
 */
using Newtonsoft.Json;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Optimization;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Resources;
using System;

namespace NextDesignerElements.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// The cast throws InvalidCastException when the element's Geometry does not implement
        /// IMeshRenderable. The same holds for ToSymbol.
        /// </summary>
        public static Surrounding ToSurrounding(this Element element)
        {
            return new Surrounding(((IMeshRenderable)element.Geometry).ToRenderMesh(), element.Name, element.Guid);
        }
        public static Symbol ToSymbol(this Element element)
        {
            return new Symbol(((IMeshRenderable)element.Geometry).ToRenderMesh(), element.Name, element.Guid);
        }
        /// <summary>
        /// Converts every solution to a Result and builds one shared reference from the maximum
        /// values. Factors whose names contain "Analysis" are replaced by 1 in that reference. Each
        /// result is then rated against the same reference, so the returned list has one rating per
        /// solution, in input order.
        /// </summary>
        public static List<Rating> ToRatings(this List<Solution> solutions)
        {
            List<Result> results = new List<Result>();

            foreach (var solution in solutions)
            {
                results.Add(solution.ToCardResult());
            }

            // The reference is built once, before the loop, so every rating in the list is
            // compared against the same values.
            Result max = NextDesignerMathematics.Optimization.Result.GetMaxValues(results).GetWithReplacedAnalysisFactorsWithMax1();
            var ratings = new List<Rating>();
            foreach (Result result in results)
            {
                ratings.Add(result.ToRating(max));
            }

            return ratings;
        }


        /// <summary>
        /// Converting an input to the standard, unique format for CarbonDesigner properties in user dictionaries.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static string ToClassAndPropertyKey(this object input, string propertyName)
        {
            // Uses the input's runtime type, not its static type. Only public properties are
            // found, so a private property name also throws.
            var type = input.GetType();
            var property = type.GetProperty(propertyName);
            if (property == null)
                throw new ArgumentException("There is no such property with the given name");
            // Example: a Building instance and "Height" give "Building_Height". The translation
            // methods below treat any string that contains "_" as a key of this form.
            return type.Name + "_" + propertyName;
        }

        /// <summary>
        /// Converting an input to the standard, unique format for CarbonDesigner properties in user dictionaries.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToClassAndOutputKey(this object input, string outputName)
        {
            // Unlike ToClassAndPropertyKey, this does no check that a member with that name
            // exists.
            return input.GetType().Name + "_" + outputName;
        }

        /// <summary>
        /// Translates Element using path to translation file. 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="pathToResources"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static Element GetTranslated(this Element element, string pathToResources)
        {
            // Opens the resource file on every call. A missing or unreadable file fails here,
            // before anything is translated.
            using (var transDict = new ResXResourceSet(pathToResources))
            {
                // This makes a separate copy, so the caller's element keeps its name and
                // properties.
                var elementClone = JsonConvert.DeserializeObject<Element>(JsonConvert.SerializeObject(element));
                // The element name is always looked up, even when it contains no "_", and a
                // missing entry throws.
                var translatedName = transDict.GetString(element.Name);
                if (translatedName == null)
                    throw new ArgumentException("Cannot take translation for " + element.Name);
                elementClone.Name = translatedName;

                var newProperties = new Dictionary<string,string>();
                foreach(var dictItem in element.Properties)
                {
                    var newKey = dictItem.Key;
                    var newValue = dictItem.Value;
                    // Keys without "_" are kept as they are. Example: "Building_Height" is
                    // replaced by its resource entry, while "Note" stays "Note".
                    if (newKey.Contains("_"))
                    {
                        newKey = transDict.GetString(newKey);
                    }
                    // Values follow the same rule, so a plain number such as "12.5" is copied
                    // unchanged.
                    if (newValue.Contains("_"))
                    {
                        newValue = transDict.GetString(newValue);
                    }
                    if (newKey == null || newValue == null)
                        throw new ArgumentException("For some reason newKey: " +newKey + " / newValue: " + newValue + " is null during translation. Original key was " + dictItem.Key + " and original value was " + dictItem.Value + ". Please check the dictionary.");
                    // Two different source keys can translate to the same text. The second Add
                    // then throws, and the error is rethrown with the translated pair in its
                    // message.
                    try
                    {
                        newProperties.Add(newKey, newValue);
                    }
                    catch (ArgumentException e)
                    {
                        throw new ArgumentException("For newKey: " + newKey + " with newValue: " + newValue + " this error occured: " + e.Message);
                    }
                }
                // The clone's original property dictionary is replaced as a whole, so keys that
                // were not translated are kept only through the copying above.
                elementClone.Properties = newProperties;

                return elementClone;
            }
        }

        /// <summary>
        /// Translates every element through GetTranslated(Element), which opens the resource file
        /// once per element, and then translates the scene's own properties by the same "_" rule.
        /// </summary>
        public static ElementScene GetTranslated(this ElementScene elementScene, string pathToResources)
        {
            var newElementList = new List<Element>();
            foreach(var elem in elementScene.Elements)
            {
                newElementList.Add(elem.GetTranslated(pathToResources));
            }

            var newProperties = new Dictionary<string, string>();
            using (var transDict = new ResXResourceSet(pathToResources))
            {
                foreach (var dictItem in elementScene.Properties)
                {
                    var newKey = dictItem.Key;
                    var newValue = dictItem.Value;
                    if (newKey.Contains("_"))
                    {
                        newKey = transDict.GetString(newKey);
                    }
                    if (newValue.Contains("_"))
                    {
                        newValue = transDict.GetString(newValue);
                    }
                    if (newKey == null || newValue == null)
                        throw new ArgumentException("For some reason newKey: " + newKey + " / newValue: " + newValue + " is null during translation. Original key was " + dictItem.Key + " and original value was " + dictItem.Value + ". Please check the dictionary.");
                    else
                        newProperties.Add(newKey, newValue);
                }
            }

            // Returns a new scene built from the translated clones and the new dictionary; the
            // input scene is left untouched.
            return new ElementScene(newElementList, newProperties);
        }

        public static DataTable GetTranslated(this DataTable dataTable, string pathToResources)
        {
            // DataTable.Clone copies only the schema, so the result starts with no rows and the
            // columns can be renamed without touching the source table.
            DataTable clone = dataTable.Clone();
            using (var transDict = new ResXResourceSet(pathToResources))
            {
                foreach (DataColumn columnName in clone.Columns)
                {
                    if (columnName.ColumnName.Contains("_"))
                    {
                        var newColumnName = transDict.GetString(columnName.ColumnName);
                        // A column whose name has "_" must have a resource entry. Other column
                        // names are kept.
                        if (newColumnName == null) throw new ArgumentException("It looks like name of the column: " + columnName.ColumnName + " is not there in the resources.");
                        columnName.ColumnName = newColumnName;
                    }
                }
                // Rows are read from the source table and added to the clone by position. This
                // works because the clone has the same columns in the same order.
                foreach (DataRow row in dataTable.Rows)
                {
                    var newRow = new object[row.ItemArray.Length];
                    var index = 0;
                    foreach(var column in row.ItemArray)
                    {
                        // Only string cells are candidates for translation. Numbers, dates and
                        // DBNull are copied as they are.
                        if(column is string stringValue)
                        {
                            string value = (stringValue.Contains("_")) ?
                                transDict.GetString(stringValue) : stringValue;
                            if(value == null)
                                throw new ArgumentException("Cannot find: " + stringValue +" in given resources.");

                            newRow[index] = value;
                        }
                        else
                            newRow[index] = column;
                        index++;

                    }
                    clone.Rows.Add(newRow);
                }
            }
            return clone;

        }

        /// <summary>
        /// Builds a two-column table with one row per entry returned by ToProperties, in the order
        /// that collection enumerates.
        /// </summary>
        public static DataTable ToDataTableProperties(this IProperties properties)
        {
            var origProperties = properties.ToProperties();
            DataTable props = new DataTable();
            // Both column names contain "_", so GetTranslated(DataTable) will look them up in the
            // resources and throw if they are missing.
            props.Columns.Add("Property_Name", typeof(string));
            props.Columns.Add("Property_Value", typeof(string));
            foreach(var orig in origProperties)
            {
                var row = props.NewRow();
                row["Property_Name"] = orig.Key;
                row["Property_Value"] = orig.Value;
                props.Rows.Add(row);
            }
            return props;
        }

        /// <summary>
        /// Copies the result with every factor whose key contains "Analysis" set to 1 and keeps the
        /// identifier. Example: {"Analysis_Sun": 7, "Area": 300} becomes {"Analysis_Sun": 1,
        /// "Area": 300}.
        /// </summary>
        private static Result GetWithReplacedAnalysisFactorsWithMax1(this Result result)
        {
            var newFactors = new SortedDictionary<string, double>();
            foreach(var factor in result.Factors)
            {
                var value = (factor.Key.Contains("Analysis")) ? 1 : factor.Value;
                newFactors[factor.Key] = value;
            }
            return new Result(newFactors, result.Identifier);
        }
    }
}
