// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Declares part of SolidWorks' TableAnnotation interface for reading and editing drawing
    /// tables. As in the interop, indexed properties appear as get_ and set_ methods such as
    /// get_Text2 and set_RowHidden. The real interface has more members, and this one holds no
    /// rows, columns or text, so every result comes from the implementing object.
    /// </summary>
    public interface TableAnnotation
    {
        string get_Text(int row, int column);
        int Type { get; }
        string Title { get; set; }
        bool TitleVisible { get; set; }
        int RowCount { get; }
        int ColumnCount { get; }
        int TotalRowCount { get; }
        int TotalColumnCount { get; }
        bool Anchored { get; set; }
        int AnchorType { get; set; }
        int BorderLineWeight { get; set; }
        int GridLineWeight { get; set; }
        bool StopAutoSplitting { get; set; }
        int TextHorizontalJustification { get; set; }
        int TextVerticalJustification { get; set; }
        int UpperCase { get; set; }
        Annotation GetAnnotation();
        int GetHeaderCount();
        int GetHeaderStyle();
        bool SetHeader(int style, int count);
        int GetSplitInformation(ref int index, ref int count, ref int rangeStart, ref int rangeEnd);
        string GetColumnTitle(int index);
        string GetColumnTitle2(int index, bool includeHidden);
        bool SetColumnTitle2(int index, string title, bool includeHidden);
        int GetColumnType2(int index, bool includeHidden);
        double GetColumnWidth(int index);
        bool SetColumnWidth(int index, double width, int behavior);
        double GetRowHeight(int index);
        bool SetRowHeight(int index, double height, int behavior);
        bool SetLockColumnWidth(int index, bool locked);
        bool SetLockRowHeight(int index, bool locked);
        bool InsertRow(int position, int index);
        bool InsertColumn2(int position, int index, string title, int widthStyle);
        bool DeleteRow2(int index, bool includeHidden);
        bool DeleteColumn2(int index, bool includeHidden);
        bool MoveRow(int source, int position, int destination);
        bool MoveColumn(int source, int position, int destination);
        bool MergeCells(int row, int column, int rowEnd, int columnEnd);
        bool UnmergeCells(int row, int column);
        bool IsCellTextEditable(int row, int column);
        string get_Text2(int row, int column, bool includeHidden);
        void set_Text2(int row, int column, bool includeHidden, string text);
        string get_DisplayedText(int row, int column);
        string get_DisplayedText2(int row, int column, bool includeHidden);
        bool SetCellEquation(int row, int column, bool includeHidden, string equation);
        bool get_RowHidden(int index);
        void set_RowHidden(int index, bool hidden);
        bool get_ColumnHidden(int index);
        void set_ColumnHidden(int index, bool hidden);
        int get_CellTextHorizontalJustification(int row, int column);
        void set_CellTextHorizontalJustification(int row, int column, int justification);
        int get_CellTextVerticalJustification(int row, int column);
        void set_CellTextVerticalJustification(int row, int column, int justification);
        TextFormat GetTextFormat();
        bool GetUseDocTextFormat();
        bool SetTextFormat(bool useDoc, TextFormat format);
        TextFormat GetCellTextFormat(int row, int column);
        bool GetCellUseDocTextFormat(int row, int column);
        bool SetCellTextFormat(int row, int column, bool useDoc, TextFormat format);
        bool SaveAsTemplate(string path);
    }
}
