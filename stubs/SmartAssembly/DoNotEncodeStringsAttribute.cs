// Stand-in for an obfuscator's marker attribute: it marks a class whose strings stay as they
// are; nothing is encoded in this build.
using System;

namespace SmartAssembly.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DoNotEncodeStringsAttribute : Attribute
    {
    }
}
