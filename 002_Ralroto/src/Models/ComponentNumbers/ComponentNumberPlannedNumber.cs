/*
 * Pairs one input to be sent with the candidate documents it belongs to. Null arguments become an
 * empty input and an empty list, so neither property is ever null.
 */
using System.Collections.Generic;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberPlannedNumber
    {
        public ComponentNumberPlannedNumber(ComponentNumberInput input, IReadOnlyList<ComponentNumberCandidate> candidates)
        {
            Input = input ?? new ComponentNumberInput();
            Candidates = candidates ?? new List<ComponentNumberCandidate>();
        }

        public ComponentNumberInput Input { get; private set; }
        public IReadOnlyList<ComponentNumberCandidate> Candidates { get; private set; }
    }
}
