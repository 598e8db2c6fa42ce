namespace ralroto.Forms.FileExplorer;

/// <summary>
/// Describes how node nesting follows parent-child links.
/// </summary>
internal enum FileGraphChildAlignment
{
    /// <summary>
    /// Places all nodes with one level on the same X coordinate.
    /// </summary>
    ByLevel,

    /// <summary>
    /// Keeps the first child on the parent Y coordinate and places later children below it.
    /// </summary>
    DownFromParent,

    /// <summary>
    /// Centers children around the parent Y coordinate.
    /// </summary>
    CenteredOnParent
}
