/*
 * Binder that resolves a type by its name alone through Type.GetType, dropping the recorded
 * assembly name.
 */
using System;

namespace Structure
{
    public sealed class ToCurrentAssemblySerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(typeName);
        }

    }
}
