/*
 * Exposes the flat requirement settings as a parameter list built by reflection. GetParameters
 * puts first a label with the runtime type's name. It then finds every instance property marked
 * with the Property attribute, public or private, expands each value into parameters through
 * CreateFrom and drops null entries. GetFromParameters matches parameters to public properties by
 * FullName, and the static GetAttributes reads the visibility attribute of an object's first
 * public property.
 */
using Connector.Interfaces;
using Newtonsoft.Json;
using NextDesignerElements;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CallaNex.Buildings.Kernel.Goals;

namespace NextDesignerConnector.DataModels
{
    public class FlatData
    {
        [Property(UserMode.Basic)] public StructureRatio StructureTarget { get; set; }

        [Property(UserMode.Basic)] public ParkingMultiplier ParkingRequirements { get; set; }

        /// <summary>
        /// Private, so reflection reaches it only through the NonPublic binding flag in
        /// GetPropertiesWithAttributes, not through GetProperties without flags.
        /// </summary>
        [Property(UserMode.Basic)] private FlatGoalArea FlatAreaRequirements { get; set; }

        [Property(UserMode.Developer)] private FlatGoalsSingleSided FlatSingleSideRequirements { get; set; }
        [Property(UserMode.Developer)] private FlatGoalsDoubleSided FlatDoubleSideRequirements { get; set; }




        public FlatData()
        {

        }


        public string DisplayName => ShortName;

        /// <summary>
        /// Uses the runtime type, so a derived class reports its own name, which also becomes the
        /// label text in GetParameters.
        /// </summary>
        public string ShortName => GetType().Name;

        public List<Parameter> GetParameters()
        {
            var list = new List<Parameter>();
     
            var propertyInfo = GetPropertyInfo(GetType(), nameof(FlatData));

            // Retrieve only properties with [Property] attribute
            var properties = GetPropertiesWithAttributes(GetType());

            list.Add(new ParameterLabel(DisplayName, UserMode.Basic));

            foreach (var prop in properties)
            {
                var param = prop.GetValue(this).CreateFrom(prop);

                list.AddRange(param);

            }

            return list
             .Where(x => x != null)
             .ToList();
        }

        public void GetFromParameters(List<Parameter> parameters)
        {
            var type = GetType();
            var properties = type.GetProperties();
            foreach (var param in parameters)
            {
                // Only public instance properties are looked up, so parameters made from the
                // private Property-marked members never match and are skipped.
                var prop = type.GetProperty(param.FullName, BindingFlags.Public | BindingFlags.Instance);

                if (prop == null)
                    continue;

                if (!prop.CanWrite)
                    continue;
            }

        }

        #region GetPropertyInfo
        private PropertyInfo GetPropertyInfo(Type classType, string field)
        {
            return classType.GetProperty(field,
                BindingFlags.Public | BindingFlags.Instance);
        }
        #endregion
        #region GetPropertiesWithAttributes
        private List<PropertyInfo> GetPropertiesWithAttributes(Type classType)
        {
            var list = new List<PropertyInfo>();

            // Specify for which access mode properties should be retrieved
            var properties = classType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            // Reflection on the runtime type lists only the private properties declared on that
            // type; private ones declared in a base class are not included.
            foreach (var prop in properties)
            {
                var attribute = prop.GetCustomAttribute<PropertyAttribute>();

                if (attribute != null)
                    list.Add(prop);
            }

            return list;
        }
        #endregion


        #region GetAttributes

        public static UserMode GetAttributes(object obj)
        {
            PropertyInfo[] props = obj.GetType().GetProperties();


            // The loop returns on its first pass, so the result comes from the first public
            // property in reflection order; an object with no public properties yields Hidden.
            foreach (var prop in props)
                return prop.GetCustomAttribute<PropertyAttribute>().Visibility;


            return UserMode.Hidden;
        }

        #endregion
    }
}
