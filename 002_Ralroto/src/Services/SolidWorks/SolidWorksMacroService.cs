/*
 * Runs a SolidWorks macro in two steps. Prepare checks the application, path, extension, file and
 * names in a fixed order and returns the first failure with its SWMACRO code, or a preparation
 * with a full path and resolved names. Execute refuses anything but a successful preparation and
 * passes it to RunMacro2, unloading the macro afterwards. A failed run reports the SolidWorks
 * error by its enum name when it has one.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Checks a macro file and entry point, then runs it in the running SolidWorks.
    /// </summary>
    internal sealed class SolidWorksMacroService
    {
        /// <summary>swRunMacroUnloadAfterRun: the macro is unloaded once it has run.</summary>
        private const int UnloadAfterRun = 1;
        private const string DefaultProcedureName = "main";
        private static readonly string[] MacroExtensions = { ".swp", ".swb" };
        /// <summary>
        /// An identifier: a letter or underscore, then letters, digits or underscores, so "Main1"
        /// passes and "my macro" or "1st" fail.
        /// </summary>
        private static readonly Regex NamePattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// A blank module name means the module named after the file; a blank procedure means main.
        /// </summary>
        public SolidWorksMacroPreparation Prepare(SldWorks application, string macroPath, string moduleName, string procedureName)
        {
            if (application == null)
                return SolidWorksMacroPreparation.Failure("[SWMACRO-001] SolidWorks is not running.");
            string path = (macroPath ?? "").Trim();
            if (path.Length == 0)
                return SolidWorksMacroPreparation.Failure("[SWMACRO-002] A macro file path is required.");
            if (!Path.IsPathRooted(path))
                return SolidWorksMacroPreparation.Failure("[SWMACRO-003] The macro path must be absolute.");
            // The extension is lowercased, so ".SWP" is accepted; a path with no extension gives
            // "" and is rejected.
            if (Array.IndexOf(MacroExtensions, (Path.GetExtension(path) ?? "").ToLowerInvariant()) < 0)
                return SolidWorksMacroPreparation.Failure("[SWMACRO-004] Only .swp and .swb macros can be run.");
            if (!File.Exists(path))
                return SolidWorksMacroPreparation.Failure("[SWMACRO-005] The macro file does not exist.");
            // For "C:\Macros\Export.swp" the module becomes "Export"; a file such as
            // "my-macro.swp" yields "my-macro", which fails the name check unless a module name is
            // given.
            string module = string.IsNullOrWhiteSpace(moduleName) ? Path.GetFileNameWithoutExtension(path) : moduleName.Trim();
            string procedure = string.IsNullOrWhiteSpace(procedureName) ? DefaultProcedureName : procedureName.Trim();
            if (!NamePattern.IsMatch(module))
                return SolidWorksMacroPreparation.Failure("[SWMACRO-006] The module name '" + module + "' is not a valid name.");
            if (!NamePattern.IsMatch(procedure))
                return SolidWorksMacroPreparation.Failure("[SWMACRO-007] The procedure name '" + procedure + "' is not a valid name.");
            // The stored path is normalized, so Execute receives a full path even when the input
            // held "." or ".." parts.
            return SolidWorksMacroPreparation.Success(Path.GetFullPath(path), module, procedure);
        }

        public SolidWorksMacroExecutionResult Execute(SldWorks application, SolidWorksMacroPreparation preparation)
        {
            if (application == null)
                return SolidWorksMacroExecutionResult.Failure(0, "[SWMACRO-008] SolidWorks is not running.");
            if (preparation == null || !preparation.IsSuccessful)
                return SolidWorksMacroExecutionResult.Failure(0, "[SWMACRO-009] The macro was not prepared.");
            // RunMacro2 fills this through out; on success the code is still carried into the
            // result.
            int error = 0;
            bool ran = application.RunMacro2(preparation.MacroPath, preparation.ModuleName,
                preparation.ProcedureName, UnloadAfterRun, out error);
            // Codes outside swRunMacroError_e are shown as, for example, "error 42".
            return ran
                ? SolidWorksMacroExecutionResult.Success(error)
                : SolidWorksMacroExecutionResult.Failure(error, "[SWMACRO-010] SolidWorks could not run the macro: " +
                    (Enum.IsDefined(typeof(swRunMacroError_e), error) ? ((swRunMacroError_e)error).ToString() : "error " + error) + ".");
        }
    }
}
