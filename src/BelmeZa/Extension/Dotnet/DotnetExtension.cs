/*
 * Small reflection helpers: the assembly of a type, and an attribute placed on an enum member.
 * ReflectionExtension, in another namespace, forwards to the first.
 */
using System;
using System.Reflection;

namespace BelmeZa.Extension.Dotnet
{
    public static class DotnetExtension
    {
        public static Assembly GetAssemblyExt(this Type aType)
        {
            return aType.Assembly;
        }

        /// <summary>
        /// The attribute of type T on an enum value's declaration, or null.
        /// </summary>
        public static T GetAttributeExt<T>(this Enum aValue) where T : Attribute
        {
            // Enum members are fields named after the value. A value with no member of its own,
            // such as a combined flag or an out-of-range number, has no matching field, so null is
            // returned.
            FieldInfo field = aValue.GetType().GetField(aValue.ToString());
            return field == null ? null : field.GetCustomAttribute<T>(false);
        }
    }
}

namespace AllalorTools.Reflection
{
    using BelmeZa.Extension.Dotnet;

    public static class ReflectionExtension
    {
        public static Assembly GetAssembly(this Type aType)
        {
            return aType.GetAssemblyExt();
        }
    }
}
