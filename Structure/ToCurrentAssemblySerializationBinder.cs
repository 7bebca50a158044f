using System;

namespace Structure
{
    public sealed class ToCurrentAssemblySerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = Type.GetType(typeName);
            return typeToDeserialize;
        }

    }
}
