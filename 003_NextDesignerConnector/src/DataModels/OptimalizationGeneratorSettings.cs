/*
 * Holds optimization generator settings whose setters enforce ranges and keep PopulationSize no
 * larger than FirstPopulationSize, and round-trips them through Newtonsoft.Json. The public
 * constructor sets defaults in an order that satisfies those cross-checks, and a separate private
 * constructor serves deserialization.
 */
using Connector.DataModels;
using Newtonsoft.Json;
using CallaNex.Config;
using System;
using System.Security.Policy;

namespace NextDesignerConnector.DataModels
{
    public class OptimalizationGeneratorSettings : BasicDataModel
    {
        public bool Optimize { set; get; }

        private int _numberOfGenerations;

        public int NumberOfGenerations
        {
            get { return _numberOfGenerations; }
            set 
            {
                // The accepted range is 1 to 200 inclusive.
                if (value > 200 || value <= 0)
                {
                    throw new ArgumentException("NumberOfGenerations out of range");
                }
                _numberOfGenerations = value;
            }
        }
        private int _firstPopulationSize;
        public int FirstPopulationSize
        {
            get { return _firstPopulationSize; }
            set
            {
                if (value > 5000 || value <= 0)
                {
                    throw new ArgumentException("FirstPopulationSize out of range");
                }
                // Lowering FirstPopulationSize below the current PopulationSize throws, so to
                // shrink both, lower PopulationSize first. While PopulationSize is still 0, this
                // check always passes.
                if (value < PopulationSize)
                {
                    throw new ArgumentException("FirstPopulationSize can't be smaller than PopulationSize");
                }
                _firstPopulationSize = value;
            }
        }
        private int _populationSize;
        public int PopulationSize
        {
            get { return _populationSize; }
            set
            {

                if (value > 5000 || value <= 0)
                {
                    throw new ArgumentException("PopulationSize out of range");
                }
                // To raise PopulationSize above the current FirstPopulationSize, raise
                // FirstPopulationSize first. While FirstPopulationSize is 0, every positive value
                // throws here.
                if (value > FirstPopulationSize)
                {
                    throw new ArgumentException("PopulationSize can't be bigger than FirstPopulationSize");
                }
                _populationSize = value;
            }
        }

        private int _numberOfSolutions;
        public int NumberOfSolutions 
        {
            get { return _numberOfSolutions; }
            set
            {
                if (value > 5000 || value <= 0)
                {
                    throw new ArgumentException("NumberOfSolutions out of range");
                }
                // Together with the check above, the accepted range is 1 to 100, since any value
                // over 100 throws here.
                if (value > 100)
                {
                    throw new ArgumentException("NumberOfSolutions can't be bigger than 100");
                }
                _numberOfSolutions = value;
            }
        }
        public int Seed { set; get; }
        public OptimalizationGeneratorSettings() 
        {
            // FirstPopulationSize must be set first: setting PopulationSize to 50 while
            // FirstPopulationSize is still 0 would throw. Once 100 is set, 50 passes because 50 is
            // not greater than 100.
            FirstPopulationSize = 100;
            PopulationSize = 50;
            NumberOfSolutions = 10;
            NumberOfGenerations = 10;
            Seed = 0;
        }
        /// <summary>
        /// Used by FromJson: the sizes start at 0, so the stored FirstPopulationSize and then
        /// PopulationSize pass their checks in the order ToJson writes them, whatever their values.
        /// </summary>
        [JsonConstructor]
        private OptimalizationGeneratorSettings(bool fromJson)
        {
        }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static OptimalizationGeneratorSettings FromJson(string jsonString)
        {
            // Any out-of-range value in the JSON makes a setter throw, so deserialization fails
            // instead of returning an object.
            return JsonConvert.DeserializeObject<OptimalizationGeneratorSettings>(jsonString);
        }
    }
}
