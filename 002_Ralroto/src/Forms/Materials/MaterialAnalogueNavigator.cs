/*
 * Keeps a back-stack of list states so that a jump from a material to one of its web analogues can
 * be undone. OpenAnalogue saves the current state and returns the state to show next, GoBack pops
 * the latest saved state, and Previous peeks at it without removing it. MaterialListState is the
 * immutable snapshot both sides exchange: query, filter key, purpose code and selected item.
 */
using System.Collections.Generic;
using ralroto.Models.Materials;
using ralroto.Services.Materials;

namespace ralroto.Forms.Materials
{
    // История перехода по аналогам, а не WPF-обратная навигация.
    internal sealed class MaterialAnalogueNavigator
    {
        /// <summary>
        /// Last in, first out, so chained analogue jumps are undone in reverse order.
        /// </summary>
        private readonly Stack<MaterialListState> history = new Stack<MaterialListState>();

        public MaterialListState Previous
        {
            get { return history.Count == 0 ? null : history.Peek(); }
        }

        public MaterialListState OpenAnalogue(MaterialListState current,
            MaterialSearchItem target, bool isTargetVisible)
        {
            // Only web items can be analogue targets; on rejection nothing is pushed, so the
            // history stays as it was and the caller gets null.
            if (current == null || target == null || !target.IsWeb)
                return null;

            // Pushed before either branch, so GoBack can revert both the visible and the hidden
            // case.
            history.Push(current);
            if (isTargetVisible)
                return new MaterialListState(current.Query, current.FilterKey,
                    current.PurposeCode, target);

            // Аналог может быть вне текущего фильтра. Ищем его по имени в расширенном фильтре
            // и выделяем выбранный вариант материала, чтобы аналог не исчезал из списка.
            var filter = current.FilterKey == MaterialLibraryFilter.WebKey ? MaterialLibraryFilter.WebKey
                : MaterialLibraryFilter.AllKey;
            // Hidden target: the query becomes its base name and the purpose code is cleared; a
            // WebKey filter is kept, any other filter widens to AllKey.
            return new MaterialListState(
                SolidWorksMaterialImportService.GetBaseName(target.WebMaterial), filter, "", target);
        }

        public MaterialListState GoBack()
        {
            return history.Count == 0 ? null : history.Pop();
        }
    }

    internal sealed class MaterialListState
    {
        public MaterialListState(string query, string filterKey,
            string purposeCode, MaterialSearchItem item)
        {
            // Nulls become empty strings or AllKey, so readers never need null checks.
            Query = query ?? "";
            FilterKey = filterKey ?? MaterialLibraryFilter.AllKey;
            PurposeCode = purposeCode ?? "";
            Item = item;
        }

        public string Query { get; }
        public string FilterKey { get; }
        public string PurposeCode { get; }
        public MaterialSearchItem Item { get; }

        public string ItemName
        {
            get
            {
                // With no item the query text is used; a web item gives its base name, a local one
                // its material name or an empty string.
                return Item == null ? Query :
                    (Item.IsWeb ? SolidWorksMaterialImportService.GetBaseName(Item.WebMaterial)
                    : (Item.Material?.Name ?? ""));
            }
        }
    }
}
