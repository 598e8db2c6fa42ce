/*
 * Tests desktop tool calls end to end. Call builds each request as an execute message, runs it
 * through AutomationJson as a received line would be, and serializes and reparses each reply
 * before the asserts read it. The cases cover the file-system tool's allowed-folder rule, copy and
 * delete, SolidWorks tools with no SolidWorks running, a tool name outside the catalog, and the
 * bundled RAL palette. Each instance owns a temporary folder and saves the
 * assistant_require_confirmation setting, which the file tests turn off and Dispose puts back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ralroto.Properties;
using ralroto.Services.Automation;
using Xunit;

namespace Ralroto.Tests.Automation
{
    // Each call is the desktop automation host's "execute" request, handed to one DesktopAutomationSession,
    // which runs it on its owner's thread: here a WinForms control on the test's thread, whose messages
    // are pumped while a call waits (the main window is WPF, not run here). The session's confirmation
    // dialog is WPF too: calls that ask for one run with the user's full access on.
    public sealed class DesktopToolCallTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-tools-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Settings.Default is shared by the whole process, so the value read here is written back
        /// in Dispose.
        /// </summary>
        private readonly bool requireConfirmation = Settings.Default.assistant_require_confirmation;

        public DesktopToolCallTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Settings.Default.assistant_require_confirmation = requireConfirmation;
            Directory.Delete(folder, true);
        }

        // One session for the calls, closed afterwards, as the host keeps one per connection.
        private static List<Dictionary<string, object>> Call(params (string Name, Dictionary<string, object> Arguments)[] calls)
        {
            var replies = new List<Dictionary<string, object>>();
            using (var owner = new Control())
            {
                // Reading Handle forces the control's window to be created; without a handle the
                // control cannot marshal work onto this thread.
                _ = owner.Handle;
                var session = new DesktopAutomationSession(owner);
                foreach (var call in calls)
                {
                    // The request is serialized and parsed again, so the session gets the same
                    // dictionary types that a received line gives.
                    var line = AutomationJson.Serialize(new Dictionary<string, object> { { "operation", "execute" }, { "name", call.Name }, { "arguments", call.Arguments } });
                    // StartAsync is pumped rather than blocked on, because the session's work runs
                    // on this thread and needs its messages processed to go on.
                    var reply = AutomationJson.Parse(AutomationJson.Serialize(Pump(session.StartAsync(AutomationJson.Parse(line), CancellationToken.None))));
                    // A call that outlasts its first answer comes back pending; it is polled by
                    // operation id every 100 ms until another status arrives.
                    while ((string)reply["status"] == "pending")
                    {
                        Pump(Task.Delay(100));
                        string id = (string)((Dictionary<string, object>)reply["operation"])["operation_id"];
                        reply = AutomationJson.Parse(AutomationJson.Serialize(session.GetOperationResult(id, false)));
                    }
                    replies.Add(reply);
                }
                // The session is closed while the owner control still exists; the using block
                // disposes the owner only afterwards.
                Pump(session.CloseAsync());
            }
            return replies;
        }

        private static void Pump(Task task)
        {
            while (!task.IsCompleted) Application.DoEvents();
            task.GetAwaiter().GetResult();
        }

        private static T Pump<T>(Task<T> task)
        {
            Pump((Task)task);
            return task.Result;
        }

        private static Dictionary<string, object> Args(params object[] pairs)
        {
            var result = new Dictionary<string, object>();
            // Pairs alternate name and value; an odd count throws at pairs[index + 1].
            for (int index = 0; index < pairs.Length; index += 2) result[(string)pairs[index]] = pairs[index + 1];
            return result;
        }

        private static string Error(Dictionary<string, object> reply)
        {
            return (string)((Dictionary<string, object>)reply["error"])["message"];
        }

        [Fact]
        public void WindowsFileToolListsAndDeletesInTheFolderTheUserAllowed()
        {
            Settings.Default.assistant_require_confirmation = false;
            string file = Path.Combine(folder, "part.txt");
            File.WriteAllText(file, "x");

            // The folder is allowed with select_folder before list and delete, all in one session,
            // because each Call starts a new session and the last test shows a list refused
            // without it.
            var replies = Call(("desktop_windows_file_system", Args("action", "select_folder", "path", folder)),
                ("desktop_windows_file_system", Args("action", "list", "path", folder)),
                ("desktop_windows_file_system", Args("action", "delete", "paths", new object[] { file }, "permanent", true)));
            Dictionary<string, object> selected = replies[0], listed = replies[1], deleted = replies[2];

            Assert.Equal("completed", selected["status"]);
            Assert.Equal("completed", listed["status"]);
            // The listing holds exactly the one file written above, as an entry dictionary that
            // carries its name.
            var entry = (Dictionary<string, object>)Assert.Single((object[])((Dictionary<string, object>)listed["result"])["entries"]);
            Assert.Equal("part.txt", entry["name"]);
            // After the permanent delete the file no longer exists at its path.
            Assert.Equal("completed", deleted["status"]);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FileToolKeepsTheDestinationFileWhenCopyingOverItFails()
        {
            Settings.Default.assistant_require_confirmation = false;
            string source = Path.Combine(folder, "part.txt"), copies = Path.Combine(folder, "copies");
            Directory.CreateDirectory(copies);
            File.WriteAllText(source, "new");
            File.WriteAllText(Path.Combine(copies, "part.txt"), "old");

            Dictionary<string, object> copied;
            // The source is held open by another program, so it cannot be read.
            using (new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.None))
                copied = Call(("desktop_windows_file_system", Args("action", "select_folder", "path", folder)),
                    ("desktop_windows_file_system", Args("action", "copy", "paths", new object[] { source }, "destination_folder", copies, "overwrite", true)))[1];

            // A source that cannot be read is skipped and counted rather than failing the call,
            // and the destination keeps its old content instead of being overwritten.
            Assert.Equal("completed", copied["status"]);
            // Convert.ToInt32 accepts whatever numeric type the JSON parser gives for the count.
            Assert.Equal(1, Convert.ToInt32(((Dictionary<string, object>)copied["result"])["skipped_count"]));
            Assert.Equal("old", File.ReadAllText(Path.Combine(copies, "part.txt")));
        }

        [Fact]
        public void SolidWorksToolAnswersWithItsErrorWhenNoneRuns()
        {
            // The tool takes no arguments. Without SolidWorks running, the call ends as failed
            // with a non-empty message instead of throwing.
            var reply = Call(("desktop_solidworks_get_version", null))[0];

            Assert.Equal("failed", reply["status"]);
            Assert.NotEmpty(Error(reply));
        }

        [Fact]
        public void FilePropertiesToolTakesASummaryListWithoutAConfiguration()
        {
            var reply = Call(("desktop_solidworks_manage_file_properties", Args("action", "list", "target", "summary")))[0];

            // The request is valid and reaches SolidWorks, which does not run here.
            Assert.Equal("[FILEPROP-001] SolidWorks is not running.", Error(reply));
        }

        [Fact]
        public void ToolOutsideTheCatalogIsRefused()
        {
            // An unknown tool name gets a failed reply with a fixed message, not an exception.
            var reply = Call(("desktop_windows_format_disk", Args("drive", "C")))[0];

            Assert.Equal("failed", reply["status"]);
            Assert.Equal("Tool is not supported by this desktop.", Error(reply));
        }

        [Fact]
        public void RalColorToolAnswersTheBundledColourAndTheErrorOfAnUnknownCode()
        {
            // RAL 3020 resolves from the bundled palette to a name and a hex value; RAL 3999 is
            // not in the palette and fails with RALCOLOR-001.
            var replies = Call(("desktop_ralroto_resolve_ral_color", Args("code", "RAL 3020")),
                ("desktop_ralroto_resolve_ral_color", Args("code", "RAL 3999")));
            Dictionary<string, object> known = replies[0], unknown = replies[1];

            Assert.Equal("completed", known["status"]);
            var colour = (Dictionary<string, object>)known["result"];
            Assert.Equal("Traffic red", colour["name"]);
            Assert.Equal("#CC0605", colour["hex"]);
            Assert.Equal("failed", unknown["status"]);
            Assert.Equal("[RALCOLOR-001] RAL 3999 is not present in the bundled ral_classic palette.", Error(unknown));
        }

        [Fact]
        public void FileToolRefusesPathsOutsideTheAllowedFolders()
        {
            // With no select_folder earlier in the same session, even the test's own folder is
            // refused, and the message points to select_folder.
            var reply = Call(("desktop_windows_file_system", Args("action", "list", "path", folder)))[0];

            Assert.Equal("failed", reply["status"]);
            Assert.Contains("select_folder", Error(reply));
        }
    }
}
