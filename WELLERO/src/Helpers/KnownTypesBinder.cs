using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace WELLERO.Helpers
{
    /// <summary>
    /// Lets a BinaryFormatter build only the types that the program's own files hold: every type
    /// of the given assemblies, and the given types, with their nested types, arrays and generic
    /// instances. Any other type in the stream stops the read with a SerializationException.
    /// </summary>
    public sealed class KnownTypesBinder : SerializationBinder
    {
        private readonly Assembly[] iAssemblies;
        private readonly Type[] iTypes;

        public KnownTypesBinder(IEnumerable<Assembly> assemblies, params Type[] types)
        {
            iAssemblies = assemblies.ToArray();
            iTypes = types;
        }

        /// <summary>
        /// The assembly is matched by its simple name, so a file written by another version of
        /// the program still reads. A known type is matched by the part of the name before any
        /// nested type, array or generic argument: "ObservableCollection`1+SimpleMonitor[[...]]"
        /// is found through ObservableCollection`1.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string simpleName = new AssemblyName(assemblyName).Name;
            Assembly assembly = iAssemblies.FirstOrDefault(a => a.GetName().Name == simpleName);
            if (assembly == null)
            {
                string outerName = typeName.Split('+', '[')[0];
                assembly = iTypes.Where(t => t.FullName == outerName).Select(t => t.Assembly).FirstOrDefault();
            }
            if (assembly == null)
            {
                throw new SerializationException("Type " + typeName + " from " + assemblyName + " is not read from this file.");
            }
            return assembly.GetType(typeName, true);
        }
    }
}
