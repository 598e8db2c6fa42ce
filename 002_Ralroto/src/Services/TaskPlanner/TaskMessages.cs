namespace ralroto.Services.TaskPlanner
{
    // Describes the slightly different composer decorations without exposing WPF fields.
    internal enum MessageSegmentKind { Text, Mention, TaskLink }

    // Tracks the upload state of an attachment in a message draft.
    internal enum MessageAttachmentDraftStatus { Waiting, Uploading, Uploaded, Failed }
}
