/*
 * Window states of the SolidWorks application.
 */
namespace ralroto.Services;

internal enum SolidWorksWindowState
{
    Normal,
    Minimized,
    Maximized
}
