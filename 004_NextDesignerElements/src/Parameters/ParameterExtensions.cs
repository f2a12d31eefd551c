/*
 * Turns one attributed property value into the Parameter objects a form shows, choosing the
 * parameter class from the property's declared type. CreateFrom reads visibility, unit, range and
 * an optional header from the property's PropertyAttribute. When a group type is given, it
 * prefixes the name with that type's name and an underscore, and it puts a header label first in
 * the list when one is set. Unsupported types return null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NextDesignerElements.Attributes;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SunCalcNet.Model;

// ReSharper disable once CheckNamespace
namespace NextDesignerElements.Parameters
{
	public static class ParameterExtensions
	{
		/// <summary>
		/// fieldInstance is the property's value, not the object that owns it, as the casts below
		/// show; null means no value. A property without PropertyAttribute makes these lookups
		/// throw NullReferenceException.
		/// </summary>
		public static List<Parameter> CreateFrom(this object fieldInstance, PropertyInfo field, Type parameterGroupType=null)
		{
			List<Parameter> result = new List<Parameter>();
			Type type = field.PropertyType;

			var uiVisiability = field.GetCustomAttribute<PropertyAttribute>().Visibility;
			var unitType = field.GetCustomAttribute<PropertyAttribute>().UnitType;
			var range = field.GetCustomAttribute<PropertyAttribute>().Range;
			string fullName = field.Name;

            // With a group, "Height" on type Wall becomes "Wall_Height", which
            // Parameter.PropertyName splits back to "Height".
            if (parameterGroupType != null)
				fullName = parameterGroupType.Name + "_" + field.Name;

			var customHeader = field.GetCustomAttribute<PropertyAttribute>().CustomHeader;

			// The label is named with the header text plus "Header" and comes before the value
			// parameter in the list.
			if (customHeader != null)
				result.Add(new ParameterLabel(customHeader + "Header", uiVisiability));

			if (type == typeof(double))
			{
				bool isOptional = false;

                PropertyAttributeOptional optionalAttribute = field != null ? field.GetCustomAttribute<PropertyAttributeOptional>() : null;
                if (optionalAttribute != null)
                    isOptional = optionalAttribute.Optional;

                // The value is stored in display units, so with UnitType.Ratio 0.25 becomes 25;
                // without a value the parameter starts as NaN.
                if (fieldInstance != null)
				{
					ParameterDouble param = new ParameterDouble(ParameterConverter.Convert((double)fieldInstance, unitType), isOptional, fullName, uiVisiability, unitType);
					result.Add(param);
				}
				else
				{
					ParameterDouble param = new ParameterDouble(fullName, isOptional, uiVisiability, unitType);
					result.Add(param);
				}

				return result;
			}
			if (type == typeof(int))
			{
				ParameterInteger param = new ParameterInteger(fullName, uiVisiability, unitType);

				if (fieldInstance != null)
				{
					param.Value = (int)fieldInstance;
				}

				result.Add(param);

				return result;
			}
			if (type == typeof(string))
			{
				var prop = field.GetCustomAttribute<PropertyAttribute>();
				Parameter param = null;

				// A label uses the bare property name, not the group-prefixed one, and carries no
				// value.
				if (prop.IsLabel)
				{
					param = new ParameterLabel(field.Name, prop.Visibility);
				}
				else
				{
					param = new ParameterString(fullName, uiVisiability);

					if (fieldInstance != null)
					{
						((ParameterString)param).Value = (string)fieldInstance;
					}
				}

				result.Add(param);

				return result;
			}

			if (type == typeof(bool))
			{
				ParameterBool param = new ParameterBool(fullName, uiVisiability);
				if (fieldInstance != null)
				{
					param.Value = (bool)fieldInstance;
				}

				result.Add(param);

				return result;
			}

			if (type.IsEnum)
			{
				ParameterEnum param = new ParameterEnum(fullName, uiVisiability);
				// Value and the list of names are set only when an instance is given; otherwise
				// both keep what the ParameterEnum constructor set.
				if (fieldInstance != null)
				{
					Enum enumm = (Enum)fieldInstance;
					param.Value = fieldInstance.ToString();

					var names = Enum.GetNames(type);
					param.Values = names.ToList();
				}

				result.Add(param);

				return result;
			}

			if (type == typeof(Interval1D))
			{
				ParameterInterval param = new ParameterInterval(fullName, uiVisiability, unitType);
				if (fieldInstance != null)
				{
					// The attribute's Range becomes the bounds of the wrapped interval.
					param.Value = ((Interval1D)fieldInstance).ToElementInterval(range);
				}

				result.Add(param);

				return result;
			}
			else if (type == typeof(IntervalInt1D))
			{
				ParameterIntegerInterval param = new ParameterIntegerInterval(fullName, uiVisiability, unitType);
				if (fieldInstance != null)
				{
					// The double Range goes through the ToElementInterval overload that truncates
					// it to whole numbers.
					param.Value = ((IntervalInt1D)fieldInstance).ToElementInterval(range);
				}

				result.Add(param);

				return result;
			}

			// A Task property produces an empty list, not null, so it counts as handled with
			// nothing to show.
			if (type == typeof(Task))
				return result;

			if (type == typeof(TrueNorth))
			{
				// A null TrueNorth adds no parameter at all, whereas most other types here add one
				// with default values.
				if (fieldInstance != null)
				{
					TrueNorth innerParam = (TrueNorth)fieldInstance;
					result.Add(new ParameterTrueNorth(innerParam, fullName, uiVisiability, unitType));
				}

				return result;
			}

			if (type == typeof(LocationOnEarth))
			{
				ParameterLocationOnEarth param = new ParameterLocationOnEarth(fullName, uiVisiability, unitType);
				if (fieldInstance != null)
				{
					param.Value = (LocationOnEarth)fieldInstance;
				}

				result.Add(param);

				return result;
			}

			if (type == typeof(Polyline))
			{
				ParameterGeometryElement param = new ParameterGeometryElement(fullName, uiVisiability, unitType);
				if (fieldInstance != null)
				{
					param.Value = (Polyline)fieldInstance;
				}

				result.Add(param);

				return result;
			}

			if (type == typeof(List<TimeRequirement>))
			{
				ParameterTimeRequirement param = new ParameterTimeRequirement(fullName, uiVisiability, unitType);
				if (fieldInstance != null)
				{
					param.Value = (List<TimeRequirement>)fieldInstance;
				}
				else
				{
					// A missing list is replaced with an empty one, so Value is never null after
					// this branch.
					param.Value = new List<TimeRequirement>();
				}

				result.Add(param);

				return result;
			}

			// null, as opposed to an empty list, marks a type this method does not handle.
			return null;
		}
	}
}
