/*
 * Loads an assembly from the directory of the executing assembly and lists the types in it that
 * suit serialization. These are concrete, public, non-generic types that are data contracts or
 * enums or have a public parameterless constructor. GetLoadableTypes keeps whatever types did load
 * when some cannot, and any other failure yields an empty list.
 */
namespace Plugin.SEM.Model.Project
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Maps.LoggingService;

    public static class SerializationHelpers
    {
        /// <summary>
        /// Gets all serializable types.
        /// </summary>
        /// <param name="assemblyName">
        /// The assembly name.
        /// </param>
        /// <returns>
        /// All serializable types of the assembly, or an empty list if it could not be loaded.
        /// </returns>
        public static IEnumerable<Type> GetAllSerializableTypes(string assemblyName)
        {
            // The set drops duplicates before the result is turned into a list.
            var result = new HashSet<Type>();
            try
            {
                var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // For example, an assemblyName of Foo resolves to Foo.dll next to the executing
                // assembly, so the name must be passed without its extension.
                var assemblyPath = Path.Combine(currentDirectory, assemblyName) + ".dll";

                // Interfaces and static classes count as abstract, and nested types are not
                // IsPublic, so none of these pass this filter.
                foreach (Type type in Assembly.LoadFrom(assemblyPath).GetLoadableTypes().Where(
                                                        x => !x.IsAbstract && x.IsPublic && !x.Name.Contains("AnonymousType")
                                                                             && !x.IsGenericType))
                {
                    bool hasDefaultConstructor = type.GetConstructor(Type.EmptyTypes) != null;
                    bool isDataContract = Attribute.IsDefined(type, typeof(System.Runtime.Serialization.DataContractAttribute));
                    System.Reflection.ConstructorInfo[] constructors = type.GetConstructors();
                    // Enums have no public constructors, so any enum that passes the filter above
                    // is kept.
                    if ((isDataContract || (constructors.Length == 0 && type.IsEnum)) || hasDefaultConstructor)
                    {
                        result.Add(type);
                    }
                }

                return result.ToList();
            }
            catch (Exception e)
            {
                // Any failure, including a missing file, is logged and turns into an empty list.
                Log.Info(typeof(SerializationHelpers), "Unable to load types from assembly: " + assemblyName + ", Exception: " + e.Message, "GetAllSerializableTypes", Array.Empty<object>());
                return new List<Type>();
            }
        }
        private static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
{
    if (assembly == null)
    {
        throw new ArgumentNullException(nameof(assembly));
    }

    try
    {
        return assembly.GetTypes();
    }
    catch (ReflectionTypeLoadException e)
    {
        // Types that failed to load appear as null entries in e.Types and are dropped here.
        return e.Types.Where(t => t != null);
    }
}
    }
}
