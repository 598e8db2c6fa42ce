/*
 * Adds one command to the host's list when connected and removes it by its id on disconnect. The
 * host is kept between the two calls so that Disconnect can reach the command list.
 */
namespace Ralroto.AddIn.Example;

/// <summary>
/// The SDK's example: registers one main-window command that shows a message.
/// </summary>
public sealed class ExampleAddIn : IRalrotoAddIn
{
    public const string CommandId = "example.hello";

    private IRalrotoAddInHost _host;

    public void Connect(IRalrotoAddInHost host)
    {
        _host = host;
        host.Commands.Add(new AddInCommand(CommandId, "Say hello", () =>
            host.Ui.ShowMessage("Example add-in", "Hello from " + host.AddInId + "."))
        {
            Placement = CommandPlacement.MainWindow,
            Hint = "Shows a message from the example add-in."
        });
    }

    public void Disconnect()
    {
        // With no host kept, such as on a second Disconnect, this does nothing.
        _host?.Commands.Remove(CommandId);
        _host = null;
    }
}
