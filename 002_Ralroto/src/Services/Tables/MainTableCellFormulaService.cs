/*
 * Keeps formulas for single table cells, each keyed by a row's file name and a column key, as a
 * JSON list in application settings. The parsed list is cached until the setting text changes.
 * Every change rebuilds the whole list and writes it back through Save, which refuses to write
 * while the stored text is unreadable. When cells change, formulas in the same row that reference
 * a changed column are evaluated in cascading waves. Series fill can copy formulas down target
 * rows, and evaluation errors are kept per model and column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Tables
{
    // Fórmulas de célula do "Preencher fórmula": expressões guardadas por linha-arquivo e coluna-propriedade.
    internal static class MainTableCellFormulaService
    {
        /// <summary>
        /// Keys for the two fixed columns; any other formula column is keyed by the header text of
        /// an additional property column.
        /// </summary>
        internal const string FileNameColumnKey = "file-name";
        internal const string ConfigurationColumnKey = "configuration-name";

        /// <summary>
        /// File and column keys compare ignoring case everywhere, so "Part1" and "PART1" name the
        /// same row.
        /// </summary>
        private static readonly StringComparer KeyComparer = StringComparer.OrdinalIgnoreCase;
        /// <summary>
        /// The weak table attaches each model's error dictionary without keeping the model alive,
        /// so its entries go when the model is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<SWModelsData, Dictionary<string, string>> Errors = new ConditionalWeakTable<SWModelsData, Dictionary<string, string>>();
        /// <summary>
        /// The raw setting text that cachedFormulas was parsed from; settingsError is null unless
        /// that parse failed.
        /// </summary>
        private static string cachedSetting;
        private static List<CellFormula> cachedFormulas = new List<CellFormula>();
        private static string settingsError;
        /// <summary>
        /// Limits how many cascade levels ApplyDependentUpdates follows, so a chain of formulas
        /// deeper than this stops updating after the eighth level.
        /// </summary>
        private const int MaximumRecalculationRounds = 8;

        /// <summary>
        /// Uses the current file name first and falls back to the first-load path without its
        /// extension. A null model gives "", which Get treats as having no formula.
        /// </summary>
        internal static string GetFileKey(SWModelsData model)
        {
            if (model == null)
                return "";

            if (!string.IsNullOrEmpty(model.file_name))
                return model.file_name;

            return Path.GetFileNameWithoutExtension(model.file_name_first_load ?? "");
        }

        /// <summary>
        /// A null result means the column cannot hold a formula: out of range, or neither a fixed
        /// key column nor an additional property column.
        /// </summary>
        internal static string GetColumnKey(TableState grid, int columnIndex)
        {
            if (grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count)
                return null;

            if (columnIndex == AppServices.columns.file_name)
                return FileNameColumnKey;

            if (columnIndex == AppServices.columns.name_config)
                return ConfigurationColumnKey;

            TableColumn column = grid.Columns[columnIndex];

            // Because the header text is the key, a formula stays bound to the header it was saved
            // under.
            return AdditionalPropertiesService.IsAdditionalPropertyColumn(column) ? column.HeaderText : null;
        }

        /// <summary>
        /// Linear scan that returns the first column whose key matches, or -1 when none does.
        /// </summary>
        internal static int GetColumnIndex(TableState grid, string columnKey)
        {
            if (grid == null || string.IsNullOrEmpty(columnKey))
                return -1;

            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (KeyComparer.Equals(GetColumnKey(grid, i), columnKey))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the column's reference as written inside expressions, or null for columns that
        /// cannot be referenced.
        /// </summary>
        internal static string GetColumnReference(TableState grid, int columnIndex)
        {
            string columnKey = GetColumnKey(grid, columnIndex);

            return columnKey == null ? null : MainTableExpressionService.GetReference(columnKey);
        }

        /// <summary>
        /// Re-parses only when the setting text differs from what was last parsed. An unreadable
        /// setting yields an empty list and leaves its message in settingsError.
        /// </summary>
        internal static IReadOnlyList<CellFormula> GetAll()
        {
            string saved = Properties.Settings.Default.main_table_cell_formulas ?? "";

            if (saved != cachedSetting)
            {
                cachedFormulas = Read(saved, out settingsError);
                cachedSetting = saved;
            }

            return cachedFormulas;
        }

        internal static string GetSettingsError()
        {
            // Refreshes the cache first so the error matches the current setting text.
            GetAll();
            return settingsError;
        }

        internal static CellFormula Get(string file, string column)
        {
            if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(column))
                return null;

            // Matches both keys ignoring case; the first matching entry is returned.
            return GetAll().FirstOrDefault(item => IsSame(item, file, column));
        }

        internal static CellFormula Get(TableState grid, SWModelsData model, int columnIndex)
        {
            return Get(GetFileKey(model), GetColumnKey(grid, columnIndex));
        }

        internal static void Set(string file, string column, string formula)
        {
            // Validation throws FormatException before anything is saved.
            SetMany(new[] { CreateValidated(file, column, formula) });
        }

        internal static void SetMany(IEnumerable<CellFormula> items)
        {
            // A última expressão de cada célula prevalece, e uma só gravação troca todas as fórmulas.
            List<CellFormula> added = items.GroupBy(
                item => item.File + "\n" + item.Column,
                KeyComparer
            ).Select(group => group.Last()).ToList();

            // Empty input leaves the settings untouched.
            if (added.Count == 0)
                return;

            // Stored entries for the same cells are dropped and the incoming ones appended. For
            // example, a stored (Part1, Mass, x) is replaced by an incoming (PART1, MASS, y),
            // keeping the incoming casing.
            List<CellFormula> updated = GetAll().Where(
                item => !added.Any(other => IsSame(item, other.File, other.Column))).ToList();

            updated.AddRange(added);
            Save(updated);
        }

        /// <summary>
        /// Checks run in this order, and each failure throws FormatException carrying its message.
        /// </summary>
        private static CellFormula CreateValidated(string file, string column, string formula)
        {
            // [CELLFORMULA-NNN] Mensagens internas em inglês do catálogo.
            if (string.IsNullOrEmpty(file))
                throw new FormatException("[CELLFORMULA-001] The row has no file name to bind the formula to.");

            if (string.IsNullOrEmpty(column))
                throw new FormatException("[CELLFORMULA-002] Cell formulas are available for editable property columns only.");

            string error = MainTableExpressionService.GetValidationError(formula);

            if (error.Length > 0)
                throw new FormatException(error);

            // Blocks a cell whose formula reads its own column, e.g. a formula for Mass that
            // references Mass.
            if (MainTableExpressionService.GetReferences(formula).Contains(column, KeyComparer))
                throw new FormatException("[CELLFORMULA-003] A cell formula cannot reference its own column.");

            return new CellFormula(file, column, formula);
        }

        internal static void Delete(string file, string column)
        {
            // Saves only when an entry was actually removed; both GetAll calls return the same
            // cached list.
            List<CellFormula> updated = GetAll().Where(
                item => !IsSame(item, file, column)).ToList();

            if (updated.Count != GetAll().Count)
                Save(updated);
        }

        /// <summary>
        /// Cells in non-formula columns give a null column key, which matches no stored entry, so
        /// nothing is removed for them.
        /// </summary>
        internal static void Delete(TableState grid, ModelsStore store, IEnumerable<TableCell> cells)
        {
            // Limpar valores exclui a fórmula da coluna editável correspondente.
            if (grid == null || store == null || cells == null)
                return;

            foreach (TableCell cell in cells)
                Delete(GetFileKey(store.GetByIndex(cell.RowIndex)), GetColumnKey(grid, cell.ColumnIndex));
        }

        internal static void RenameFile(string previous, string current)
        {
            // Salvar como / Nomear: as fórmulas do arquivo passam para o novo nome.
            if (string.IsNullOrEmpty(previous) || string.IsNullOrEmpty(current) || KeyComparer.Equals(previous, current))
                return;

            // Nothing is written when no formula belongs to the previous name.
            if (!GetAll().Any(item => KeyComparer.Equals(item.File, previous)))
                return;

            Save(GetAll().Select(
                item => KeyComparer.Equals(item.File, previous) ? new CellFormula(current, item.Column, item.Formula) : item).ToList());
        }

        private static bool IsSame(CellFormula item, string file, string column)
        {
            return KeyComparer.Equals(item.File, file) && KeyComparer.Equals(item.Column, column);
        }

        /// <summary>
        /// A missing or null setting gives an empty list. Rows lacking any of the three fields are
        /// dropped, and a parse failure returns an empty list with the error set.
        /// </summary>
        private static List<CellFormula> Read(string saved, out string error)
        {
            error = null;

            if (string.IsNullOrEmpty(saved))
                return new List<CellFormula>();

            try
            {
                List<Dictionary<string, string>> rows = new JavaScriptSerializer()
                    .Deserialize<List<Dictionary<string, string>>>(saved) ?? new List<Dictionary<string, string>>();

                return rows.Select(row => new CellFormula(GetField(row, "file"), GetField(row, "column"), GetField(row, "formula")))
                    .Where(item => item.File.Length > 0 && item.Column.Length > 0 && item.Formula.Length > 0).ToList();
            }
            catch (ArgumentException ex)
            {
                error = "[CELLFORMULA-004] Cell formula settings could not be read. " + ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                error = "[CELLFORMULA-005] Cell formula settings have an invalid structure. " + ex.Message;
            }

            return new List<CellFormula>();
        }

        private static string GetField(Dictionary<string, string> row, string key)
        {
            string value;

            // A null row, a missing key or a null value all give "".
            return row != null && row.TryGetValue(key, out value) ? value ?? "" : "";
        }

        /// <summary>
        /// Refuses to write while the stored text is unreadable; otherwise the empty list GetAll
        /// returned would replace the unread entries.
        /// </summary>
        private static void Save(List<CellFormula> formulas)
        {
            string error = GetSettingsError();

            if (error != null)
                throw new FormatException(error);

            List<Dictionary<string, string>> rows = formulas.Select(item =>
                new Dictionary<string, string>
                {
                    { "file", item.File },
                    { "column", item.Column },
                    { "formula", item.Formula }
                }).ToList();

            // The next GetAll sees the new text and re-parses it.
            Properties.Settings.Default.main_table_cell_formulas = new JavaScriptSerializer().Serialize(rows);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Turns a plain automatic-fill cell into a calculated one that overwrites its value.
        /// Nothing changes when the row's file has no formula for the column.
        /// </summary>
        internal static void ApplyToCell(AutomaticFillCell cell, string columnKey)
        {
            // Só colunas com fórmula cadastrada recalculam durante o preenchimento de linhas.
            CellFormula formula = cell?.Model == null ? null : Get(GetFileKey(cell.Model), columnKey);

            if (formula == null)
                return;

            cell.Rule = formula.Formula;
            cell.IsCalculationEnabled = true;
            cell.OverwriteExisting = true;
        }

        /// <summary>
        /// Cells whose row has no model are left out.
        /// </summary>
        internal static List<AutomaticFillCell> CreateCells(TableState grid, ModelsStore store, IEnumerable<TableCell> cells, string formula)
        {
            return cells.Select(cell => CreateCell(grid, store, cell.RowIndex, cell.ColumnIndex, formula))
                .Where(cell => cell.Model != null).ToList();
        }

        /// <summary>
        /// CurrentValue is captured before evaluation so the fill service can compare against it.
        /// </summary>
        private static AutomaticFillCell CreateCell(TableState grid, ModelsStore store, int row, int column, string formula)
        {
            return new AutomaticFillCell
            {
                Row = row,
                Column = column,
                Rule = formula,
                Model = store.GetByIndex(row),
                CurrentValue = GridRenderer.GetCellValue(grid, store, row, column)
            };
        }

        /// <summary>
        /// Recalculates formulas that depend on cells the caller has just written and hands each
        /// new value to write.
        /// </summary>
        internal static void ApplyDependentUpdates(TableState grid, ModelsStore store, IList<CellUpdate> applied, Action<CellUpdate> write)
        {
            if (grid == null || store == null || applied == null || write == null)
                return;

            // Sem fórmula cadastrada nenhuma coluna recalcula: nada de avaliação a cada edição.
            if (GetAll().Count == 0)
                return;

            // Seeded with the cells already applied, so a formula never overwrites a cell edited
            // directly in this run, and no cell is recalculated twice.
            HashSet<string> written = new HashSet<string>(
                applied.Select(update => GetCellKey(update.Row, update.Column)));
            IList<CellUpdate> wave = applied;

            // Each round treats the previous round's writes as the changed cells. Example: editing
            // Width recalculates Area in round 1, and a formula reading Area is recalculated in
            // round 2.
            for (int i = 0; i < MaximumRecalculationRounds && wave.Count > 0; i++)
            {
                wave = GetNextWave(grid, store, wave, written);

                foreach (CellUpdate update in wave)
                    write(update);
            }
        }

        private static List<CellUpdate> GetNextWave(TableState grid, ModelsStore store, IList<CellUpdate> wave, HashSet<string> written)
        {
            // Fórmulas cujas referências cruzam a coluna alterada: os resultados seguem em ondas, para que em
            // cascata uma coluna calculada alimente as demais que dela dependem.
            List<AutomaticFillCell> dependents = new List<AutomaticFillCell>();

            // Changes are grouped by row because a formula only reads cells of its own row.
            foreach (IGrouping<int, CellUpdate> rowWave in wave.GroupBy(update => update.Row))
            {
                SWModelsData model = store.GetByIndex(rowWave.Key);

                if (model == null)
                    continue;

                // Columns that cannot hold formulas have a null key and are ignored as triggers.
                HashSet<string> changed = new HashSet<string>(
                    rowWave.Select(update => GetColumnKey(grid, update.Column)).Where(key => key != null), KeyComparer);

                foreach (CellFormula formula in GetAll().Where(item => KeyComparer.Equals(item.File, GetFileKey(model))))
                {
                    int targetColumn = GetColumnIndex(grid, formula.Column);

                    // The target column must exist in the grid. written.Add fails for a cell
                    // already handled, which skips it.
                    if (targetColumn >= 0 && IsDependent(formula, changed) && written.Add(GetCellKey(rowWave.Key, targetColumn)))
                        dependents.Add(CreateCell(grid, store, rowWave.Key, targetColumn, formula.Formula));
                }
            }

            return Evaluate(grid, store, dependents);
        }

        /// <summary>
        /// A stored formula that cannot be parsed is treated as not dependent rather than aborting
        /// the whole update.
        /// </summary>
        private static bool IsDependent(CellFormula formula, HashSet<string> changed)
        {
            try
            {
                return MainTableExpressionService.GetReferences(formula.Formula).Any(changed.Contains);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Results equal to the value already shown are dropped, so unchanged cells are neither
        /// written nor used to start another wave.
        /// </summary>
        private static List<CellUpdate> Evaluate(TableState grid, ModelsStore store, List<AutomaticFillCell> cells)
        {
            return Calculate(grid, store, cells).Updates
                .Where(update => GridRenderer.GetCellValue(grid, store, update.Row, update.Column) != update.Value).ToList();
        }

        /// <summary>
        /// Evaluates through the automatic-fill service, resolving calculated properties through
        /// ModelDimensionsService. Each reported issue is stored as the cell's error, and each
        /// successful update clears it.
        /// </summary>
        private static AutomaticFillResult Calculate(TableState grid, ModelsStore store, List<AutomaticFillCell> cells)
        {
            if (cells.Count == 0)
                return new AutomaticFillResult();

            AutomaticFillResult result = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now, null,
                (model, expression) => ModelDimensionsService.GetCalculatedProperty(model, expression));

            foreach (CellWriteIssue issue in result.Issues)
                SetError(store.GetByIndex(issue.Row), GetColumnKey(grid, issue.Column), issue.Reason);

            foreach (CellUpdate update in result.Updates)
                SetError(store.GetByIndex(update.Row), GetColumnKey(grid, update.Column), null);

            return result;
        }

        /// <summary>
        /// Cell identity for the written set, e.g. row 3 and column 7 give "3:7".
        /// </summary>
        private static string GetCellKey(int row, int column)
        {
            return row + ":" + column;
        }

        /// <summary>
        /// Returns true when any requested column has a formula on any fillable sample row; it
        /// returns false early when no formulas exist at all.
        /// </summary>
        internal static bool HasSampleFormulas(TableState grid, ModelsStore store, SeriesFillRequest request)
        {
            // Indica se a amostra traz fórmulas, para o diálogo de cópia ser montado só nesses casos.
            if (grid == null || store == null || request == null || GetAll().Count == 0)
                return false;

            List<int> rows = MainTableSeriesFillService.GetFillableRows(grid, request.FirstSampleRow, request.LastSampleRow);

            return request.Columns.Any(column => rows.Any(row => Get(grid, store.GetByIndex(row), column) != null));
        }

        /// <summary>
        /// Copies the sample rows' cells into target rows column by column. Formula cells become
        /// formulas keyed by the target's file, and plain cells copy their value.
        /// </summary>
        internal static AutomaticFillResult CopyFormulas(TableState grid, ModelsStore store, SeriesFillRequest request)
        {
            // Amostra com fórmula repete a expressão em cada linha de destino.
            if (grid == null || store == null || request == null || request.IsEmpty)
                return new AutomaticFillResult();

            List<int> sampleRows = MainTableSeriesFillService.GetFillableRows(grid, request.FirstSampleRow, request.LastSampleRow);
            List<int> targetRows = MainTableSeriesFillService.GetTargetRows(grid, request);

            if (sampleRows.Count == 0)
                return new AutomaticFillResult();

            List<CellUpdate> values = new List<CellUpdate>();
            List<CellFormula> formulas = new List<CellFormula>();
            List<AutomaticFillCell> cells = new List<AutomaticFillCell>();

            // Only editable property columns are copied; other requested columns are skipped.
            foreach (int column in request.Columns.Where(column => GridRenderer.IsEditablePropertyColumn(grid, column)))
            {
                for (int i = 0; i < targetRows.Count; i++)
                {
                    // The series position can be negative, and C# % keeps the sign. With 3 sample
                    // rows, position -1 gives -1 % 3 = -1, corrected to index 2, the last sample
                    // row.
                    int series = MainTableSeriesFillService.GetSeriesPosition(request, sampleRows.Count, i);
                    int samplePosition = series % sampleRows.Count;
                    int sampleRow = sampleRows[samplePosition < 0 ? samplePosition + sampleRows.Count : samplePosition];

                    CopyCell(grid, store, sampleRow, targetRows[i], column, values, formulas, cells);
                }
            }

            // Formulas are validated in CopyCell and saved before any value is written, so a bad
            // target row throws before the table changes.
            SetMany(formulas);

            // The value writes and the recalculated writes run inside a single history step.
            AutomaticFillResult applied = AppServices.history.RunAsOneStep(() => SetCopiedValues(grid, store, values, cells));

            MainTableSeriesFillService.SelectFilledBlock(grid, request);

            return applied;
        }

        /// <summary>
        /// The values are written first so that copied formulas read the updated row when they
        /// recalculate.
        /// </summary>
        private static AutomaticFillResult SetCopiedValues(TableState grid, ModelsStore store, List<CellUpdate> values, List<AutomaticFillCell> cells)
        {
            // A cópia grava primeiro os valores, e só depois as fórmulas copiadas recalculam os destinos.
            AppServices.SetTableValues(values);

            AutomaticFillResult result = Calculate(grid, store, cells);

            // Unlike Evaluate, every calculated result is written here, even when it equals the
            // current value.
            AppServices.SetTableValues(result.Updates);

            return result;
        }

        /// <summary>
        /// The copied formula keeps the sample's column key because sample and target share the
        /// same column index.
        /// </summary>
        private static void CopyCell(TableState grid, ModelsStore store, int sampleRow, int targetRow, int column,
            List<CellUpdate> values, List<CellFormula> formulas, List<AutomaticFillCell> cells)
        {
            CellFormula sample = Get(grid, store.GetByIndex(sampleRow), column);

            // Amostra sem fórmula copia só o valor: a célula de destino não é promovida a fórmula.
            if (sample == null)
            {
                values.Add(new CellUpdate(targetRow, column, GridRenderer.GetCellValue(grid, store, sampleRow, column)));
                return;
            }

            // O arquivo do destino é a chave da fórmula copiada.
            formulas.Add(CreateValidated(GetFileKey(store.GetByIndex(targetRow)), sample.Column, sample.Formula));
            cells.Add(CreateCell(grid, store, targetRow, column, sample.Formula));
        }

        /// <summary>
        /// Returns null when the model or key is null, or when no error is stored for that cell.
        /// </summary>
        internal static string GetError(SWModelsData model, string columnKey)
        {
            Dictionary<string, string> errors;

            if (model == null || columnKey == null || !Errors.TryGetValue(model, out errors))
                return null;

            string error;

            return errors.TryGetValue(columnKey, out error) ? error : null;
        }

        /// <summary>
        /// A null or empty error removes the entry; anything else replaces it. The dictionary
        /// ignores key case, like every other key lookup.
        /// </summary>
        internal static void SetError(SWModelsData model, string columnKey, string error)
        {
            if (model == null || columnKey == null)
                return;

            Dictionary<string, string> errors = Errors.GetValue(model,
                key => new Dictionary<string, string>(KeyComparer));

            if (string.IsNullOrEmpty(error))
                errors.Remove(columnKey);
            else
                errors[columnKey] = error;
        }
    }
}
