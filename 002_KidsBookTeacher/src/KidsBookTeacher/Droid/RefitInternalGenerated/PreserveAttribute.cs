/*
 * Declares an internal, sealed marker attribute with two settable flags that can be placed on
 * classes, structs, enums, constructors, methods, properties, fields, events, interfaces and
 * delegates.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace KidsBookTeacher.Droid.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : System.Attribute {
        
        public bool AllMembers;
        
        public bool Conditional;
    }
}
