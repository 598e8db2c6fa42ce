/*
 * Tests AutomationOperationQueue, which runs one call at a time and lets a client poll or cancel
 * queued and running calls by operation id. Reply serializes each result and parses it back, so
 * the asserts see the JSON shape a client reads, with nested objects as dictionaries. In the first
 * test, with a 50 ms span, the initial result of a call that keeps running comes back as pending.
 * The last test shows the waiting line's limit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Automation;
using Xunit;

namespace Ralroto.Tests.Automation
{
    public sealed class AutomationOperationQueueTests
    {
        // The reply as the pipe hands it on: serialized, then read back as JSON.
        private static Dictionary<string, object> Reply(object result)
        {
            return AutomationJson.Parse(AutomationJson.Serialize(result));
        }

        private static Task<object> WaitForCancel(CancellationToken token)
        {
            // The delay never ends on its own. Once the token is cancelled, both the delay and the
            // continuation registered with the same token are cancelled, so the task returned here
            // ends as Canceled.
            return Task.Delay(Timeout.Infinite, token).ContinueWith<object>(task => { token.ThrowIfCancellationRequested(); return null; }, token);
        }

        [Fact]
        public async Task PendingCallIsPolledThenCancelled()
        {
            var queue = new AutomationOperationQueue(() => DateTime.UtcNow, TimeSpan.FromMilliseconds(50));
            AutomationOperation operation;
            // The call marks itself running through op.SetState, then waits only for cancellation,
            // so it stays active until TryCancel.
            Assert.True(queue.TryEnqueue((op, token) => { op.SetState("running"); return WaitForCancel(token); }, CancellationToken.None, out operation));

            // The pending reply carries the operation id that the later polls and the cancel use.
            var pending = Reply(await queue.GetInitialResultAsync(operation));
            Assert.Equal("pending", pending["status"]);
            string id = (string)((Dictionary<string, object>)pending["operation"])["operation_id"];

            object status;
            Assert.True(queue.TryGetResult(id, out status));
            Assert.Equal("running", ((Dictionary<string, object>)Reply(status)["operation"])["state"]);

            object cancelled;
            Assert.True(queue.TryCancel(id, out cancelled));
            // Waiting for Completion lets the cancellation finish, so the cancelled status is in
            // place before it is read.
            await operation.Completion;
            Assert.True(queue.TryGetResult(id, out status));
            var final = Reply(status);
            Assert.Equal("cancelled", final["status"]);
            Assert.StartsWith("[AUTOOP-002]", (string)((Dictionary<string, object>)final["error"])["message"]);
            // An id the queue never issued gives false and no result.
            Assert.False(queue.TryGetResult("unknown", out status));
        }

        [Fact]
        public async Task QueuedCallCancelledBeforeItStartsNeverRuns()
        {
            var queue = new AutomationOperationQueue(() => DateTime.UtcNow, TimeSpan.FromMilliseconds(10));
            var release = new TaskCompletionSource<object>();
            bool secondRan = false;
            AutomationOperation first, second;
            // The first call holds the queue until release is set, so the second stays queued
            // behind it.
            queue.TryEnqueue((op, token) => release.Task, CancellationToken.None, out first);
            queue.TryEnqueue((op, token) => { secondRan = true; return Task.FromResult<object>(null); }, CancellationToken.None, out second);

            var queued = (Dictionary<string, object>)Reply(second.GetResult())["operation"];
            Assert.Equal("queued", queued["state"]);
            // Position 1, with only the running first call ahead of it.
            Assert.Equal(1, queued["queue_position"]);

            object result;
            // Cancelling a call that has not started answers with AUTOOP-004, not the AUTOOP-002
            // of a running call, and the assert below shows its body never runs.
            queue.TryCancel(second.Id, out result);
            Assert.StartsWith("[AUTOOP-004]", (string)((Dictionary<string, object>)Reply(result)["error"])["message"]);
            release.SetResult(new { status = "completed" });
            Assert.Equal("completed", Reply(await queue.GetInitialResultAsync(first))["status"]);
            Assert.False(secondRan);
        }

        [Fact]
        public void OnlyFiveCallsWaitBehindTheRunningOne()
        {
            var queue = new AutomationOperationQueue();
            var never = new TaskCompletionSource<object>();
            AutomationOperation operation;
            // index runs from 0 to MaxWaitingOperations inclusive: one call that starts running
            // plus the waiting ones. With five waiting, six calls are accepted and the seventh is
            // refused.
            for (int index = 0; index <= AutomationOperationQueue.MaxWaitingOperations; index++)
            {
                Assert.True(queue.TryEnqueue((op, token) => never.Task, CancellationToken.None, out operation));
            }
            Assert.False(queue.TryEnqueue((op, token) => never.Task, CancellationToken.None, out operation));
        }
    }
}
