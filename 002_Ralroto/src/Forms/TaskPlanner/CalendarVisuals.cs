/*
 * Supplies the calendar views with shared brushes, small WPF element builders and culture-aware
 * text for cards, absences, day cells, drag ghosts and time badges. A task card's fill and accent
 * come from the project color that TaskBranchRules returns for the task; a null color selects
 * fixed fallback brushes. Absence brushes are built once per known kind in three dictionaries, and
 * NormalizeKind sends every unknown or null kind to "day_off" before any lookup. Tooltip and
 * automation texts are built as lists of lines, with empty entries dropped, then joined with
 * newlines. The class has no instance state: every static field is built once when the type
 * initializes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    internal static class CalendarVisuals
    {
        /// <summary>Every calendar card's fill and stripe come from its own
        /// branch; a branchless task has no project color</summary>
        public static string GetProjectColor(TaskPlannerTask task)
        {
            // Callers compare the result only against null: null means the task gets the fixed
            // fallback brushes instead of a color-derived one.
            return TaskBranchRules.GetProjectColor(task);
        }
        /// <summary>
        /// These brushes are created once and shared by every element the class builds, so one
        /// instance backs many visuals at the same time.
        /// </summary>
        public static readonly Brush WhiteBrush = TaskPlannerBrushes.CreateFrozenBrush("#FFFFFF");
        public static readonly Brush PanelBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#D8DEE4");
        public static readonly Brush GridLineBrush = TaskPlannerBrushes.CreateFrozenBrush("#E4E7EC");
        public static readonly Brush TitleTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#101828");
        public static readonly Brush MainTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#172033");
        public static readonly Brush SecondaryTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#667085");
        public static readonly Brush AccentBrush = TaskPlannerBrushes.CreateFrozenBrush("#2563EB");
        public static readonly Brush AccentDarkBrush = TaskPlannerBrushes.CreateFrozenBrush("#1D4ED8");
        public static readonly Brush SelectionBrush = TaskPlannerBrushes.CreateFrozenBrush("#2563EB", 0.12);
        public static readonly Brush TodayBrush = TaskPlannerBrushes.CreateFrozenBrush("#EFF6FF");
        public static readonly Brush NowLineBrush = TaskPlannerBrushes.CreateFrozenBrush("#DC2626");
        public static readonly Brush NonWorkingBrush = TaskPlannerBrushes.CreateFrozenBrush("#F1F5F9");
        public static readonly Brush NonWorkingTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#64748B");
        public static readonly Brush OtherMonthTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#94A3B8");
        public static readonly Brush DayOffLabelBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#64748B");
        public static readonly Brush DayOffLabelTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#475569");
        public static readonly Brush DayOffNumberBrush = TaskPlannerBrushes.CreateFrozenBrush("#B91C1C");
        public static readonly Brush NoProjectFillBrush = TaskPlannerBrushes.CreateFrozenBrush("#DBEAFE");
        public static readonly Brush UnassignedBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#CBD5E1");
        public static readonly Brush TrackBrush = TaskPlannerBrushes.CreateFrozenBrush("#EEF2F6");
        public static readonly Brush PausedBackgroundBrush = TaskPlannerBrushes.CreateFrozenBrush("#F1F5F9");
        public static readonly Brush PausedTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#64748B");
        public static readonly Brush WarningBackgroundBrush = TaskPlannerBrushes.CreateFrozenBrush("#FEF3C7");
        public static readonly Brush WarningBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#FDE68A");
        public static readonly Brush WarningTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#92400E");
        public static readonly Brush OvertimeBrush = TaskPlannerBrushes.CreateFrozenBrush("#EA580C");
        public static readonly Brush OvertimeTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#C2410C");
        public static readonly Brush OvertimeBackgroundBrush = TaskPlannerBrushes.CreateFrozenBrush("#FFF7ED");
        /// <summary>
        /// A task with a project color gets a new brush on each call, built with an extra 0.15
        /// argument; branchless tasks all share NoProjectFillBrush.
        /// </summary>
        public static Brush CreateTaskFill(TaskPlannerTask task)
        {
            string projectColor = GetProjectColor(task);
            return projectColor == null
                ? NoProjectFillBrush
                : TaskPlannerBrushes.CreateFrozenBrush(projectColor, 0.15);
        }
        /// <summary>
        /// The accent uses the same project color as the fill but the one-argument overload;
        /// branchless tasks fall back to AccentBrush.
        /// </summary>
        public static Brush CreateTaskAccent(TaskPlannerTask task)
        {
            string projectColor = GetProjectColor(task);
            return projectColor == null ? AccentBrush : TaskPlannerBrushes.CreateFrozenBrush(projectColor);
        }
        /// <summary>
        /// Five entries, indexed 0 to 4; entry 0 is null, so level 0 gets no brush at all. A level
        /// outside 0–4 makes the indexer throw, so callers must clamp it first.
        /// </summary>
        public static readonly IReadOnlyList<Brush> LoadLevelBrushes = new SolidColorBrush[]
        {
            null,
            TaskPlannerBrushes.CreateFrozenBrush("#DBEAFE"),
            TaskPlannerBrushes.CreateFrozenBrush("#93C5FD"),
            TaskPlannerBrushes.CreateFrozenBrush("#3B82F6"),
            TaskPlannerBrushes.CreateFrozenBrush("#1D4ED8")
        };
        /// <summary>
        /// This list must stay above the three dictionaries below, because static initializers run
        /// in text order; declared later, it would still be null when ToDictionary runs. Its order
        /// also sets the order of the legend.
        /// </summary>
        public static readonly IReadOnlyList<string> AbsenceKinds = new string[]
        {
            "vacation",
            "sick_leave",
            "day_off"
        };
        /// <summary>
        /// All three dictionaries have exactly the keys in AbsenceKinds, so any kind that has
        /// passed through NormalizeKind can be looked up without a KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Brush> AbsenceHatches = AbsenceKinds.ToDictionary(
            kind => kind,
            kind => TaskPlannerBrushes.CreateHatchBrush(
                TaskPlannerPalette.GetAbsenceFill(kind),
                TaskPlannerPalette.GetAbsenceStroke(kind)));
        private static readonly Dictionary<string, Brush> AbsenceFills = AbsenceKinds.ToDictionary(
            kind => kind,
            kind => (Brush)TaskPlannerBrushes.CreateFrozenBrush(TaskPlannerPalette.GetAbsenceFill(kind)));
        private static readonly Dictionary<string, Brush> AbsenceStrokes = AbsenceKinds.ToDictionary(
            kind => kind,
            kind => (Brush)TaskPlannerBrushes.CreateFrozenBrush(TaskPlannerPalette.GetAbsenceStroke(kind)));

        /// <summary>
        /// The match is exact and case-sensitive: "vacation" is kept, but "Vacation", "holiday" and
        /// null all become "day_off".
        /// </summary>
        private static string NormalizeKind(string kind)
        {
            return AbsenceKinds.Contains(kind) ? kind : "day_off";
        }

        public static Brush GetAbsenceHatch(string kind)
        {
            return AbsenceHatches[NormalizeKind(kind)];
        }

        public static Brush GetAbsenceFill(string kind)
        {
            return AbsenceFills[NormalizeKind(kind)];
        }

        public static Brush GetAbsenceStroke(string kind)
        {
            return AbsenceStrokes[NormalizeKind(kind)];
        }

        /// <summary>
        /// Today takes priority over the non-working shade. Only the date part is compared with the
        /// local DateTime.Today, so any time of day on today's date matches.
        /// </summary>
        public static Brush GetDayBackground(DateTime day, bool isNonWorking)
        {
            if (day.Date == DateTime.Today)
            {
                return TodayBrush;
            }

            return isNonWorking ? NonWorkingBrush : WhiteBrush;
        }

        /// <summary>Actions inside a Button do not select the card</summary>
        public static bool IsInsideButton(DependencyObject source, DependencyObject container)
        {
            // The walk stops before the container itself, so a Button that is the container does
            // not count. If the container is not an ancestor of source, the walk goes on up to the
            // root.
            for (DependencyObject element = source;
                 element != null && element != container;
                 element = GetParent(element))
            {
                if (element is ButtonBase)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// VisualTreeHelper.GetParent accepts only Visual and Visual3D. Content elements such as a
        /// Run inside a TextBlock, which can be the source of a click, have to be climbed through
        /// the logical tree.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            bool inVisualTree = element is Visual || element is System.Windows.Media.Media3D.Visual3D;
            return inVisualTree
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// Disabled items show their deny hint as a tooltip.
        /// </summary>
        public static MenuItem CreateMenuItem(string text, bool isEnabled, string deniedHint, Action action)
        {
            MenuItem item = new MenuItem();
            // WPF reads a single underscore in a header as an access-key marker, so each one is
            // doubled to show it literally: "Save_as" is stored as "Save__as" and shown as
            // "Save_as". A null text gives an empty header.
            item.Header = (text ?? "").Replace("_", "__");
            item.IsEnabled = isEnabled;
            if (!isEnabled && !string.IsNullOrEmpty(deniedHint))
            {
                // WPF shows no tooltip on a disabled element by default, so ShowOnDisabled is
                // required for the hint to appear.
                ToolTipService.SetShowOnDisabled(item, true);
                item.ToolTip = deniedHint;
            }
            if (action != null)
            {
                // The handler ignores its sender and event arguments. A null action leaves the
                // item with no Click handler.
                item.Click += (sender, e) => action();
            }
            return item;
        }

        /// <summary>
        /// The avatar is a square Grid of the given size with its layers stacked. A null member is
        /// drawn as an empty dashed ring, the marker for an unassigned task.
        /// </summary>
        public static FrameworkElement CreateAvatar(TaskPlannerMember member, double size)
        {
            Grid avatar = new Grid();
            avatar.Width = size;
            avatar.Height = size;
            avatar.VerticalAlignment = VerticalAlignment.Center;

            if (member == null)
            {
                avatar.Children.Add(new Ellipse
                {
                    Stroke = UnassignedBorderBrush,
                    StrokeThickness = 1.5,
                    StrokeDashArray = new DoubleCollection { 2, 2 }
                });
                return avatar;
            }

            avatar.Children.Add(new Ellipse
            {
                Fill = TaskPlannerBrushes.CreateFrozenBrush(member.Color)
            });

            avatar.Children.Add(new TextBlock
            {
                Text = member.Initials ?? "",
                Foreground = WhiteBrush,
                FontSize = Math.Max(8, Math.Round(size * 0.42)),
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });

            return avatar;
        }

        /// <summary>
        /// A null absence or kind draws with the "day_off" brushes. The band has a hatched
        /// background inside a stroke-colored border, and ClipToBounds keeps the label chip inside
        /// the rounded edge.
        /// </summary>
        public static Border CreateAbsenceBand(TaskPlannerVacation absence, string label)
        {
            string kind = absence == null ? null : absence.Kind;
            Border band = new Border
            {
                Background = GetAbsenceHatch(kind),
                BorderBrush = GetAbsenceStroke(kind),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                ClipToBounds = true
            };
            // With no label only the bare band is returned, which is how CreateAbsenceBand
            // produces the small legend swatches.
            if (string.IsNullOrEmpty(label))
            {
                return band;
            }

            // The label sits on a chip of solid absence fill, so the text is drawn over a plain
            // color and not over the hatch.
            band.Child = new Border
            {
                Background = GetAbsenceFill(kind),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(4, 0, 4, 0),
                Margin = new Thickness(2, 1, 2, 1),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Child = CreateText(label, 11, MainTextBrush, FontWeights.Normal)
            };
            return band;
        }

        public static StackPanel CreateAbsenceLegend()
        {
            StackPanel legend = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Each kind adds two children in turn: a 14×14 swatch, then the kind's localized name.
            foreach (string kind in AbsenceKinds)
            {
                // This vacation object exists only to carry the kind into CreateAbsenceBand.
                Border swatch = CreateAbsenceBand(new TaskPlannerVacation { Kind = kind }, null);
                swatch.Width = 14;
                swatch.Height = 14;
                swatch.Margin = new Thickness(10, 0, 4, 0);
                legend.Children.Add(swatch);
                legend.Children.Add(CreateText(TaskPlannerText.GetEnumText("AbsenceKind", kind), 12, SecondaryTextBrush, FontWeights.Normal));
            }
            return legend;
        }

        public static Button CreateItemButton(UIElement content, string automationName, object toolTip)
        {
            Button button = new Button
            {
                Content = content,
                ToolTip = toolTip
            };
            // A resource reference is resolved by key from the resources in scope at run time and
            // follows later changes to that resource.
            button.SetResourceReference(FrameworkElement.StyleProperty, "CalendarItemButtonStyle");
            // A null automation name becomes an empty string. The tooltip then stays open for
            // 30000 ms, that is 30 seconds.
            AutomationProperties.SetName(button, automationName ?? "");
            ToolTipService.SetShowDuration(button, 30000);
            return button;
        }

        public static TextBlock CreateText(string text, double size, Brush brush, FontWeight weight)
        {
            // Every text is trimmed with an ellipsis by default. Callers that must never cut a
            // number, such as the time badge and the running timers, set TextTrimming back to
            // None.
            return new TextBlock
            {
                Text = text ?? "",
                FontSize = size,
                Foreground = brush,
                FontWeight = weight,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// The day number, doubled up as today's marker: an accent pill
        /// behind a white number.
        /// </summary>
        public static FrameworkElement CreateDayNumber(string text, bool isToday, Brush foreground, double fontSize)
        {
            // Today's number is white and semi-bold so it shows on the accent pill. Other days use
            // the caller's foreground at normal weight, with no pill.
            TextBlock number = CreateText(
                text,
                fontSize,
                isToday ? WhiteBrush : foreground,
                isToday ? FontWeights.SemiBold : FontWeights.Normal);
            if (!isToday)
            {
                return number;
            }

            number.HorizontalAlignment = HorizontalAlignment.Center;
            // With fontSize 12 the height is round(19.2) = 19, and the corner radius of 12 is more
            // than half of that, so the ends are fully round. MinWidth 19 keeps a one-digit number
            // a circle, while two digits widen it through the padding.
            return new Border
            {
                Background = AccentBrush,
                CornerRadius = new CornerRadius(fontSize),
                MinWidth = Math.Round(fontSize * 1.6),
                Height = Math.Round(fontSize * 1.6),
                Padding = new Thickness(4, 0, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Child = number
            };
        }

        public static Grid CreateDragGhost(string when, string title, VerticalAlignment textAlignment)
        {
            // IsHitTestVisible is false so the ghost never catches the pointer; mouse and drop
            // events reach the elements underneath it.
            Grid ghost = new Grid { IsHitTestVisible = false };
            ghost.Children.Add(new Rectangle
            {
                Fill = SelectionBrush,
                Stroke = AccentBrush,
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4, 3 },
                RadiusX = 4,
                RadiusY = 4
            });

            // Without a when text the ghost is only the dashed outline, and the title is ignored.
            if (string.IsNullOrEmpty(when))
            {
                return ghost;
            }

            TextBlock text = CreateText("", 11, MainTextBrush, FontWeights.Normal);
            // The when part is semi-bold in the dark accent; the title, if there is one, follows
            // after " · " in the block's normal style.
            text.Inlines.Add(new System.Windows.Documents.Run(when) { Foreground = AccentDarkBrush, FontWeight = FontWeights.SemiBold });
            if (!string.IsNullOrEmpty(title))
            {
                text.Inlines.Add(new System.Windows.Documents.Run(" · " + title));
            }
            text.Margin = new Thickness(6, 2, 4, 2);
            text.VerticalAlignment = textAlignment;
            ghost.Children.Add(text);
            return ghost;
        }

        /// <summary>
        /// Logged time with a clock icon, followed by a plain running dot and
        /// the elapsed time when a timer runs.
        /// </summary>
        public static FrameworkElement CreateTimeBadge(int loggedMinutes, TextBlock runningText, double fontSize)
        {
            // Returns null when there is nothing to show, so callers must check for null before
            // adding the badge.
            if (loggedMinutes <= 0 && runningText == null)
            {
                return null;
            }

            StackPanel badge = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The clock icon and the logged text appear only for a positive number of minutes;
            // zero or less shows only the running part.
            if (loggedMinutes > 0)
            {
                badge.Children.Add(new System.Windows.Shapes.Path
                {
                    Data = ClockGeometry,
                    Width = 12,
                    Height = 12,
                    Stroke = SecondaryTextBrush,
                    StrokeThickness = 1.2,
                    Margin = new Thickness(0, 0, 3, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                TextBlock loggedText = CreateText(TaskPlannerText.FormatDuration(loggedMinutes), fontSize, SecondaryTextBrush, FontWeights.Normal);
                // Trimming is turned off so the duration is never cut to an ellipsis.
                loggedText.TextTrimming = TextTrimming.None;
                badge.Children.Add(loggedText);
            }
            if (runningText != null)
            {
                FrameworkElement dot = CreateRunningDot();
                // The 6-unit left gap is added only when a logged part comes before the dot.
                dot.Margin = new Thickness(loggedMinutes > 0 ? 6 : 0, 0, 3, 0);
                badge.Children.Add(dot);
                badge.Children.Add(runningText);
            }
            return badge;
        }

        /// <summary>
        /// The dot uses NowLineBrush, the same brush as the current-time line.
        /// </summary>
        public static FrameworkElement CreateRunningDot()
        {
            return new Ellipse
            {
                Width = 7,
                Height = 7,
                Fill = NowLineBrush,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>A quick reminder of why a grey day is off</summary>
        public static Border CreateDayOffLabel(TaskPlannerWorkDay day)
        {
            // The label is also set as the tooltip, because CreateText may cut it off with an
            // ellipsis.
            string label = GetDayOffText(day);
            return new Border
            {
                Background = WhiteBrush,
                BorderBrush = DayOffLabelBorderBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(4, 0, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                ToolTip = label,
                Child = CreateText(label, 11, DayOffLabelTextBrush, FontWeights.Normal)
            };
        }

        public static string GetDayOffText(TaskPlannerWorkDay day)
        {
            // A null day or a blank note gives the localized generic day-off name. Otherwise the
            // trimmed note is put into the day-off format.
            string type = TaskPlannerText.GetEnumText("WorkDayKind", "day_off");
            return day == null || string.IsNullOrWhiteSpace(day.Note)
                ? type
                : TaskPlannerText.Format("Calendar.DayOffNoteFormat", "Day off: {0}", day.Note.Trim());
        }

        public static string Capitalize(string text)
        {
            // null gives "", and "" stays "". Otherwise only the first char is uppercased with the
            // current culture and the rest is left as it is: "monday" becomes "Monday".
            return string.IsNullOrEmpty(text)
                ? text ?? ""
                : CultureInfo.CurrentCulture.TextInfo.ToUpper(text[0]) + text.Substring(1);
        }

        static private Geometry CreateFrozenGeometry(string data)
        {
            // Freezing makes the geometry read-only, so this single static instance can be shared
            // by every Path that uses it.
            Geometry geometry = Geometry.Parse(data);
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Parsed once and shared by every time badge, which draws it in a 12×12 Path.
        /// </summary>
        static private readonly Geometry ClockGeometry = CreateFrozenGeometry(
            "M6,1 A5,5 0 1 1 5.99,1 Z M6,3.5 V6 L8,7.4");

        public static string GetMemberName(TaskPlannerMember member)
        {
            // A null member shows the localized "Unassigned" text.
            return member == null ? TaskPlannerText.Get("Filter.Unassigned", "Unassigned") : member.DisplayName;
        }

        public static string FormatTime(DateTime time)
        {
            // "t" is the short-time pattern of the current culture.
            return time.ToString("t", CultureInfo.CurrentCulture);
        }

        public static string FormatDayMonth(DateTime date)
        {
            // "M" is the culture's month-and-day pattern, which has no year.
            return date.ToString("M", CultureInfo.CurrentCulture);
        }

        public static string FormatDate(DateTime date)
        {
            // The year is added after a space, in whichever order the culture places day and
            // month.
            return FormatDayMonth(date) + " " + date.Year.ToString(CultureInfo.CurrentCulture);
        }

        public static string FormatDateRange(DateTime start, DateTime end)
        {
            // Only dates are compared, so different times on the same day give a single date.
            // Within one year the start drops its year; across years both ends carry a year. The
            // order of start and end is not checked.
            if (start.Date == end.Date)
            {
                return FormatDate(start);
            }

            return (start.Year == end.Year ? FormatDayMonth(start) : FormatDate(start))
                + " – " + FormatDate(end);
        }

        /// <summary>Only branch identities the task does not already show
        /// are returned.</summary>
        public static List<string> GetBranchLines(TaskPlannerTask task)
        {
            List<string> lines = new List<string>();
            if (task == null)
            {
                return lines;
            }

            // The project line is skipped when the task is its own project, so a project does not
            // name itself, and also when the title is empty.
            if (task.ProjectId != null && task.ProjectId != task.Id
                && !string.IsNullOrEmpty(task.ProjectTitle))
            {
                lines.Add(TaskPlannerText.Format("Calendar.ProjectFormat", "Project: {0}", task.ProjectTitle));
            }
            // The parent line is skipped when the parent is the project, since the project line
            // already names it.
            if (task.ParentId != null && task.ParentId != task.ProjectId
                && !string.IsNullOrEmpty(task.ParentTitle))
            {
                lines.Add(TaskPlannerText.Format("Calendar.ParentFormat", "Parent: {0}", task.ParentTitle));
            }
            return lines;
        }

        /// <summary>
        /// A timed task reads as weekday, day and the local start–end window
        /// with its duration; an untimed task reads as a date or date range,
        /// and a date-less task as an empty text.
        /// </summary>
        public static string GetTaskWhenText(TaskPlannerTask task, TimeZoneInfo zone)
        {
            // A timed task's end is the local start plus its duration, so a 90-minute task
            // starting at 9:00 shows 9:00–10:30. A task that runs past midnight shows only the two
            // times, with no second date.
            if (CalendarLayout.IsTimed(task))
            {
                DateTime startLocal = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone);
                int minutes = CalendarLayout.GetDurationMinutes(task);
                return startLocal.ToString("ddd", CultureInfo.CurrentCulture)
                    + ", " + FormatDayMonth(startLocal)
                    + ", " + FormatTime(startLocal) + "–" + FormatTime(startLocal.AddMinutes(minutes))
                    + " · " + TaskPlannerText.FormatDuration(minutes);
            }
            // The null-conditional makes a null task, or an untimed task with no StartDate, give
            // "".
            if (task?.StartDate == null)
            {
                return "";
            }

            DateTime start = task.StartDate.Value;
            // A missing EndDate falls back to StartDate, which FormatDateRange shows as one date.
            DateTime end = (task.EndDate ?? task.StartDate).Value;
            return FormatDateRange(start, end);
        }

        public static string GetTaskToolTip(TaskPlannerTask task, string assigneeName, TimeZoneInfo zone)
        {
            // The task must not be null, since Title and IsDone are read directly. Empty lines,
            // such as a blank assignee or when text, are removed by the final Where.
            List<string> lines = new List<string>
            {
                task.Title ?? "",
                GetTaskWhenText(task, zone),
                assigneeName
            };
            lines.AddRange(GetBranchLines(task));
            if (task.IsDone)
            {
                lines.Add(TaskPlannerText.Get("Calendar.DoneTaskText", "This task is done"));
            }
            return string.Join(Environment.NewLine, lines.Where(line => !string.IsNullOrEmpty(line)));
        }

        public static string GetAbsenceText(TaskPlannerVacation absence, string memberName)
        {
            // The absence must not be null. A non-blank note is trimmed and added on its own line
            // under the formatted summary.
            string kind = TaskPlannerText.GetEnumText("AbsenceKind", absence.Kind);
            string text = TaskPlannerText.Format(
                "Calendar.AbsenceFormat",
                "{0} — {1}: {2}",
                memberName,
                kind,
                FormatDateRange(absence.StartDate, absence.EndDate));
            return string.IsNullOrWhiteSpace(absence.Note) ? text : text + Environment.NewLine + absence.Note.Trim();
        }

        public static List<string> GetTimeToolTipLines(int loggedMinutes, TaskPlannerActivity activity, TaskPlannerMember runner)
        {
            List<string> lines = new List<string>();
            if (loggedMinutes > 0)
            {
                lines.Add(TaskPlannerText.Format("Editor.LoggedFormat", "Logged: {0}", TaskPlannerText.FormatDuration(loggedMinutes)));
            }

            // With no activity only the logged line, if any, is returned; an empty list is
            // possible.
            if (activity == null)
            {
                return lines;
            }

            lines.Add(TaskPlannerText.Format("Board.RunningToolTip", "{0} is working on this now", GetRunnerName(runner)));
            // Unlike GetTaskWhenText, this converts the start with the ToLocal overload that takes
            // no zone, then formats it with the culture's "g" short date-and-time pattern.
            lines.Add(TaskPlannerText.Format("Team.StartedFormat", "Started: {0}", TaskPlannerSchedule.ToLocal(activity.StartedAt).ToString("g", CultureInfo.CurrentCulture)));
            return lines;
        }

        public static Button CreateRunningButton(CalendarRunningTask entry, TaskPlannerMember runner, UIElement content)
        {
            TaskPlannerTask task = entry.Task;
            // The tooltip lines are, in order: the title, the time lines, the branch lines and the
            // open hint. AppendLines drops any empty one, such as a missing title.
            List<string> lines = new List<string> { task.Title ?? "" };
            lines.AddRange(GetTimeToolTipLines(task.LoggedMinutes, entry.Activity, runner));
            lines.AddRange(GetBranchLines(task));
            lines.Add(TaskPlannerText.Get("Team.OpenTaskHint", "Click to open the task"));
            string automationName = TaskPlannerText.Format("Team.WorkingOnFormat", "{0} is working on {1}", GetRunnerName(runner), task.Title);
            return CreateItemButton(content, automationName, AppendLines(null, lines));
        }

        private static string GetRunnerName(TaskPlannerMember runner)
        {
            // A null runner, one no longer found among the members, is named with the localized
            // "Former member" text in both the running and the worked lines.
            return runner == null ? TaskPlannerText.Get("Calendar.FormerMember", "Former member") : runner.DisplayName;
        }

        public static string GetWorkedLine(CalendarWorkedTask entry, TaskPlannerMember worker)
        {
            // The entry's start and end are already local times, so they are formatted as they
            // are, with no zone conversion.
            return TaskPlannerText.Format("Calendar.WorkedFormat", "Worked: {0}, {1}–{2}", GetRunnerName(worker), FormatTime(entry.StartLocal), FormatTime(entry.EndLocal));
        }

        public static string AppendLines(string text, IEnumerable<string> lines)
        {
            // A null text and a null sequence both count as empty. Empty pieces are dropped before
            // the join, so AppendLines(null, ["B"]) gives "B" with no leading newline, and
            // AppendLines("A", ["", "B"]) gives "A", a newline, then "B".
            List<string> parts = new List<string> { text ?? "" };
            parts.AddRange((lines ?? Enumerable.Empty<string>()).Where(line => !string.IsNullOrEmpty(line)));
            return string.Join(Environment.NewLine, parts.Where(part => part.Length > 0));
        }
    }
}
