/*
 * Collects, before sending, the numbers planned for registration and the documents set aside with
 * a skip reason. Both lists start empty and are only changed in place, since their setters are
 * private.
 */
using System.Collections.Generic;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberRememberPlan
    {
        public List<ComponentNumberPlannedNumber> Numbers { get; private set; }
        public List<ComponentNumberSkippedDocument> Skipped { get; private set; }

        public ComponentNumberRememberPlan()
        {
            Numbers = new List<ComponentNumberPlannedNumber>();
            Skipped = new List<ComponentNumberSkippedDocument>();
        }
    }
}
