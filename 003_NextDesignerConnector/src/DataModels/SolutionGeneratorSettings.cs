/*
 * Bundles the options for a solution generation run on top of the BasicDataModel fields: the
 * solution count, the generator method, a solver choice for each of parcels, building rails, axes
 * and masses, and a minimum parcel area. Presets come from GetDefault and GetDefaultList. ToJson
 * and FromJson convert a settings object to and from a JSON string with Newtonsoft.Json, and
 * deserialization goes through the constructor marked JsonConstructor.
 */
using System.Collections.Generic;
using Connector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerElements.Parameters;
using CallaNex.SolverSettings.Enums;
using Newtonsoft.Json;


namespace NextDesignerConnector.DataModels
{
    public class SolutionGeneratorSettings : BasicDataModel
    {
        public int NumberOfSolution { get; set; }
        public GeneratorMethodsEnum GeneratorMethod { get; set; }
        public ParcelSolverType ParcelSolverType { get; set; }
        public BuildingRailSolverType BuildingRailSolverType { get; set; }
        public BuildingAxisSolverType BuildingAxisSolverType { get; set; }
        public BuildingMassSolverType BuildingMassSolverType { get; set; }
        public double MinimumAreaParcel { get; set; }

        public SolutionGeneratorSettings()
        {
            // An Id of -1 and an empty name mark settings with no assigned identity; GetDefault
            // and both GetDefaultList entries start from this constructor and so carry these
            // values.
            Id = -1;
            Name = string.Empty;
            Data = null;
        }

        /// <summary>
        /// Sets only the identity; the count, method, solver types and minimum area stay at their
        /// type defaults.
        /// </summary>
        public SolutionGeneratorSettings(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public SolutionGeneratorSettings(int id, string name, int numberOfSolution, GeneratorMethodsEnum generatorMethod)
            
        {
            Id = id;
            Name = name;
            NumberOfSolution = numberOfSolution;
            GeneratorMethod = generatorMethod;
        }

        /// <summary>
        /// Differs from the JSON constructor by also taking the solution count and by defaulting
        /// the minimum parcel area to 1500, whereas GetDefault uses 100; Id and Name are not set
        /// here.
        /// </summary>
        public SolutionGeneratorSettings(int numberOfSolution, ParcelSolverType parcelSolverType, BuildingRailSolverType buildingRailSolverType, BuildingMassSolverType buildingMassSolverType, BuildingAxisSolverType buildingAxisSolverType, double minimumAreaParcel = 1500)
        {
            NumberOfSolution = numberOfSolution;
            ParcelSolverType = parcelSolverType;
            BuildingAxisSolverType = buildingAxisSolverType;
            BuildingMassSolverType = buildingMassSolverType;
            BuildingRailSolverType = buildingRailSolverType;
            MinimumAreaParcel = minimumAreaParcel;
        }

        /// <summary>
        /// Newtonsoft.Json calls this constructor and matches its parameters to JSON properties by
        /// name. It then assigns other JSON properties that have setters, such as NumberOfSolution
        /// and GeneratorMethod, after construction.
        /// </summary>
        [JsonConstructor]
        public SolutionGeneratorSettings(ParcelSolverType parcelSolverType, BuildingRailSolverType buildingRailSolverType, BuildingMassSolverType buildingMassSolverType, BuildingAxisSolverType buildingAxisSolverType, double minimumAreaParcel)
        {
            ParcelSolverType = parcelSolverType;
            BuildingAxisSolverType = buildingAxisSolverType;
            BuildingMassSolverType = buildingMassSolverType;
            BuildingRailSolverType = buildingRailSolverType;
            MinimumAreaParcel = minimumAreaParcel;
        }

        /// <summary>
        /// Fifty solutions with a minimum parcel area of 100; GeneratorMethod is not set and keeps
        /// its enum default.
        /// </summary>
        public static SolutionGeneratorSettings GetDefault()
        {
            return new SolutionGeneratorSettings()
            {
                NumberOfSolution = 50,
                ParcelSolverType = ParcelSolverType.BottleBrushGeometryBlob,
                BuildingAxisSolverType = BuildingAxisSolverType.CloseToBorderLine,
                BuildingMassSolverType = BuildingMassSolverType.NextDesignerMath,
                BuildingRailSolverType = BuildingRailSolverType.ClosedCurveOffset,
                MinimumAreaParcel = 100
            };
        }

        public static List<SolutionGeneratorSettings> GetDefaultList()
        {
            // Two presets: the GetDefault settings first, then a ten-solution variant that changes
            // the parcel, axis and rail solvers but keeps the mass solver and the minimum area.
            return new List<SolutionGeneratorSettings>
            {
                GetDefault(),
                new SolutionGeneratorSettings()
                {
                    NumberOfSolution = 10,
                    ParcelSolverType = ParcelSolverType.PlaneStrain,
                    BuildingAxisSolverType = BuildingAxisSolverType.ParallelToBorderLine,
                    BuildingMassSolverType = BuildingMassSolverType.NextDesignerMath,
                    BuildingRailSolverType = BuildingRailSolverType.OffsetLineDynamic,
                    MinimumAreaParcel = 100
                }
            };
        }

        public string ToJson()
        {
            // Uses default Newtonsoft.Json settings; FromJson reads the result back through the
            // JsonConstructor.
            return JsonConvert.SerializeObject(this);
        }

        public static SolutionGeneratorSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolutionGeneratorSettings>(jsonString);
        }
    }
}
