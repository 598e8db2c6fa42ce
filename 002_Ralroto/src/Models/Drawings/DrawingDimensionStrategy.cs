/*
 * Dimensioning strategies for drawings, from model items to ordinate.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingDimensionStrategy
{
    ModelItems,
    Baseline,
    Chain,
    Ordinate
}
