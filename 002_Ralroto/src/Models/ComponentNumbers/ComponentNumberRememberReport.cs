/*
 * Accumulates the outcome of one remember run: created records, skipped entries, error texts,
 * ralroto ids by path, and a written-id count. IsCancelled and Errors decide success.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberRememberReport
    {
        public List<ComponentNumberRecord> Created { get; private set; }
        public List<ComponentNumberSkipped> Skipped { get; private set; }
        public List<string> Errors { get; private set; }
        public Dictionary<string, string> RalrotoIdsByPath { get; private set; }

        public int WrittenRalrotoIdCount { get; set; }

        public bool IsCancelled { get; set; }

        public bool IsSuccessful
        {
            // Skipped numbers do not affect success. Only cancellation or at least one error makes
            // a run unsuccessful.
            get { return !IsCancelled && Errors.Count == 0; }
        }

        public ComponentNumberRememberReport()
        {
            Created = new List<ComponentNumberRecord>();
            Skipped = new List<ComponentNumberSkipped>();
            Errors = new List<string>();
            // Path keys compare case-insensitively, so "C:\Parts\A" and "c:\parts\a" hit the same
            // entry.
            RalrotoIdsByPath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
