/*
 * Holds a drawing path with a status string and a message.
 */
namespace ralroto.Models.Drawings
{
    internal sealed class DrawingOpenItemResult
    {
        public string DrawingPath { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
