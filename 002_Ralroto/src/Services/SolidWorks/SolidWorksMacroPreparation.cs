/*
 * Immutable outcome of preparing a SOLIDWORKS macro: either the macro path, module and procedure
 * to run, or an error message.
 */
namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksMacroPreparation
    {
        public bool IsSuccessful { get; private set; }

        public string MacroPath { get; private set; }

        public string ModuleName { get; private set; }

        public string ProcedureName { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// On success the error message is empty; the macro path, module and procedure name are
        /// stored as given.
        /// </summary>
        public static SolidWorksMacroPreparation Success(
            string macroPath,
            string moduleName,
            string procedureName)
        {
            return new SolidWorksMacroPreparation
            {
                IsSuccessful = true,
                MacroPath = macroPath,
                ModuleName = moduleName,
                ProcedureName = procedureName,
                ErrorMessage = ""
            };
        }

        /// <summary>
        /// Failure fills every string property with an empty string, and a null message falls back
        /// to the SWMACRO-014 text, so no property is ever null on a failed result.
        /// </summary>
        public static SolidWorksMacroPreparation Failure(string message)
        {
            return new SolidWorksMacroPreparation
            {
                IsSuccessful = false,
                MacroPath = "",
                ModuleName = "",
                ProcedureName = "",
                ErrorMessage = message ??
                    "[SWMACRO-014] Macro preparation failed."
            };
        }
    }
}
