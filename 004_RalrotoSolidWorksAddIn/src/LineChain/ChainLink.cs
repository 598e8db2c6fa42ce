/*
 * Represents one entity in a line chain by its two endpoints. The line type is resolved lazily:
 * the callback runs only when LineType is first read, and its result is then reused. Every
 * endpoint test uses the tolerance the caller passes in.
 */
using System;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class ChainLink
    {
        private readonly Lazy<string> _lineType;

        public ChainLink(object entity, ChainPoint start, ChainPoint end, Func<string> getLineType)
        {
            Entity = entity;
            Start = start;
            End = end;
            _lineType = new Lazy<string>(getLineType);
        }

        public ChainLink(object entity, ChainPoint start, ChainPoint end, string lineType)
            : this(entity, start, end, () => lineType)
        {
        }

        public object Entity { get; }
        public ChainPoint Start { get; }
        public ChainPoint End { get; }
        public string LineType => _lineType.Value;

        public bool IsClosed(double tolerance) => Start.IsNear(End, tolerance);

        public bool Touches(ChainPoint point, double tolerance) =>
            Start.IsNear(point, tolerance) || End.IsNear(point, tolerance);

        /// <summary>
        /// Returns End when the point is near Start, otherwise Start, so a point near neither end
        /// also yields Start.
        /// </summary>
        public ChainPoint GetOtherEnd(ChainPoint point, double tolerance) =>
            Start.IsNear(point, tolerance) ? End : Start;
    }
}
