/*
 * Creates the elapsed-time TextBlocks for running activities and keeps each one paired with its
 * activity, so a periodic Update can rewrite just their texts. Create registers a block and fills
 * it right away. Update recomputes every registered block from the server and local times. Clear
 * empties the list and must be called whenever the rows are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Keeps the running-task TextBlocks and moves only their elapsed-time
    /// string instead of rebuilding the visual rows.
    /// </summary>
    internal sealed class RunningTimeTexts
    {
        /// <summary>
        /// The list holds every block created since the last Clear; without Clear, blocks that have
        /// left the screen would still be updated.
        /// </summary>
        private readonly List<ValueTuple<TextBlock, TaskPlannerActivity>> texts =
            new List<ValueTuple<TextBlock, TaskPlannerActivity>>();

        public TextBlock Create(
            TaskPlannerActivity activity,
            double fontSize,
            DateTimeOffset? serverTime,
            DateTimeOffset now)
        {
            TextBlock text = CalendarVisuals.CreateText(
                "", fontSize, CalendarVisuals.AccentDarkBrush, FontWeights.SemiBold);
            // Trimming is turned off so an elapsed time is never shown cut off.
            text.TextTrimming = System.Windows.TextTrimming.None;
            texts.Add(new ValueTuple<TextBlock, TaskPlannerActivity>(text, activity));
            // The text is set at once, so a new block never shows empty until the next Update.
            SetText(text, activity, serverTime, now);
            return text;
        }

        public void Clear()
        {
            texts.Clear();
        }

        public void Update(DateTimeOffset? serverTime, DateTimeOffset now)
        {
            foreach (ValueTuple<TextBlock, TaskPlannerActivity> item in texts)
            {
                TextBlock text = item.Item1;
                TaskPlannerActivity activity = item.Item2;
                SetText(text, activity, serverTime, now);
            }
        }

        private static void SetText(
            TextBlock text,
            TaskPlannerActivity activity,
            DateTimeOffset? serverTime,
            DateTimeOffset now)
        {
            // TeamLayout works out the counted minutes; the text uses whole minutes only, because
            // TimeSpan.FromMinutes receives an int.
            int minutes = TeamLayout.GetCountedMinutes(activity, serverTime, now);
            text.Text = TaskPlannerText.FormatElapsed(TimeSpan.FromMinutes(minutes));
        }
    }
}
