/*
 * Lets the user pick an interval from a combo box of preset durations or type a custom one. The
 * constructor fills the combo box with items showing a localized, human-readable form of each
 * preset and records each item's TimeSpan in a map, which the Timespan property uses to look up
 * the selected item. Typed text is parsed only by Validate, which stores the result for Timespan
 * to return. Callers therefore need to call Validate before reading Timespan for a custom entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for TimespanSelector.xaml
    /// </summary>
    public partial class TimespanSelector : UserControl
    {
        private TimeSpan m_CustomSpan;
        /// <summary>
        /// Keyed by the ComboBoxItem objects themselves, so lookups match the selected item by
        /// reference, not by its displayed text.
        /// </summary>
        private Dictionary<object, TimeSpan> m_SpanMap = new Dictionary<object, TimeSpan>();

        public TimespanSelector()
        {
            InitializeComponent();

            // Preset intervals run from ten minutes to twelve hours; the first one, ten minutes,
            // is also what Validate falls back to on bad input.
            TimeSpan[] spans = new TimeSpan[]{
                new TimeSpan(0, 10, 0),
                new TimeSpan(0, 15, 0),
                new TimeSpan(0, 20, 0),
                new TimeSpan(0, 30, 0),
                new TimeSpan(1, 00, 0),
                new TimeSpan(2, 00, 0),
                new TimeSpan(6, 00, 0),
                new TimeSpan(12, 00, 0),
            };

            TimeSpan span;
            ComboBoxItem item;
            for (int i = 0; i < spans.Length; i++)
            {
                span = spans[i];
                item = new ComboBoxItem();
                item.Content = _span_tostring_human(span);
                m_SpanMap.Add(item, span);
                this.ComboBox.Items.Add(item);
            }
        }

        /// <summary>
        /// Returns the mapped preset when one is selected. Otherwise it returns the custom span
        /// from the last successful Validate, which is TimeSpan.Zero if Validate has never
        /// succeeded.
        /// </summary>
        public TimeSpan Timespan
        {
            get
            {
                if (ComboBox.SelectedItem != null && m_SpanMap.ContainsKey(ComboBox.SelectedItem))
                {
                    return m_SpanMap[ComboBox.SelectedItem];
                }
                else
                {
                    return m_CustomSpan;
                }
            }
        }

        public bool Validate()
        {
            if (ComboBox.SelectedItem != null && m_SpanMap.ContainsKey(ComboBox.SelectedItem))
            {
                return true;
            }

            string custom = ComboBox.Text;
            // Text without a colon is read as minutes: "45" becomes "0:45", which TryParse reads
            // as 45 minutes.
            if (!custom.Contains(":"))
            {
                custom = "0:" + custom;
            }
            TimeSpan span;
            bool parsed = TimeSpan.TryParse(custom, out span);
            // The accepted range is ten minutes to 23:59:59. Anything outside it, or anything
            // unparsable, resets the selection to the first preset and returns false, leaving
            // m_CustomSpan unchanged.
            if (!parsed || span > new TimeSpan(23, 59, 59) || span < new TimeSpan(0, 10, 0))
            {
                ComboBox.SelectedItem = ComboBox.Items[0];
                return false;
            }
            m_CustomSpan = span;
            return true;
        }

        /// <summary>
        /// Builds text such as "1 hour", "10 minutes" or "1 hour 30 minutes" from the Hours,
        /// Minutes and Seconds components, so whole days are dropped. Unit words come from
        /// application resources, with English fallbacks when a resource is absent.
        /// </summary>
        private string _span_tostring_human(TimeSpan span)
        {
            string strSecond = System.Windows.Application.Current.TryFindResource("Text.Second") as string;
            string strSeconds = System.Windows.Application.Current.TryFindResource("Text.Seconds") as string;
            string strMinute = System.Windows.Application.Current.TryFindResource("Text.Minute") as string;
            string strMinutes = System.Windows.Application.Current.TryFindResource("Text.Minutes") as string;
            string strHour = System.Windows.Application.Current.TryFindResource("Text.Hour") as string;
            string strHours = System.Windows.Application.Current.TryFindResource("Text.Hours") as string;

            if (strSecond == null) strSecond = "second";
            if (strSeconds == null) strSeconds = "seconds";
            if (strMinute == null) strMinute = "minute";
            if (strMinutes == null) strMinutes = "minutes";
            if (strHour == null) strHour = "hour";
            if (strHours == null) strHours = "hours";

            strSecond = " " + strSecond;
            strSeconds = " " + strSeconds;
            strMinute = " " + strMinute;
            strMinutes = " " + strMinutes;
            strHour = " " + strHour;
            strHours = " " + strHours;

            StringBuilder sb = new StringBuilder();
            if (span.Hours > 0)
            {
                sb.Append(span.Hours);
                sb.Append(span.Hours > 1 ? strHours : strHour);
            }
            if (span.Minutes > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(span.Minutes);
                sb.Append(span.Minutes > 1 ? strMinutes : strMinute);
            }
            // When hours or minutes were written, seconds are appended only if nonzero. When
            // neither was written, seconds are always written, so a zero span gives "0 second",
            // because the plural form needs a count above 1.
            if (sb.Length > 0)
            {
                if (span.Seconds > 0)
                {
                    sb.Append(" ");
                    sb.Append(span.Seconds);
                    sb.Append(span.Seconds > 1 ? strSeconds : strSecond);
                }
            }
            else
            {
                sb.Append(span.Seconds);
                sb.Append(span.Seconds > 1 ? strSeconds : strSecond);
            }

            return sb.ToString();
        }
    }
}
