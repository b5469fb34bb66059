using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Utilities
{
    /// <summary>
    /// Loads plug-in assemblies and creates the instances of their types that implement or derive
    /// from T.
    /// </summary>
    public static class FindAndLoadDLL
    {
        /// <summary>
        /// path is a folder (with a trailing separator) or a file; assemblyName is the file name of
        /// the assembly in that folder, or the full name of one type in the file. With
        /// ignoreErrors, an assembly or type that fails to load is skipped; without, the error is
        /// thrown.
        /// </summary>
        public static List<T> LoadDLLs<T>(string path, string assemblyName, bool ignoreErrors)
        {
            List<T> instances = new List<T>();
            try
            {
                string file = path;
                string typeName = null;
                if (Directory.Exists(path))
                    file = Path.Combine(path, assemblyName);
                else
                    typeName = assemblyName;
                Assembly assembly = Assembly.LoadFrom(file);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex) when (ignoreErrors)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(T).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    if (typeName != null && type.FullName != typeName)
                        continue;
                    try
                    {
                        instances.Add((T)Activator.CreateInstance(type));
                    }
                    catch when (ignoreErrors)
                    {
                    }
                }
            }
            catch when (ignoreErrors)
            {
            }
            return instances;
        }
    }
}
