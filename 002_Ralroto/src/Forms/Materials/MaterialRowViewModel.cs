/*
 * Adapts one MaterialSearchItem as a row on the main page, exposing display strings plus the web
 * item's standard and state choices. Setting SelectedStandard or SelectedState does not change the
 * item; the value is only forwarded to a callback supplied by the owner. Because every getter
 * reads Item, the row shows a change only once Item holds it and Refresh is raised, which notifies
 * all properties at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ralroto.Models.Materials;
using ralroto.Services.Materials;

namespace ralroto.Forms.Materials
{
    // Адаптер одного результата для основной страницы. Исходная модель MaterialSearchItem
    // остается в Item; здесь только отформатированные строки. Смена стандарта или состояния
    // передается окну, а обновление привязок выполняется вызовом Refresh.
    internal sealed class MaterialRowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Either callback may be null; the matching setter then ignores assignments.
        /// </summary>
        private readonly Action<MaterialRowViewModel, string> changeStandard;
        private readonly Action<MaterialRowViewModel, SolidWorksMaterialState> changeState;

        public MaterialRowViewModel(MaterialSearchItem item,
            Action<MaterialRowViewModel, string> changeStandard,
            Action<MaterialRowViewModel, SolidWorksMaterialState> changeState)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
            this.changeStandard = changeStandard;
            this.changeState = changeState;
        }

        public event PropertyChangedEventHandler PropertyChanged; // только для внешнего Refresh

        public MaterialSearchItem Item { get; }

        public string Name => IsWeb ? SolidWorksMaterialImportService.GetBaseName(Item.WebMaterial)
            : Item.Material.Name;
        public string CopyName => Item.Material.Name ?? "";
        // Для web-строк — группа и описание материала, для локальных — категория и описание.
        public string Details
        {
            get
            {
                // Blank parts are dropped before joining with " · "; for example category "Metals"
                // and an empty description give just "Metals".
                return string.Join(" · ", GetDetailTexts().Where(text => !string.IsNullOrWhiteSpace(text)));
            }
        }

        private IEnumerable<string> GetDetailTexts()
        {
            if (!IsWeb)
                return new[] { Item.Material.CategoryPath, Item.Material.Description };
            SolidWorksMaterial web = Item.WebMaterial;
            SolidWorksMaterialGroup group = web.Group;
            // Web rows show the group name, falling back to its default name (empty when there is
            // no group), then the description, falling back to the default description.
            return new[] { group == null ? "" : GetFirstText(group.Name, group.DefaultName),
                GetFirstText(web.Description, web.DefaultDescription) };
        }

        private static string GetFirstText(string first, string second)
        {
            // Unlike the analogue helper, takes two values and does not trim; a whitespace-only
            // first value falls through to the second, and a null second becomes empty.
            return string.IsNullOrWhiteSpace(first) ? second ?? "" : first;
        }

        public string SourceName => Item.SourceName ?? "";
        public bool IsWeb => Item.IsWeb;
        public bool IsLocal => Item.IsLocal;
        /// <summary>
        /// Missing whenever the item has no local copy, so a web row without a local match is both
        /// missing and creatable.
        /// </summary>
        public bool IsMissing => !Item.IsLocal;
        public bool CanCreate => Item.IsWeb && !Item.IsLocal;

        /// <summary>
        /// A null list is replaced by a new empty list on each read.
        /// </summary>
        public List<string> Standards => Item.WebStandards ?? new List<string>();
        public string SelectedStandard
        {
            get { return Item.WebStandard; }
            set
            {
                // Skips empty values, the already selected standard and a missing callback, so
                // rebinding the same value does not fire the callback.
                if (string.IsNullOrEmpty(value) || value == Item.WebStandard || changeStandard == null)
                    return;
                changeStandard(this, value);
            }
        }

        public List<SolidWorksMaterialState> States => Item.WebStates ?? new List<SolidWorksMaterialState>();
        /// <summary>
        /// A chooser is offered only for web rows with at least two states.
        /// </summary>
        public bool HasStateChoice => IsWeb && States.Count > 1;
        public SolidWorksMaterialState SelectedState
        {
            get { return Item.WebState; }
            set
            {
                // Compared by reference, so an equal but distinct state object still reaches the
                // callback.
                if (value == null || object.ReferenceEquals(value, Item.WebState)
                    || changeState == null)
                    return;
                changeState(this, value);
            }
        }

        public void Refresh()
        {
            // An empty property name tells bindings that every property changed, so they all
            // reread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
