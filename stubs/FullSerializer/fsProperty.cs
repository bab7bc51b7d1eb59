// Stand-in for the outside JSON serializer FullSerializer: only its attribute, which names the JSON
// key of a field or property. The project's own Snowstorm.Serialization.Json reads it.
using System;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsProperty : Attribute
    {
        public string Name;

        public fsProperty() : this(null) { }

        public fsProperty(string aName) { Name = aName; }
    }
}
