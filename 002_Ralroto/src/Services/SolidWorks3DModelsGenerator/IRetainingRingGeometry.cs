/*
 * Read-only retaining ring geometry: thickness, a notched-lug flag, and one hole's centre and
 * radius.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal interface IRetainingRingGeometry
    {
        double Thickness { get; }
        bool IsNotchedLug { get; }
        double HoleCenterX { get; }
        double HoleCenterY { get; }
        double HoleRadius { get; }
    }
}
