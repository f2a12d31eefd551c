/*
 * Base class for groups of settings that are exposed as a flat list of Parameter objects and can
 * be filled again from such a list. GetParameters uses reflection to find properties marked with
 * PropertyAttribute and turns each into parameters, behind a label named after the group's runtime
 * type. For BuildingZone it also merges the structure ratio, intervals and parking multiplier into
 * one ParameterStructure. TrySetParameter does the reverse: it finds the property by the
 * parameter's PropertyName and converts the value according to the parameter's type.
 * CloneParameterGroup combines both directions to make a copy.
 */
using Newtonsoft.Json;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NextDesignerElements.Parameters
{
    public class ParameterGroup
    {
        /// <summary>
        /// Derived from the runtime type, so it is left out of JSON and always matches the concrete
        /// subclass.
        /// </summary>
        [JsonIgnore]
        public string ParameterGroupName { get => this.GetType().Name; }


        /// <summary>
        /// MemberwiseClone makes a shallow copy. Each cloned parameter is then written back into
        /// the copy, so every property that TrySetParameter can set gets a value built from a
        /// cloned parameter. Properties it cannot set keep the references shared with the original.
        /// </summary>
        public ParameterGroup CloneParameterGroup()
        {
            ParameterGroup clone = (ParameterGroup)this.MemberwiseClone();
            foreach (Parameter par in GetParameters())
            {
                clone.TrySetParameter(par.GetClone());
            }
            return clone;
        }
        public List<Parameter> GetParameters()
        {
            List<FlatTypeData> flatTypeData = new List<FlatTypeData>();

            var parameters = new List<Parameter>();
            var propertyInfo = GetPropertiesWithAttributes(this.GetType());
            var parameterGroupType = this.GetType();

            // The first entry is always a label named after the group type, and TrySetParameter
            // has no branch for labels.
            parameters.Add(new ParameterLabel(ParameterGroupName.ToString(), UserMode.Basic) { });
            foreach (var property in propertyInfo)
            {
                // Properties marked with the attribute are read even when they are not public,
                // because GetPropertiesWithAttributes includes non-public ones.
                var value = property.GetValue(this);
                Type type = property.PropertyType;


                // The three BuildingZone structure properties are folded into flatTypeData.
                // GetFromStructureRatio starts a new list, while the other two add to the current
                // one, so StructureRatio has to come before them in property order or their
                // additions are dropped.
                if (parameterGroupType == typeof(BuildingZone))
                {
                    if (type == typeof(StructureRatio))
                    {
                        flatTypeData = FlatTypeConverter.GetFromStructureRatio(value as StructureRatio);
                    }

                    if (type == typeof(StructureIntervals))
                    {
                        FlatTypeConverter.AddStructureIntervals(ref flatTypeData, value as StructureIntervals);
                    }

                    if (type == typeof(ParkingMultiplier))
                    {
                        FlatTypeConverter.AddParkingStructure(ref flatTypeData, (ParkingMultiplier)value);
                    }
                }


                // Every property, the structure ones included, still goes through CreateFrom. A
                // null result adds nothing.
                var param = value.CreateFrom(property, parameterGroupType);

                if (param != null) parameters.AddRange(param);
            }

            // The structure parameter is added after all others and only when there is flattened
            // data.
            if (flatTypeData.Count() != 0)
            {
                var bz = new ParameterStructure("BuildingZone_Structure", UserMode.Basic) { Value = flatTypeData };
                parameters.Add(bz);
            }


            // Drops null entries that CreateFrom may have put inside the ranges it returned.
            return parameters.Where(x => x != null).ToList();
        }
        // METHOD TO CHECK IF PROPERTY IS A COLLECTION
        bool isCollection(PropertyInfo p)
        {
            try
            {
                var generic = p.PropertyType.GetGenericTypeDefinition();
                return typeof(IEnumerable<>).IsAssignableFrom(generic) ||
                        typeof(IEnumerable).IsAssignableFrom(generic);
            }
            catch
            {
                return false;
            }
        }
        public void GetFromParameters(List<Parameter> parameters)
        {
            var getType = GetType();
            var propInfo = getType.GetProperties();

            foreach (Parameter property in parameters)
            {
                // Find propertyInfo
                var info = getType.GetProperty(property.FullName, BindingFlags.Instance | BindingFlags.Public);
            }
        }
        /// <summary>
        /// Copies values from another group through its parameter list. The result of each set is
        /// ignored, so parameters with no matching property are skipped without notice.
        /// </summary>
        public void TrySetParameters(ParameterGroup parameters)
        {
            foreach (var parameter in parameters.GetParameters())
            {
                TrySetParameter(parameter);
            }
        }
        /// <summary>
        /// Return true if Parameter was successfully set
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TrySetParameter(Parameter parameter)
        {
            // Returns false for null. A true result means the value was assigned, not that the
            // types matched ahead of time: SetValue throws if the converted value does not fit the
            // property.
            if (parameter == null) return false;
            var getType = GetType();
            var propInfo = getType.GetProperty(parameter.PropertyName);


            // A structure parameter always sets these three properties by fixed name, whatever its
            // PropertyName is. This runs before the lookup below, so they are written even when
            // the method later returns false.
            if (parameter is ParameterStructure)
            {
                var parameterAsStructure = (parameter as ParameterStructure).Value;
                var structRatio = FlatTypeConverter.ToStructureRatio(parameterAsStructure);
                getType.GetProperty("StructureRatio").SetValue(this, structRatio, null);

                var structIntervals = FlatTypeConverter.ToStructureIntervals(parameterAsStructure);
                getType.GetProperty("StructureIntervals").SetValue(this, structIntervals, null);

                var parkingMultiplier = FlatTypeConverter.ToParkingMultiplier(parameterAsStructure);
                getType.GetProperty("ParkingMultiplier").SetValue(this, parkingMultiplier, null);
            }

            var info = propInfo;
            if (info == null) return false;
            
            // Type checks run in this order, and the first match decides the conversion. A
            // parameter type not listed here, such as ParameterLabel, ends with false.
            if (parameter is ParameterDouble) 
            { 
                ParameterDouble parameterAsDouble = parameter as ParameterDouble;
                // An optional value that is turned off is stored as NaN, so the property gets NaN
                // after unit conversion.
                if(parameterAsDouble.Optional && !parameterAsDouble.IsValueEnabled)
                {
                    parameterAsDouble.Value = Double.NaN;
                    parameterAsDouble.IsValueEnabled = false;
                }
                // Converts from the shown unit back to the stored unit. UnitType.Value throws
                // InvalidOperationException when a ParameterDouble has no unit.
                var value = ParameterConverter.ConvertBack(parameterAsDouble.Value, parameterAsDouble.UnitType.Value);
                info.SetValue(this, value, null);
                return true;
            }
            if(parameter is ParameterInteger) 
            {
                var value = (parameter as ParameterInteger).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if (parameter is ParameterString)
            {
                var value = (parameter as ParameterString).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if (parameter is ParameterBool)
            {
                var value = (parameter as ParameterBool).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if(parameter is ParameterTrueNorth)
            {
                // The parameter holds degrees, and the property gets a new TrueNorth in radians.
                // Example: 90 becomes π/2.
                var value = new TrueNorth((parameter as ParameterTrueNorth).Value.ToRadians());
                info.SetValue(this, value, null);
                return true;
            }
            if (parameter is ParameterLocationOnEarth)
            {
                var value = (parameter as ParameterLocationOnEarth).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if(parameter is ParameterInterval)
            {
                var value = (parameter as ParameterInterval).Value;
                // The wrapper is turned back into the interval type that the property holds. The
                // integer interval branch does the same.
                info.SetValue(this, ElementIntervalWrapper.ToMathInterval(value), null);
                return true;
            }
            if (parameter is ParameterIntegerInterval)
            {
                var value = (parameter as ParameterIntegerInterval).Value;
                info.SetValue(this, ElementIntervalWrapper.ToMathInterval(value), null);
                return true;
            }
            if(parameter is ParameterGeometryElement)
            {
                var value = (parameter as ParameterGeometryElement).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if(parameter is ParameterTimeRequirement)
            {
                var value = (parameter as ParameterTimeRequirement).Value;
                info.SetValue(this, value, null);
                return true;
            }
            if(parameter is ParameterEnum)
            {
                var parameterEnum = parameter as ParameterEnum;
                // Parses the enum member name against the property's own enum type. An unknown
                // name makes Enum.Parse throw.
                var value = Enum.Parse(info.PropertyType, parameterEnum.Value);
                info.SetValue(this, value, null);
                return true;
            }
            return false;
        }
        private PropertyInfo GetPropertyInfo(Type classType, string field)
        {
            PropertyInfo propInfo = classType.GetProperty(field,
                                                BindingFlags.Instance | BindingFlags.Public);
            return propInfo;
        }
        /// <summary>
        /// Returns the properties that carry PropertyAttribute, with inherited ones first and then
        /// those declared on the class itself. Within each group they keep the order that
        /// GetProperties returns.
        /// </summary>
        private List<PropertyInfo> GetPropertiesWithAttributes(Type classType)
        {
            PropertyInfo[] properties = classType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            List<PropertyInfo> orderedProperties = new List<PropertyInfo>();
            List<PropertyInfo> inheritanceProperties = new List<PropertyInfo>();
            List<PropertyInfo> localProperties = new List<PropertyInfo>();

            foreach (PropertyInfo property in properties)
            {
                var attribute = property.GetCustomAttribute<PropertyAttribute>();
                if (attribute != null)
                {
                    if (property.DeclaringType != classType)
                    {
                        inheritanceProperties.Add(property);
                    }
                    else
                    {
                        localProperties.Add(property);
                    }
                }
            }
            orderedProperties.AddRange(inheritanceProperties);
            orderedProperties.AddRange(localProperties);

            return orderedProperties;
        }


        /// <summary>
        /// Returns the visibility attribute of whichever public property reflection lists first,
        /// and Developer only when the type has no public properties.
        /// </summary>
        public static UserMode GetAttributes(object obj)
        {

            var propertyInfo = obj.GetType().GetProperties();

            foreach (var element in propertyInfo)
            {
                return element.GetCustomAttribute<PropertyAttribute>().Visibility;
            }

            return UserMode.Developer;
        }
    }
    
    
}
