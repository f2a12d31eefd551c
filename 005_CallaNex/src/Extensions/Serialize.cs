/*
 * Two Json.NET contract resolvers keep only properties that Json.NET can set. The first applies
 * this to every type. The second applies it only to configuration parameters and settings classes
 * and leaves the properties of all other types untouched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Extensions
{
    internal class WritablePropertiesOnlyResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
        }
    }

    internal class WritableOnlyForSettingsResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var returnProperties = base.CreateProperties(type, memberSerialization);
            // IsAssignableFrom also matches subclasses, so every Parameter or SettingsBase
            // descendant is filtered, while nested objects of other types keep their read-only
            // properties.
            if (typeof(Config.Parameter).IsAssignableFrom(type) || typeof(Config.SettingsBase).IsAssignableFrom(type))
                returnProperties = returnProperties.Where(p => p.Writable).ToList();
            return returnProperties;
        }
    }
}
