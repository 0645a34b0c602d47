// Stand-in for the SmartAssembly obfuscator's attribute, which no package registry serves.
// It only marks a type to be left unrenamed; nothing reads it at run time.
using System;

namespace SmartAssembly.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
