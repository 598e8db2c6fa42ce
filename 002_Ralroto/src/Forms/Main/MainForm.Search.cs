/*
 * Connects the search bar to the main grid. Opening the search commits any edit and shows matches
 * at once. Queries, navigation and closing are forwarded to the search handlers. Any grid change
 * while the bar is open schedules one deferred refresh, guarded by searchRefreshPending, which
 * recomputes the matches and updates the bar's match position.
 */
using System;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Models.Tables;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void InitializeMainSearch()
        {
            // The grid's Changed event is subscribed for the form's whole life.
            // ScheduleSearchRefresh ignores changes while the bar is closed.
            MainSearchBar.QueryChanged += (sender, e) => ShowSearchMatches();
            MainSearchBar.NavigationRequested += (sender, e) => NavigateSearch(e.Forward);
            MainSearchBar.Closed += (sender, e) => ClearSearch();
            dataGridView_main.Changed += (sender, e) => ScheduleSearchRefresh();
        }

        private bool TryHandleFindShortcut(Key key, ModifierKeys modifiers)
        {
            if (key != Key.F || modifiers != ModifierKeys.Control)
                return false;

            OpenSearch();
            return true;
        }

        private void OpenSearchFromMenu(object sender, EventArgs e)
        {
            OpenSearch();
        }

        private void OpenSearch()
        {
            // The open edit is committed first, so the search sees the latest cell text.
            dataGridView_main.EndEdit();
            MainSearchBar.Open();
            ShowSearchMatches();
        }

        // Coalesced onto the dispatcher so a burst of table changes refreshes the highlight once.
        private void ScheduleSearchRefresh()
        {
            if (searchRefreshPending || IsClosed || !MainSearchBar.IsOpen)
                return;
            searchRefreshPending = true;
            Dispatcher.BeginInvoke(new Action(RefreshSearchHighlight),
                System.Windows.Threading.DispatcherPriority.DataBind);
        }

        private void RefreshSearchHighlight()
        {
            // The flag is cleared first, so a change made during this refresh can schedule another
            // one.
            searchRefreshPending = false;
            if (IsClosed || !MainSearchBar.IsOpen)
                return;
            TableSearchResult<TableCell> result = RefreshSearch();
            // The position is looked up from lastFoundCell in the fresh result, so the counter
            // follows the same cell after the table changes.
            MainSearchBar.SetMatchPosition(result.IndexOf(lastFoundCell), result.Count);
        }
    }
}
