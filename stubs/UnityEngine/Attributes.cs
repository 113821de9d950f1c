// Part of the stand-in for the Unity engine: the attributes scripts put on their classes and
// fields, and the HideFlags of an Object.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        private readonly Type[] requiredTypes;

        public RequireComponent(Type requiredComponent)
        {
            requiredTypes = new Type[] { requiredComponent };
        }

        internal Type[] RequiredTypes()
        {
            return Array.FindAll(requiredTypes, type => type != null);
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class SerializeField : Attribute
    {
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
