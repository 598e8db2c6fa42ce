/*
 * Turns one diameter of a given kind plus the section's radial size into a matching outer, mean
 * and inner diameter: the value first becomes an outer diameter, and mean and inner sit one and
 * two radial sizes below it.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{

internal sealed class SpringDiameterSet
{
    public decimal Outer { get; private set; }
    public decimal Mean { get; private set; }
    public decimal Inner { get; private set; }

    private SpringDiameterSet(decimal outer, decimal mean, decimal inner)
    {
        Outer = outer;
        Mean = mean;
        Inner = inner;
    }

    public static SpringDiameterSet GetFrom(SpringDiameterKind kind, decimal value, decimal radialSize)
    {
        if (radialSize <= 0m) throw new System.ArgumentOutOfRangeException("radialSize", "[SPRINGDIA-001] Section radial size must be greater than zero.");
        decimal outer = GetOuter(kind, value, radialSize);
        return new SpringDiameterSet(outer, outer - radialSize, outer - 2m * radialSize);
    }

    private static decimal GetOuter(SpringDiameterKind kind, decimal value, decimal radialSize)
    {
        // Kinds other than Mean and Inner count as outer. Example: Mean 20 with radial size 2
        // gives outer 22, mean 20, inner 18.
        if (kind == SpringDiameterKind.Mean) return value + radialSize;
        if (kind == SpringDiameterKind.Inner) return value + 2m * radialSize;
        return value;
    }
}

}
