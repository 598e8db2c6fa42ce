/*
 * Carries the sizes and callout of an external thread. Validate requires every size to be positive
 * and the root diameter to be below the shank diameter, e.g. ShankRadius 5 allows MinorDiameter
 * under 10. The callout is not checked.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ExternalThreadDefinition
    {
        public double ShankRadius { get; set; }

        public double MinorDiameter { get; set; }

        public double ThreadLength { get; set; }

        public double EndChamfer { get; set; }

        public string ThreadCallout { get; set; }

        public void Validate()
        {
            if (ShankRadius <= 0 || MinorDiameter <= 0 ||
                ThreadLength <= 0 || EndChamfer <= 0)
            {
                throw new ArgumentException(
                    "[EXTTHREAD-010] Threaded end dimensions must be greater than zero.");
            }

            if (MinorDiameter >= ShankRadius * 2)
            {
                throw new ArgumentException(
                    "[EXTTHREAD-011] Thread root diameter must be less than the shank diameter.");
            }
        }
    }
}
