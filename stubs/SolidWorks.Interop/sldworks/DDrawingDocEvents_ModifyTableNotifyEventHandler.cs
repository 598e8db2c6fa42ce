// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public delegate int DDrawingDocEvents_ModifyTableNotifyEventHandler(TableAnnotation TableAnnotation, int TableType, int Reason, int RowInfo, int ColumnInfo, string DataInfo);
}
