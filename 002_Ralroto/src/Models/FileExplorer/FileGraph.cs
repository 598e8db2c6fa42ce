namespace ralroto.Models.FileExplorer;

/// <summary>
/// Identifies the kind of file represented by a graph node.
/// </summary>
internal enum FileGraphFileKind
{
    /// <summary>
    /// An assembly model.
    /// </summary>
    Assembly,

    /// <summary>
    /// A drawing document.
    /// </summary>
    Drawing,

    /// <summary>
    /// A part model.
    /// </summary>
    Part,

    /// <summary>
    /// Any file type that is not handled as a model or drawing.
    /// </summary>
    Other
}

/// <summary>
/// Describes the current processing state of a file graph node.
/// </summary>
internal enum FileGraphReadState
{
    /// <summary>
    /// Reading has not started.
    /// </summary>
    Queued,

    /// <summary>
    /// The node is being read in the background.
    /// </summary>
    Reading,

    /// <summary>
    /// The node was read successfully.
    /// </summary>
    Read,

    /// <summary>
    /// Reading ended with an error.
    /// </summary>
    Error
}
