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
