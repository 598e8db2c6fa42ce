/*
 * Plain data holders. The first is a material source with a label and a URL list, which the
 * constructor makes non-null. The second holds the paging numbers for a list.
 */
using System.Collections.Generic;

namespace ralroto.Models.Materials
{
    internal sealed class SolidWorksMaterialSource
    {
        public string Label { get; set; }
        public List<string> Urls { get; set; }

        public SolidWorksMaterialSource()
        {
            Urls = new List<string>();
        }
    }

    internal sealed class SolidWorksMaterialPagination
    {
        public int CurrentPage { get; set; }
        public int PerPage { get; set; }
        public int Total { get; set; }
        public int LastPage { get; set; }
    }
}
