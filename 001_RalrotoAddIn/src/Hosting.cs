/*
 * Declares the contract between the host application and an add-in: the add-in implements Connect,
 * which receives the host object, and Disconnect. The host exposes its own and the SDK version,
 * the add-in's id and folder, and interfaces for commands, both tables, SolidWorks, UI,
 * localization, storage and logging, plus a generic lookup for further services.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Ralroto.AddIn;

public interface IRalrotoAddIn
{
    void Connect(IRalrotoAddInHost host);
    void Disconnect();
}

public interface IRalrotoAddInHost
{
    Version HostVersion { get; }
    Version SdkVersion { get; }
    string AddInId { get; }
    string AddInFolder { get; }
    ICommandRegistry Commands { get; }
    IMainTable MainTable { get; }
    IDrawingsTable DrawingsTable { get; }
    ISolidWorksAccess SolidWorks { get; }
    IUiServices Ui { get; }
    ILocalizationInfo Localization { get; }
    IAddInStorage Storage { get; }
    IAddInLog Log { get; }
    /// <summary>
    /// The class constraint limits lookups to reference types, so a value type cannot be requested.
    /// </summary>
    T GetService<T>() where T : class;
}

public interface ILocalizationInfo
{
    CultureInfo CurrentCulture { get; }
    event EventHandler LanguageChanged;
}

public interface IUiServices
{
    bool IsUiThread { get; }
    void Invoke(Action action);
    nint MainWindowHandle { get; }
    void ShowWindow(Window window);
    bool? ShowDialog(Window window);
    void ShowError(string errorCode, string description);
    void ShowMessage(string title, string message);
    bool Confirm(string title, string message);
    /// <summary>
    /// The work delegate receives a progress sink for status strings and a cancellation token, and
    /// its return value comes back through the returned task.
    /// </summary>
    Task<T> RunInBackgroundAsync<T>(string title, Func<IProgress<string>, CancellationToken, T> work);
}

public interface ISolidWorksAccess
{
    bool IsRunning { get; }
    string Version { get; }
    object GetApplication();
    object ConnectOrStart();
    object GetActiveDocument();
}

public interface IAddInStorage
{
    string DataFolder { get; }
    string? Read(string key);
    void Write(string key, string value);
    bool Delete(string key);
}
