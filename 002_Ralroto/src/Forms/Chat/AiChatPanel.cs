using System.Windows.Controls;

namespace ralroto.Forms.Chat
{
    /// <summary>The place beside the main table where the main window docks the assistant; collapsed until shown.</summary>
    public class AiChatPanel : UserControl
    {
    }
}
