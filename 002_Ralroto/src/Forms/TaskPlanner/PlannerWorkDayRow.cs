/*
 * Edits one weekday's working hours in the planner settings dialog as a working flag plus up to
 * four interval rows holding raw start and end text. Changes are announced through the base row's
 * Notify, so bound visibility properties follow the flag and the interval count. Validate passes
 * the texts to WorkIntervalParser, puts each per-interval error back on its row and turns the
 * first failure into one message; ClearValidation undoes that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class PlannerWorkDayRow : PlannerSettingsRowBase
    {
        /// <summary>
        /// A day that gains its first interval from an empty list starts with these hours.
        /// </summary>
        private static readonly TimeSpan DefaultStart=TimeSpan.FromHours(9);
        private static readonly TimeSpan DefaultEnd=TimeSpan.FromHours(18);

        private bool isWorking;
        private string errorText="";

        public ObservableCollection<PlannerWorkIntervalRow> Intervals { get; }=new ObservableCollection<PlannerWorkIntervalRow>();

        public PlannerWorkDayRow(DayOfWeek day,IEnumerable<TaskPlannerWorkInterval> intervals)
        {
            Day=day;

            foreach(TaskPlannerWorkInterval interval in intervals ?? Enumerable.Empty<TaskPlannerWorkInterval>())
                Intervals.Add(new PlannerWorkIntervalRow(WorkIntervalParser.FormatTime(interval.Start),WorkIntervalParser.FormatTime(interval.End)));

            // A day counts as working only when it was loaded with at least one interval, so a
            // null or empty list makes it a day off.
            isWorking=Intervals.Count>0;
            // Every add, remove or clear re-evaluates AddVisibility, which depends on the count.
            Intervals.CollectionChanged+=(sender,e) => Notify("AddVisibility");
        }

        public DayOfWeek Day { get; }

        public string DayName
        {
            get
            {
                string text=CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(Day);
                // Upper-cases only the first character under the current culture; an empty name is
                // returned as is, so text[0] is never read on it.
                return text.Length==0 ? text : char.ToUpper(text[0],CultureInfo.CurrentCulture)+text.Substring(1);
            }
        }

        public bool IsWorking
        {
            get { return isWorking; }
            set
            {
                isWorking=value;
                // Turning the day on with no intervals adds the default one. Turning it off keeps
                // the intervals, and Validate then ignores them.
                if(value && Intervals.Count==0)
                    AddInterval();
                Notify("IsWorking","IntervalsVisibility","DayOffVisibility");
            }
        }

        public Visibility IntervalsVisibility => isWorking ? Visibility.Visible : Visibility.Collapsed;

        public Visibility DayOffVisibility => isWorking ? Visibility.Collapsed : Visibility.Visible;

        public Visibility AddVisibility => Intervals.Count<4 ? Visibility.Visible : Visibility.Collapsed;

        public string ErrorText => errorText;

        public Visibility ErrorVisibility => errorText.Length>0 ? Visibility.Visible : Visibility.Collapsed;

        public string DayOffText => TaskPlannerText.Get("PlannerSettingsDialog.DayOffText","Day off");
        public string AddToolTip => TaskPlannerText.Get("PlannerSettingsDialog.AddIntervalToolTip","Add an interval (for example, after a break)");

        public string WorkingDayAutomationName => TaskPlannerText.Format("PlannerSettingsDialog.WorkingDayAutomationName","{0}, working day",DayName);

        public void AddInterval()
        {
            if(Intervals.Count>=4)
                return;

            // Only the first interval gets the default hours; later ones start blank, e.g. a
            // second interval after a break.
            Intervals.Add(Intervals.Count==0
                ? new PlannerWorkIntervalRow(WorkIntervalParser.FormatTime(DefaultStart),WorkIntervalParser.FormatTime(DefaultEnd))
                : new PlannerWorkIntervalRow("",""));
        }

        public void RemoveInterval(PlannerWorkIntervalRow interval)
        {
            Intervals.Remove(interval);
            // Removing the last interval switches the day off through the IsWorking setter, which
            // also refreshes the visibility properties.
            if(Intervals.Count==0)
                IsWorking=false;
        }

        public void CopyFrom(PlannerWorkDayRow source)
        {
            Intervals.Clear();
            foreach(PlannerWorkIntervalRow interval in source.Intervals)
                Intervals.Add(new PlannerWorkIntervalRow(interval.StartText,interval.EndText));
            IsWorking=source.IsWorking;
        }

        public List<(string Start,string End)> GetTexts()
        {
            return Intervals.Select(interval => (interval.StartText,interval.EndText)).ToList();
        }

        public WorkDayValidation Validate()
        {
            // A day off skips parsing and gets an empty validation, so text left in hidden
            // intervals is never checked.
            WorkDayValidation result=isWorking ? WorkIntervalParser.ValidateDay(GetTexts()) : new WorkDayValidation();

            for(int i=0;i<Intervals.Count;i++)
                Intervals[i].SetError(isWorking && i<result.Errors.Count ? result.Errors[i] : WorkIntervalError.None);

            errorText=isWorking ? GetErrorText(result) : "";
            Notify("ErrorText","ErrorVisibility");
            return result;
        }

        public void ClearValidation()
        {
            foreach(PlannerWorkIntervalRow interval in Intervals)
                interval.SetError(WorkIntervalError.None);
            errorText="";
            Notify("ErrorText","ErrorVisibility");
        }

        private static string GetErrorText(WorkDayValidation result)
        {
            if(result.DayError==WorkDayError.NoIntervals)
                return TaskPlannerText.Get("PlannerSettingsDialog.NoIntervalsError","Add at least one interval or mark the day as a day off.");
            if(result.DayError==WorkDayError.TooManyIntervals)
                return TaskPlannerText.Get("PlannerSettingsDialog.TooManyIntervalsError","A day can have up to 4 intervals.");

            // After the day-level checks, the first interval error that is not None picks the
            // message. Any error other than the two named here is reported as a time format
            // problem.
            switch(result.Errors.FirstOrDefault(item => item!=WorkIntervalError.None))
            {
                case WorkIntervalError.StartNotBeforeEnd:
                    return TaskPlannerText.Get("PlannerSettingsDialog.StartAfterEndError","Each interval must end after it starts.");
                case WorkIntervalError.OverlapsPrevious:
                    return TaskPlannerText.Get("PlannerSettingsDialog.OverlapError","Intervals must go in time order and must not overlap.");
                case WorkIntervalError.None:
                    return "";
                default:
                    return TaskPlannerText.Get("PlannerSettingsDialog.TimeFormatError","Enter time as HH:mm, from 00:00 to 24:00.");
            }
        }
    }
}
