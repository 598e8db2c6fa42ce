/*
 * Lists the workspace modes, each with an explicit numeric value from zero to four.
 */
namespace ralroto.Forms.Common
{
    public enum WorkspaceMode
    {
        Models = 0,
        Drawings = 1,
        Pdf = 2,
        FileExplorer = 3,
        TaskPlanner = 4
    }
}
