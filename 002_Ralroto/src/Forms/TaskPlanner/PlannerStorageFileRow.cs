/*
 * Shows one stored attachment as a row, pairing its name and formatted size with details and
 * delete-button text supplied by the caller. A null attachment is rejected in the constructor, and
 * null texts become empty strings.
 */
using System;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class PlannerStorageFileRow
    {
        public PlannerStorageFileRow(TaskPlannerAttachment attachment,string detailsText,string deleteText)
        {
            Attachment=attachment ?? throw new ArgumentNullException(nameof(attachment));
            DetailsText=detailsText ?? "";
            DeleteText=deleteText ?? "";
        }

        public TaskPlannerAttachment Attachment { get; }
        public string Name => Attachment.Name ?? "";
        public string SizeText => MessageAttachmentRules.FormatSize(Attachment.SizeBytes);
        public string DetailsText { get; }
        public string DeleteText { get; }
        /// <summary>
        /// Empty parts are dropped, so a file with no details is announced as just its name and
        /// size.
        /// </summary>
        public string AutomationName => string.Join(", ",new[] { Name,SizeText,DetailsText }.Where(text => text.Length>0));
    }
}
