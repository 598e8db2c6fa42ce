/*
 * Display modes for the standard products summary.
 */
namespace ralroto.Services;

internal enum StandardProductsSummaryViewMode
{
    Full,
    Partial,
    Hidden
}
