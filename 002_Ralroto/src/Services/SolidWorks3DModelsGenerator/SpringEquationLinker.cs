/*
 * Turns display dimensions created in sketches into named Dimension objects and ties them together
 * through the model's equation manager. LinkDimension names a dimension and adds an equation whose
 * left side is its quoted name@feature reference, while the index and Describe helpers pick or
 * report dimensions by system value. PrepareEquations and FinishEquations switch on automatic
 * solve order and rebuild; FinishEquations also evaluates all equations and forces a rebuild,
 * throwing if that rebuild fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
internal static class SpringEquationLinker
{
    /// <summary>
    /// SystemValue is in system units (metres for lengths), so two lengths count as equal when they
    /// differ by under a nanometre.
    /// </summary>
    private const double ValueTolerance = 0.000000001;

    public static void SetFeatureName(ModelDoc2 model, Feature feature, string name)
    {
        if (feature == null) throw new ArgumentNullException("feature", "[SPRINGEQ-001] Feature to rename is not available.");
        SketchDefinitionTools.SetFeatureName(model, feature, name);
    }

    public static void SetDimensionName(object displayDimension, string name)
    {
        // Called only to fail early with SPRINGEQ-002 when the object does not resolve to a
        // dimension.
        GetDimension(displayDimension);
        SketchConstraintBuilder.SetDimensionName(displayDimension, name);
    }

    private static void SetLinkedDimensionName(Dimension dimension, string name)
    {
        dimension.Name = name;
        // A rejected name is only traced, not thrown, so the equation added afterwards still uses
        // the requested name.
        if (SketchDefinitionTools.IsNameApplied(name, dimension.Name)) return;
        Trace.TraceWarning("[SPRINGEQ-009] SolidWorks kept the dimension name " + dimension.Name + " instead of " + name + ", the spring equation refers to " + name + ".");
    }

    public static Dimension GetDimension(object displayDimension)
    {
        DisplayDimension display = displayDimension as DisplayDimension;
        // Anything that is not a DisplayDimension, including null, ends in the same exception.
        Dimension dimension = display == null ? null : display.GetDimension() as Dimension;
        if (dimension == null) throw new InvalidOperationException("[SPRINGEQ-002] Failed to resolve a created dimension.");
        return dimension;
    }

    public static Dimension GetOnlyDimension(Feature feature)
    {
        Dimension dimension = GetDimension(feature.GetFirstDisplayDimension());
        if (dimension == null) throw new InvalidOperationException("[SPRINGEQ-003] Feature has no dimension to link.");
        return dimension;
    }

    public static List<Dimension> GetDimensions(Feature feature)
    {
        List<Dimension> dimensions = new List<Dimension>();
        object displayDimension = feature.GetFirstDisplayDimension();
        // A feature without display dimensions gives an empty list.
        while (displayDimension != null)
        {
            dimensions.Add(GetDimension(displayDimension));
            displayDimension = feature.GetNextDisplayDimension(displayDimension);
        }
        return dimensions;
    }

    /// <summary>
    /// Returns the index of the single dimension within tolerance of systemValue, or -1 when none
    /// or several match. Example: values 0.002, 0.05, 0.002 give 1 for 0.05 and -1 for 0.002.
    /// </summary>
    public static int GetUniqueValueIndex(List<Dimension> dimensions, double systemValue)
    {
        int found = -1;
        for (int i = 0; i < dimensions.Count; i++)
        {
            if (!IsValue(dimensions[i], systemValue)) continue;
            if (found >= 0) return -1;
            found = i;
        }
        return found;
    }

    public static int GetDrivingValueIndex(List<Dimension> dimensions, double systemValue)
    {
        int found = -1;
        for (int i = 0; i < dimensions.Count; i++)
        {
            // Same rule as GetUniqueValueIndex, but dimensions that are not driving are skipped
            // before counting, so a driven one with the same value does not make the match
            // ambiguous.
            if (!IsValue(dimensions[i], systemValue) || dimensions[i].DrivenState != (int)swDimensionDrivenState_e.swDimensionDriving) continue;
            if (found >= 0) return -1;
            found = i;
        }
        return found;
    }

    private static bool IsValue(Dimension dimension, double systemValue)
    {
        return Math.Abs(dimension.SystemValue - systemValue) < ValueTolerance;
    }

    public static string Describe(List<Dimension> dimensions)
    {
        List<string> text = new List<string>();
        foreach (Dimension dimension in dimensions)
        {
            // Each entry reads name=value/state with up to six decimals in invariant culture;
            // entries are joined by a semicolon and space.
            text.Add(dimension.Name + "=" + dimension.SystemValue.ToString("0.######", CultureInfo.InvariantCulture)
                + "/" + dimension.DrivenState);
        }
        return string.Join("; ", text.ToArray());
    }

    public static void LinkDimension(ModelDoc2 model, Dimension dimension, string dimensionName, string ownerFeatureName, string expression)
    {
        SetLinkedDimensionName(dimension, dimensionName);
        AddEquation(model, SpringFeatureNames.GetReference(dimensionName, ownerFeatureName) + " = " + expression);
    }

    public static void AddEquation(ModelDoc2 model, string equation)
    {
        // Index -1 appends the equation after the existing ones; a negative return means it was
        // rejected.
        if (GetManager(model).Add2(-1, equation, true) < 0)
            throw new InvalidOperationException("[SPRINGEQ-007] Failed to add the equation: " + equation);
    }

    public static void PrepareEquations(ModelDoc2 model)
    {
        SetEquationOptions(GetManager(model));
    }

    public static void FinishEquations(ModelDoc2 model)
    {
        EquationMgr manager = GetManager(model);
        SetEquationOptions(manager);
        manager.EvaluateAll();
        if (!model.ForceRebuild3(false)) throw new InvalidOperationException("[SPRINGEQ-008] Failed to complete the initial spring rebuild.");
        // The options are applied again on a freshly fetched manager after the rebuild.
        SetEquationOptions(GetManager(model));
    }

    private static void SetEquationOptions(EquationMgr manager)
    {
        manager.AutomaticSolveOrder = true;
        manager.AutomaticRebuild = true;
    }

    private static EquationMgr GetManager(ModelDoc2 model)
    {
        EquationMgr manager = model.GetEquationMgr() as EquationMgr;
        if (manager == null) throw new InvalidOperationException("[SPRINGEQ-006] Equation manager is not available.");
        return manager;
    }
}

}
