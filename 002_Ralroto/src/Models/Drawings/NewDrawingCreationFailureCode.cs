/*
 * Failure codes for creating a new drawing, with None when nothing failed and UnexpectedError as a
 * catch-all. Most codes name the resource or step that failed, and there is one code for each
 * missing sheet template size from A0 to A4.
 */
namespace ralroto.Models.Drawings;

internal enum NewDrawingCreationFailureCode
{
    None,
    DraftingStandardNotFound,
    A0TemplateNotFound,
    A1TemplateNotFound,
    A2TemplateNotFound,
    A3TemplateNotFound,
    A4TemplateNotFound,
    SheetTemplateNotFound,
    DocumentTemplateNotFound,
    DraftingStandardApplicationFailed,
    SheetTemplateApplicationFailed,
    ModelOpenFailed,
    DrawingDocumentCreationFailed,
    ActiveDrawingNotFound,
    DrawingSheetNotFound,
    ModelExtensionNotFound,
    SelectionManagerNotFound,
    MainViewCreationFailed,
    MainViewSelectionFailed,
    ProjectedViewCreationFailed,
    SheetPropertiesNotFound,
    UnexpectedError
}
