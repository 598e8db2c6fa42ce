/*
 * Enums that describe SolidWorks preferences: which document kinds they apply to, their scope,
 * their unit and their value kind.
 */
using System;

namespace ralroto.Models.SolidWorks.Preferences;

/// <summary>
/// This is a flags enum: None is 0, and All is 7, which combines Part, Assembly and Drawing.
/// </summary>
[Flags]
internal enum SolidWorksDocumentKinds
{
    None = 0,
    Part = 1,
    Assembly = 2,
    Drawing = 4,
    All = Part | Assembly | Drawing
}

internal enum SolidWorksPreferenceScope
{
    SystemOptions,
    DocumentProperties
}

internal enum SolidWorksPreferenceUnit
{
    None,
    Millimeters,
    Degrees
}

internal enum SolidWorksPreferenceValueKind
{
    Toggle,
    Integer,
    Double,
    Text,
    Font
}
