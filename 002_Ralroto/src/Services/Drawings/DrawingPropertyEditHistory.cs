/*
 * Keeps a bounded undo stack of drawing property edits. SetEdit pushes an edit on the end and
 * TryGetLastEdit pops the newest one. Once the count passes 1000, the oldest edit is dropped.
 * DeleteEdits removes every entry that a caller-supplied predicate marks obsolete and keeps the
 * remaining entries in order.
 */
using System.Collections.Generic;
using ralroto.Forms.Drawings;

namespace ralroto.Services.Drawings
{
    internal sealed class DrawingPropertyEditHistory
    {
        public const int MaximumEntries = 1000;

        private readonly LinkedList<DrawingPropertyEdit> _entries = new LinkedList<DrawingPropertyEdit>();

        public int Count
        {
            get
            {
                return _entries.Count;
            }
        }

        public void SetEdit(DrawingPropertyEdit edit)
        {
            if (edit == null)
            {
                return;
            }

            _entries.AddLast(edit);

            // One removal per push is enough because each push adds exactly one entry. For
            // example, the 1001st edit evicts the first.
            if (_entries.Count > MaximumEntries)
            {
                _entries.RemoveFirst();
            }
        }

        public bool TryGetLastEdit(out DrawingPropertyEdit edit)
        {
            edit = null;

            if (_entries.Count == 0)
            {
                return false;
            }

            var node = _entries.Last;
            edit = node.Value;
            _entries.RemoveLast();

            return true;
        }

        public void ClearHistory()
        {
            _entries.Clear();
        }

        public void DeleteEdits(System.Func<DrawingPropertyEdit, bool> isObsolete)
        {
            if (isObsolete == null)
            {
                return;
            }

            var node = _entries.First;

            while (node != null)
            {
                // The next node is read before the removal because a removed LinkedList node no
                // longer links to its neighbours.
                var nextNode = node.Next;

                if (isObsolete(node.Value))
                {
                    _entries.Remove(node);
                }

                node = nextNode;
            }
        }
    }
}
