/*
 * Holds the files picked for one chat message after they pass pre-upload checks. A plan starts
 * valid and empty. Reject marks it invalid, records the reason and drops every file, then returns
 * the same instance so a check can end with a single return statement.
 */
using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    /// <summary>Planned chat attachments before files are uploaded.</summary>
    internal sealed class ChatFileAttachmentPlan
    {
        public ChatFileAttachmentPlan()
        {
            Files = new List<ChatPlannedAttachment>();
            ErrorMessage = "";
            IsValid = true;
        }

        public bool IsValid { get; private set; }
        public string ErrorMessage { get; private set; }
        public List<ChatPlannedAttachment> Files { get; private set; }

        public long TotalSizeBytes
        {
            get
            {
                // Recomputed on every read from the current list; an empty or rejected plan gives
                // 0.
                long total = 0;
                foreach (ChatPlannedAttachment plannedFile in Files)
                {
                    total += plannedFile.SizeBytes;
                }
                return total;
            }
        }

        public List<string> GetPaths()
        {
            List<string> paths = new List<string>();
            foreach (ChatPlannedAttachment plannedFile in Files)
            {
                // Paths are returned in the order the files were added.
                paths.Add(plannedFile.Path);
            }
            return paths;
        }

        public ChatFileAttachmentPlan Reject(string errorMessage)
        {
            IsValid = false;
            ErrorMessage = errorMessage;
            // Clearing the list means a rejected plan never hands out files or a non-zero total
            // size.
            Files.Clear();
            return this;
        }
    }

    /// <summary>One file that has passed the pre-upload checks.</summary>
    internal sealed class ChatPlannedAttachment
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public long SizeBytes { get; set; }
    }
}
