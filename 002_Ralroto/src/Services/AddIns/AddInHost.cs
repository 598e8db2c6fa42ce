/*
 * Builds the object handed to one add-in. It creates each service adapter once from that add-in's
 * AddInRuntime and exposes it both as a typed property and through GetService<T>, which is keyed
 * by interface type. The value-lists and drawing-resources adapters are reachable only through
 * GetService. HostVersion is taken from the file version of the assembly that contains this class,
 * and ReleaseResources clears the value lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Ralroto.AddIn;

namespace ralroto.Services.AddIns
{
  internal sealed class AddInHost : IRalrotoAddInHost
  {
    /// <summary>
    /// Lazy, so the file version is read at most once per process and shared by every host
    /// instance.
    /// </summary>
    private static readonly Lazy<Version> FileVersion = new Lazy<Version>(GetHostFileVersion);

    private readonly Dictionary<Type, object> services;
    private readonly AddInMainTableValueListsAdapter valueLists;
    private readonly AddInDrawingResourcesAdapter drawingResources;

    /// <summary>
    /// A null record folder becomes an empty string, and the storage folder is derived from it
    /// through AddInFolders.GetDataFolder.
    /// </summary>
    public AddInHost(AddInRuntime runtime)
    {
      if (runtime == null)
      {
        throw new ArgumentNullException("runtime");
      }
      AddInId = runtime.Id;
      AddInFolder = runtime.Record.Folder ?? "";
      Commands = runtime.Commands;
      MainTable = new AddInMainTableAdapter(runtime);
      DrawingsTable = new AddInDrawingsTableAdapter(runtime);
      SolidWorks = new AddInSolidWorksAccess();
      Ui = new AddInUiServices();
      Localization = new AddInLocalizationInfo(runtime);
      Storage = new AddInStorage(AddInFolders.GetDataFolder(AddInFolder));
      Log = runtime.Log;
      valueLists = new AddInMainTableValueListsAdapter(runtime);
      drawingResources = new AddInDrawingResourcesAdapter();
      // Built last because the dictionary reads the properties and fields assigned above; any of
      // them still unassigned would be stored as null.
      services = CreateServices();
    }

    public Version HostVersion
    {
      get { return FileVersion.Value; }
    }

    public Version SdkVersion
    {
      get { return RalrotoAddInSdk.Version; }
    }

    public string AddInId { get; }

    public string AddInFolder { get; }

    public ICommandRegistry Commands { get; }

    public IMainTable MainTable { get; }

    public IDrawingsTable DrawingsTable { get; }

    public ISolidWorksAccess SolidWorks { get; }

    public IUiServices Ui { get; }

    public ILocalizationInfo Localization { get; }

    public IAddInStorage Storage { get; }

    public IAddInLog Log { get; }

    /// <summary>
    /// Lookup is by exact type key, so a type that is not listed, such as object, returns null
    /// instead of a matching service.
    /// </summary>
    public T GetService<T>() where T : class
    {
      object service;
      if (!services.TryGetValue(typeof(T), out service))
      {
        return null;
      }
      return (T)service;
    }

    private Dictionary<Type, object> CreateServices()
    {
      return new Dictionary<Type, object>
      {
        { typeof(IRalrotoAddInHost), this },
        { typeof(ICommandRegistry), Commands },
        { typeof(IMainTable), MainTable },
        { typeof(IDrawingsTable), DrawingsTable },
        { typeof(ISolidWorksAccess), SolidWorks },
        { typeof(IUiServices), Ui },
        { typeof(ILocalizationInfo), Localization },
        { typeof(IAddInStorage), Storage },
        { typeof(IAddInLog), Log },
        { typeof(IMainTableValueLists), valueLists },
        { typeof(IDrawingResources), drawingResources }
      };
    }

    internal void ReleaseResources()
    {
      valueLists.ClearAll();
    }

    /// <summary>
    /// An assembly that has no file location, such as one loaded from bytes, reports version
    /// 0.0.0.0.
    /// </summary>
    internal static Version GetHostFileVersion()
    {
      string path = typeof(AddInHost).Assembly.Location;
      if (string.IsNullOrEmpty(path))
      {
        return new Version(0, 0, 0, 0);
      }
      FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
      return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
    }
  }
}
