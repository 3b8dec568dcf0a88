/*
 * Attribute holding an optional script name for the class it marks, read back through ScriptName;
 * the parameterless constructor leaves the name null.
 */
using System;

namespace Rendario
{
    /// <summary>
    /// A further kludge to trick the Microsoft generated normally private scripting interface classes into public visibility.
    /// </summary>
    /// <remarks>The Microsoft .NETAPI tool will generate a public interface file for a class that implements
    /// a local scripting interface.  This scripting attribute marks a VB.NET scripting interface class with
    /// its dotnet name. After generating the interface files, the scripting API tool replaces the existing
    /// scripting interface file (which is probably just internal) with a public one corresponding to the actual
    /// local scripting interface class name.  WOW, that took a while to figure out!</remarks>
    public class ScriptingInterfaceAttribute : Attribute
    {
        /// <summary>
        /// Set once by a constructor and never changed, so readers see the value given where the
        /// attribute is applied.
        /// </summary>
        private string name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the scripting interface.</param>
        public ScriptingInterfaceAttribute(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Role the concrete type name into the scripting on property.
        /// </summary>
        /// <remarks>When !ScriptingInterface gets this in generating the C++ API, it uses this type name
        /// rather than the actual scripting named of the type.</remarks>
        public ScriptingInterfaceAttribute() : this(null) { }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string ScriptName
        {
            // Null when the attribute was applied without an argument, so callers need to handle a
            // missing name.
            get { return name; }
        }
    }
}
