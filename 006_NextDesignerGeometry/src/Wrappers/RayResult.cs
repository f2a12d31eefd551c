using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NextDesignerMathematics.Data;

namespace NextDesignerGeometry.Wrappers
{
    /// <summary>
    /// RayResult is serialized form of Ray that can be passed into Grasshopper.
    /// 
    /// Value State represents outcome of trace - or lack of trace.
    /// Possible outcomes are: 
    /// - Ready - ray hasn't been traced
    /// - Hit - ray hit target
    /// - Miss - ray missed target
    /// 
    /// Other members are:
    /// - Ray
    /// - Identifier - to sort it out later and to keep original order of rays in result
    /// </summary>
    public class RayResult : IComparableWithinTolerance, IJsonConvertable, IClone<RayResult>
    {
        /// <summary>
        /// Ray (it has origin and direction properties - and can be traced)
        /// </summary>
        public Ray Ray {get;}

        /// <summary>
        /// Primitive enum that describes RayResult state
        /// </summary>
        public RayResultState State {get;}

        /// <summary>
        /// Text that contains useful identifier of ray - index in order to sort out results etc
        /// </summary>
        public string Identifier {get;}

        /// <summary>
        /// Constructor for RayResult.
        /// 
        /// Identifier is optional - better to use one.
        /// </summary>
        public RayResult(Ray ray, RayResultState state, string identifier)
        {
            // Ray, State and Identifier are get-only, so a result can change only by producing a
            // new instance.
            this.Ray = ray;
            this.State = state;
            this.Identifier = identifier;
        }

        public override string ToString()
        {
            return this.Identifier + " RayResult with State: " + ToString(State);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is RayResult anotherRayResult)
            {
                return ToleranceEquals(anotherRayResult);
            }
            return false;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RayResult FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<RayResult>(jsonString);
        }

        public RayResult Clone()
        {
            return new RayResult(Ray.Clone(), State, Identifier);
        }

        /// <summary>
        /// Whole point is that state cannot be changed after creation - so this one create new one instead of updating existing one.
        /// </summary>
        public RayResult CloneWithNewState(RayResultState newState)
        {
            // Only Ready results can take a new state, so Hit or Miss is final once set.
            if (State != RayResultState.Ready)
            {
                throw new ArgumentException("Ray have to have Ready state to update it. Other states cannot be replaced.");
            }
            // The ray is cloned, so the new result does not share its Ray with the original.
            return new RayResult(Ray.Clone(), newState, Identifier);
        }

        /// <summary>
        /// Converts single Ray into Ready state RayResult without identifier.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        public static RayResult ToRayResult(Ray ray)
        {
            // Results made here all share an empty Identifier, so tolerance comparison cannot tell
            // them apart by identifier.
            return new RayResult(ray, RayResultState.Ready, String.Empty);
        }

        /// <summary>
        /// Converts Ray into Ready state RayResult with nice identifier
        /// 
        /// Identifier could be index from list of rays from which it was removed
        /// </summary>
        public static RayResult ToRayResult(Ray ray, string identifier)
        {
            return new RayResult(ray, RayResultState.Ready, identifier);
        }

        /// <summary>
        /// Converts list of rays - and returns it as list or RayResults
        /// 
        /// Ray and Identifier lists should be on same length.
        /// </summary>
        public static List<RayResult> ToRayResults(List<Ray> rays, List<string> identifiers)
        {
            // Pairs are matched by index, so the lengths must be equal before any result is built.
            if(rays.Count != identifiers.Count)
            {
                throw new ArgumentException("Rays list and Identifiers list should have same length");
            }

            List<RayResult> rayResults = new List<RayResult>();
            for (int i = 0; i < rays.Count; i ++)
            {
                rayResults.Add(new RayResult(rays[i], RayResultState.Ready, identifiers[i]));
            }
            return rayResults;
        }

        /// <summary>
        /// A static method that uses Ray method to create RayResults that align with cone segment.
        /// 
        /// Angle between cone and XY plane of cone (without segment) is 90 degrees - half of a PI arch.
        /// </summary>
        /// <param name="originAndDirection">Ray that determines origin of cone and direction of cone</param>
        /// <param name="circularSegmentAngle">Angle of cone segment -> (0;2PI]</param>
        /// <param name="angleBetweenConeAndXy">Angle between vector defined by origin and direction of Ray and the ray that is on the outside of cone - on its base -> (0;2PI)</param>
        /// <param name="numberOfRays">Number of rays that align with cone segment plane. They lie on cone surface - alin with base of circular segment. </param>
        public static List<RayResult> CreateConeSegmentOfRayResults(Ray originAndDirection, double circularSegmentAngle, double angleBetweenConeAndXy, int numberOfRays)
        {
            List<string> identifiers;
            // The trailing true asks the Ray factory to fill identifiers, which are then paired
            // one-to-one with the rays.
            return ToRayResults(Ray.CreateConeSegmentOfRays(originAndDirection, circularSegmentAngle, angleBetweenConeAndXy, numberOfRays, true, out identifiers), identifiers);
        }

        /// <summary>
        /// Ray and Identifier Lists are independent - but should have same length.
        /// 
        /// It cannot be assured by specifying input that it is same - because output from GH components different type.
        /// </summary>
        /// <param name="raysA"></param>
        /// <param name="raysB"></param>
        /// <returns></returns>
        public static bool ToleranceEquals(List<RayResult> raysA, List<RayResult> raysB)
        {
            // The lists are compared in order, so the same results in a different order are not
            // equal.
            if(raysA.Count != raysB.Count)
            {
                return false;
            }

            for(int i = 0; i < raysA.Count; i++)
            {
                if (!raysA[i].ToleranceEquals(raysB[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static List<RayResult> CreateCircleOfRayResults(Point origin, int numberOfRays)
        {
            List<string> identifiers;
            return ToRayResults(Ray.CreateCircleOfRays(origin, numberOfRays, true, out identifiers), identifiers);
        }

        /// <summary>
        /// Compares whether this RayResult is nearly the same as another one
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        private bool ToleranceEquals(RayResult another)
        {
            // Identifier is compared with ordinal string equality, not tolerance.
            if (this.Identifier != another.Identifier)
            {
                return false;
            }
            if (this.State != another.State)
            {
                return false;
            }
            if (!this.Ray.ToleranceEquals(another.Ray))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Converts enum to string.
        /// </summary>
        private string ToString(RayResultState state)
        {
            if (state == RayResultState.Ready)
            {
                return "Ready";
            }
            if (state == RayResultState.Miss)
            {
                return "Miss";
            }
            // Unlike the two checks above, this one tests the State property, not the state
            // argument.
            if (State == RayResultState.Hit)
            {
                return "Hit";
            }
            throw new ArgumentException("Unknown RayResult State");
        }
    }
}
