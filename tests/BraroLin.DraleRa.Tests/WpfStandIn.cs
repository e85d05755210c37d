using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Windows;

namespace BraroLin.DraleRa.Tests
{
    /// <summary>
    /// Mono has no WPF. Entity Framework lists every type of the program's assembly, and the
    /// program's windows derive from WPF types, so the listing fails under Mono. This answers the
    /// loads of PresentationFramework and PresentationCore with empty types of the names that the
    /// program and its stand-ins refer to, enough for the listing; no window is created in the tests.
    /// </summary>
    internal static class WpfStandIn
    {
        private static readonly string[] WpfAssemblies = { "PresentationFramework", "PresentationCore" };
        private static readonly string[] Referrers = { "LorvotiaLabel.exe", "DevExpress.dll", "System.Windows.Interactivity.dll" };
        private static readonly Dictionary<string, Assembly> Built = new Dictionary<string, Assembly>();

        /// <summary>
        /// Runs when the test assembly loads, before any test can touch a WPF type.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Install()
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string name = new AssemblyName(e.Name).Name;
                if (!WpfAssemblies.Contains(name))
                    return null;
                lock (Built)
                {
                    if (!Built.TryGetValue(name, out Assembly assembly))
                        Built[name] = assembly = Build(name);
                    return assembly;
                }
            };
        }

        private static Assembly Build(string assemblyName)
        {
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.Run);
            var module = builder.DefineDynamicModule(assemblyName);
            foreach (string fullName in ReferencedTypes(assemblyName))
            {
                string name = fullName.Substring(fullName.LastIndexOf('.') + 1);
                bool isInterface = name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]);
                (isInterface
                    ? module.DefineType(fullName, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract)
                    : module.DefineType(fullName, TypeAttributes.Public, typeof(DependencyObject))).CreateType();
            }
            return builder;
        }

        private static IEnumerable<string> ReferencedTypes(string assemblyName)
        {
            var names = new HashSet<string>();
            string directory = Path.GetDirectoryName(typeof(WpfStandIn).Assembly.Location);
            foreach (string file in Referrers)
            {
                using (var pe = new PEReader(File.OpenRead(Path.Combine(directory, file))))
                {
                    var reader = pe.GetMetadataReader();
                    foreach (var handle in reader.TypeReferences)
                    {
                        var reference = reader.GetTypeReference(handle);
                        if (reference.ResolutionScope.Kind == HandleKind.AssemblyReference &&
                            reader.GetString(reader.GetAssemblyReference((AssemblyReferenceHandle)reference.ResolutionScope).Name) == assemblyName)
                            names.Add(reader.GetString(reference.Namespace) + "." + reader.GetString(reference.Name));
                    }
                }
            }
            return names;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The attribute that the compiler looks for; net48 does not define it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
