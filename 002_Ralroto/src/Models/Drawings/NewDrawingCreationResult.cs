/*
 * Outcome records for creating a drawing: a coded failure tied to a model path, or a flag for an
 * abort with no reported error.
 */
namespace ralroto.Models.Drawings
{
    internal sealed class NewDrawingCreationFailure
    {
        public NewDrawingCreationFailureCode Code { get; set; }
        public string ModelPath { get; set; }
        public string Detail { get; set; }
    }

    internal sealed class NewDrawingCreationResult
    {
        public NewDrawingCreationResult()
        {
            Failure = null;
        }

        public bool IsSilentlyAborted { get; set; }
        public NewDrawingCreationFailure Failure { get; set; }
    }
}
