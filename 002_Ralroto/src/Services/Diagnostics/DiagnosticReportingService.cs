/*
 * Accepts diagnostic events from the app and sends them to the backend without blocking callers,
 * falling back to the disk queue. ReportAsync checks the enabled setting and a ten-minute
 * duplicate filter. SendOrQueueAsync then serializes and posts the event, queueing it only when
 * the failure is retryable. Exception helpers build events through DiagnosticEventFactory and
 * either send them or only queue them. StartPendingUpload runs FlushPendingAsync one at a time,
 * guarded by isFlushing, and failures are logged through Trace, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Diagnostics;
using DiagnosticEventData = ralroto.Models.Diagnostics.DiagnosticEvent;

namespace ralroto.Services.Diagnostics
{
    /// <summary>
    /// Central non-blocking entry point for diagnostic events.
    /// </summary>
    internal sealed class DiagnosticReportingService
    {
        private static readonly DiagnosticReportingService current = new DiagnosticReportingService();
        private static readonly TimeSpan DuplicateWindow = TimeSpan.FromMinutes(10d);

        private readonly DiagnosticEventApiClient apiClient;
        private readonly DiagnosticEventQueueService queueService;
        private readonly DiagnosticEventSerializer serializer;
        private readonly Func<bool> isEnabled;
        /// <summary>
        /// Maps EventType:fingerprint keys to the last time that key was let through; guarded by
        /// recentFingerprintsLock.
        /// </summary>
        private readonly Dictionary<string, DateTime> recentFingerprints =
            new Dictionary<string, DateTime>(StringComparer.Ordinal);
        private readonly object recentFingerprintsLock = new object();

        /// <summary>
        /// 1 while a flush runs and 0 otherwise; changed only through Interlocked.
        /// </summary>
        private int isFlushing;

        public DiagnosticReportingService()
            : this(
                new DiagnosticEventApiClient(),
                new DiagnosticEventQueueService(),
                new DiagnosticEventSerializer(),
                GetConfiguredEnabledState)
        {
        }

        internal DiagnosticReportingService(
            DiagnosticEventApiClient apiClient,
            DiagnosticEventQueueService queueService,
            DiagnosticEventSerializer serializer,
            Func<bool> isEnabled)
        {
            this.apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            this.queueService = queueService ?? throw new ArgumentNullException(nameof(queueService));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.isEnabled = isEnabled ?? throw new ArgumentNullException(nameof(isEnabled));
        }

        public static DiagnosticReportingService Current
        {
            get { return current; }
        }

        public void ReportInBackground(DiagnosticEventData diagnosticEvent)
        {
            // The task is discarded; SendOrQueueAsync catches its own exceptions, so no failure is
            // left unobserved.
            _ = ReportAsync(diagnosticEvent);
        }

        internal Task ReportAsync(DiagnosticEventData diagnosticEvent)
        {
            // Both checks run synchronously on the caller's thread before any network work starts.
            if (!GetIsEnabled() || IsRecentDuplicate(diagnosticEvent))
            {
                return Task.CompletedTask;
            }

            return SendOrQueueAsync(diagnosticEvent);
        }

        public void ReportExceptionInBackground(Exception exception, string eventType, string origin)
        {
            TryCreateAndReportException(exception, eventType, origin, false, false);
        }

        public void QueueExceptionForNextStart(
            Exception exception,
            string eventType,
            string origin,
            bool isTerminating = false)
        {
            // Serializes the event and writes it to disk synchronously with no network call, so it
            // is stored when this returns and is uploaded by a later StartPendingUpload.
            TryCreateAndReportException(exception, eventType, origin, isTerminating, true);
        }

        public void StartPendingUpload()
        {
            if (!GetIsEnabled())
            {
                return;
            }

            // Only the caller that changes isFlushing from 0 to 1 starts a flush;
            // FlushPendingAsync resets it in its finally block.
            if (Interlocked.CompareExchange(ref isFlushing, 1, 0) != 0)
            {
                return;
            }

            _ = FlushPendingAsync();
        }

        private async Task SendOrQueueAsync(DiagnosticEventData diagnosticEvent)
        {
            try
            {
                string json = serializer.Serialize(diagnosticEvent);
                DiagnosticSendResult result = await apiClient.SendJsonAsync(
                    json,
                    CancellationToken.None)
                    .ConfigureAwait(false);

                // Non-retryable failures are dropped rather than queued.
                if (!result.IsSuccessful && result.IsRetryable)
                {
                    queueService.TryEnqueue(json, diagnosticEvent.EventId);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGREPORT-001] Could not report diagnostic event: " + exception.GetType().Name + ".");
            }
        }

        private void TryCreateAndReportException(
            Exception exception,
            string eventType,
            string origin,
            bool isTerminating,
            bool queueOnly)
        {
            if (!GetIsEnabled())
            {
                return;
            }

            try
            {
                DiagnosticEventData diagnosticEvent = DiagnosticEventFactory.CreateExceptionEvent(
                    exception,
                    eventType,
                    origin,
                    isTerminating);

                if (queueOnly)
                {
                    QueueEvent(diagnosticEvent);
                    return;
                }

                ReportInBackground(diagnosticEvent);
            }
            catch (Exception diagnosticException)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGREPORT-002] Could not create exception report: " + diagnosticException.GetType().Name + ".");
            }
        }

        private void QueueEvent(DiagnosticEventData diagnosticEvent)
        {
            string json = serializer.Serialize(diagnosticEvent);
            queueService.TryEnqueue(json, diagnosticEvent.EventId);
        }

        internal async Task FlushPendingAsync()
        {
            try
            {
                string[] pendingFiles = queueService.GetPendingFiles();
                foreach (string filePath in pendingFiles)
                {
                    // Unreadable, empty or oversized files are deleted so they are not tried
                    // again.
                    if (!queueService.TryRead(filePath, out string json))
                    {
                        queueService.Delete(filePath);
                        continue;
                    }

                    DiagnosticSendResult result = await apiClient.SendJsonAsync(
                        json,
                        CancellationToken.None)
                        .ConfigureAwait(false);

                    // A retryable failure stops the loop and keeps this file and all later ones
                    // for the next flush. Success and non-retryable failures both delete the file.
                    if (!result.IsSuccessful && result.IsRetryable)
                    {
                        break;
                    }

                    queueService.Delete(filePath);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGREPORT-003] Could not flush diagnostic queue: " + exception.GetType().Name + ".");
            }
            finally
            {
                Interlocked.Exchange(ref isFlushing, 0);
            }
        }

        private bool GetIsEnabled()
        {
            try
            {
                // A setting that throws is treated as disabled.
                return isEnabled();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGREPORT-004] Could not read diagnostic setting: " + exception.GetType().Name + ".");
                return false;
            }
        }

        private bool IsRecentDuplicate(DiagnosticEventData diagnosticEvent)
        {
            string fingerprint = GetFingerprint(diagnosticEvent);
            if (fingerprint.Length == 0)
            {
                return false;
            }

            string key = diagnosticEvent.EventType + ":" + fingerprint;
            DateTime now = DateTime.UtcNow;

            lock (recentFingerprintsLock)
            {
                // Limits memory by forgetting all fingerprints at 500 entries, so an event seen
                // just before the reset can be sent again at once.
                if (recentFingerprints.Count >= 500)
                {
                    recentFingerprints.Clear();
                }

                // A repeat inside ten minutes is suppressed without updating the stored time, so
                // the window counts from the last event let through. A key seen at minute 0 is
                // dropped at minute 5 and sent again at minute 10.
                if (recentFingerprints.TryGetValue(key, out DateTime previousSeenAt)
                    && now - previousSeenAt < DuplicateWindow)
                {
                    return true;
                }

                recentFingerprints[key] = now;
                return false;
            }
        }

        /// <summary>
        /// Uses the event's fingerprint value, else stack_fingerprint. Events with neither, and a
        /// null event, get an empty fingerprint and are never treated as duplicates.
        /// </summary>
        private static string GetFingerprint(DiagnosticEventData diagnosticEvent)
        {
            if (diagnosticEvent == null)
            {
                return string.Empty;
            }

            if (diagnosticEvent.Data.TryGetValue("fingerprint", out object value)
                || diagnosticEvent.Data.TryGetValue("stack_fingerprint", out value))
            {
                return Convert.ToString(value) ?? string.Empty;
            }

            return string.Empty;
        }

        private static bool GetConfiguredEnabledState()
        {
            return Properties.Settings.Default.diagnostic_reporting_enabled;
        }
    }
}
