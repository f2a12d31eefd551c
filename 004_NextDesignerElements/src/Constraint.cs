/*
 * Pairs a constraint type with a one-dimensional interval in a read-only value, and supports
 * cloning, JSON round-trips through Newtonsoft.Json, and equality within numeric tolerance for
 * single constraints and for ordered lists of them. Deserialization goes through the attributed
 * constructor, whose parameter names match the two read-only properties, since the properties have
 * no setters the serializer could use.
 */
using Newtonsoft.Json;
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System.Collections.Generic;

namespace NextDesignerElements
{
    /// <summary>
    /// Constraint
    /// </summary>
    public readonly struct Constraint : IJsonConvertable, IClone<Constraint>
    {
        /// <summary>
        /// Type
        /// </summary>
        public ConstraintType Type { get; }

        /// <summary>
        /// Interval1D
        /// </summary>
        public Interval1D Interval1D { get; }

        /// <summary>
        /// Constraint instance initializer
        /// </summary>
        /// <param name="type"></param>
        /// <param name="interval1D"></param>
        [JsonConstructor]
        public Constraint(ConstraintType type, Interval1D interval1D)
        {
            Type = type;
            Interval1D = interval1D;
        }


        /// <summary>
        /// Create a clone of this object
        /// </summary>
        /// <returns></returns>
        public Constraint Clone()
        {
            // Type is passed on as it is; only the interval goes through its own Clone.
            return new Constraint(Type, Interval1D.Clone());
        }

        /// <summary>
        /// Preferred way to override ToString for ConstraintType
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces the type's name followed by " Constraint", with no interval bounds in the
            // text.
            return $"{Type} Constraint";
        }

        public string ToJson()
        {
            // Writes the two public properties, which FromJson reads back through the
            // JsonConstructor.
            var result = JsonConvert.SerializeObject(this);
            return result;
        }

        public static Constraint FromJson(string jsonString)
        {
            var result = JsonConvert.DeserializeObject<Constraint>(jsonString);
            return result;
        }

        public bool NumericalToleranceEquals(Constraint another)
        {
            // The type must match exactly, while the interval bounds are compared within the
            // numeric tolerance of Interval1D.
            if (Type != another.Type)
            {
                return false;
            }
            if (!Interval1D.NumericalToleranceEquals(another.Interval1D))
            {
                return false;
            }
            return true;
        }

        public static bool NumericalToleranceEquals(List<Constraint> a, List<Constraint> b)
        {
            // Lists are matched by index, so the same constraints in a different order count as
            // unequal, and a null list throws on Count because there is no null check here.
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].NumericalToleranceEquals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
