/*
 * Ties a candidate document to the skip entry that explains why it is left out. Both values are
 * stored as given, including null.
 */
namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberSkippedDocument
    {
        public ComponentNumberSkippedDocument(ComponentNumberCandidate candidate, ComponentNumberSkipped skipped)
        {
            Candidate = candidate;
            Skipped = skipped;
        }

        public ComponentNumberCandidate Candidate { get; private set; }
        public ComponentNumberSkipped Skipped { get; private set; }
    }
}
