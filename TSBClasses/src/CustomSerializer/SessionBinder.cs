using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace TSBClasses.CustomSerializer
{
    /// <summary>
    /// Lets a BinaryFormatter build only the types of a session's messages; a stream that names any
    /// other type is refused before an object of it is made.
    /// </summary>
    public class SessionBinder : SerializationBinder
    {
        private readonly Type[] _types;

        public SessionBinder(params Type[] types)
        {
            _types = types;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            string assembly = new AssemblyName(assemblyName).Name;
            Type type = _types.FirstOrDefault(t => t.FullName == typeName && t.Assembly.GetName().Name == assembly);
            if (type == null)
            {
                throw new SerializationException("'" + typeName + "' is not a type of the session.");
            }
            return type;
        }
    }
}
