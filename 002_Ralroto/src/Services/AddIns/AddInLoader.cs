using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ralroto.AddIn;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Loads add-in entry assemblies into the host AppDomain and creates their IRalrotoAddIn.
    /// A loaded folder stays loaded (and its files locked) until the process ends.
    /// </summary>
    internal static class AddInLoader
    {
        private static readonly object syncRoot = new object();
        private static readonly List<string> loadedFolders = new List<string>();
        private static bool isResolverRegistered;

        /// <summary>
        /// Add-ins resolve the SDK to the host's own copy, and their other references from the
        /// folder of the assembly that asks.
        /// </summary>
        public static void EnsureAssemblyResolver()
        {
            lock (syncRoot)
            {
                if (isResolverRegistered)
                    return;
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
                isResolverRegistered = true;
            }
        }

        public static AddInLoadResult Load(AddInManifest manifest, string folder)
        {
            string path = manifest == null ? null : GetEntryPath(folder, manifest.EntryAssembly);
            if (path == null || !File.Exists(path))
                return new AddInLoadResult(false, "ADDINLOAD-001", "The entry assembly was not found: " + path, null, null);

            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(path);
            }
            catch (Exception exception) when (exception is IOException || exception is BadImageFormatException
                || exception is FileLoadException || exception is System.Security.SecurityException)
            {
                return new AddInLoadResult(false, "ADDINLOAD-002", "The entry assembly could not be loaded: " + exception.Message, null, null);
            }

            lock (syncRoot)
            {
                if (!loadedFolders.Any(loaded => AddInFolders.IsSameFolder(loaded, folder)))
                    loadedFolders.Add(Path.GetFullPath(folder));
            }

            Type type = GetAddInTypes(assembly).FirstOrDefault();
            if (type == null)
                return new AddInLoadResult(false, "ADDINLOAD-003", "The entry assembly holds no public class that implements IRalrotoAddIn with a public constructor without parameters.", null, assembly);

            try
            {
                return new AddInLoadResult(true, "", "", (IRalrotoAddIn)Activator.CreateInstance(type), assembly);
            }
            catch (TargetInvocationException exception)
            {
                return new AddInLoadResult(false, "ADDINLOAD-004", type.FullName + " could not be created: " + (exception.InnerException ?? exception).Message, null, assembly);
            }
        }

        public static bool IsFolderLoaded(string folder)
        {
            lock (syncRoot)
            {
                return loadedFolders.Any(loaded => AddInFolders.IsSameFolder(loaded, folder));
            }
        }

        public static bool IsAddInAssembly(Assembly assembly, out string folder)
        {
            folder = "";
            string location = assembly == null || assembly.IsDynamic ? "" : assembly.Location;
            if (string.IsNullOrEmpty(location))
                return false;

            lock (syncRoot)
            {
                folder = loadedFolders.FirstOrDefault(loaded => AddInFolders.IsSameOrInsideFolder(location, loaded)) ?? "";
            }

            return folder.Length > 0;
        }

        /// <summary>
        /// The full path of the entry assembly, or null when it is blank, not a .dll, or outside the
        /// folder.
        /// </summary>
        public static string GetEntryPath(string folder, string entryAssembly)
        {
            if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(entryAssembly)
                || Path.IsPathRooted(entryAssembly)
                || !entryAssembly.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                return null;

            try
            {
                string path = Path.GetFullPath(Path.Combine(folder, entryAssembly));
                return AddInFolders.IsSameOrInsideFolder(path, folder) ? path : null;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException
                || exception is PathTooLongException)
            {
                return null;
            }
        }

        private static IEnumerable<Type> GetAddInTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetExportedTypes();
            }
            catch (Exception exception) when (exception is ReflectionTypeLoadException || exception is FileNotFoundException
                || exception is FileLoadException || exception is TypeLoadException)
            {
                return new Type[0];
            }

            return types.Where(type => type.IsClass && !type.IsAbstract
                && typeof(IRalrotoAddIn).IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null);
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            AssemblyName name = new AssemblyName(args.Name);
            Assembly sdk = typeof(IRalrotoAddIn).Assembly;
            if (string.Equals(name.Name, sdk.GetName().Name, StringComparison.OrdinalIgnoreCase))
                return sdk;

            string folder;
            if (!IsAddInAssembly(args.RequestingAssembly, out folder))
                return null;

            string path = Path.Combine(folder, name.Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }

    internal sealed class AddInLoadResult
    {
        public AddInLoadResult(bool isSuccessful, string errorCode, string message, IRalrotoAddIn instance, Assembly assembly)
        {
            IsSuccessful = isSuccessful;
            ErrorCode = errorCode ?? "";
            Message = message ?? "";
            Instance = instance;
            Assembly = assembly;
        }

        public bool IsSuccessful { get; }

        public string ErrorCode { get; }

        public string Message { get; }

        public IRalrotoAddIn Instance { get; }

        public Assembly Assembly { get; }
    }
}
