// Part of the stand-in for Coherent UI Mobile (the HTML UI renderer): the binding attributes that
// mark which members of a type are exposed to the page.
using System;

namespace Coherent.UI.Mobile.Binding
{
    public enum PropertyBindingFlags
    {
        Explicit,
        All
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CoherentTypeAttribute : Attribute
    {
        public CoherentTypeAttribute(PropertyBindingFlags flags)
        {
            Flags = flags;
        }

        public PropertyBindingFlags Flags { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CoherentPropertyAttribute : Attribute
    {
        public CoherentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
