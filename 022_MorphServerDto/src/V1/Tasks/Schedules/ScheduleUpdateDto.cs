/*
 * A single flat input shape covering the schedule variants. It repeats their fields once each.
 * Numeric fields are nullable, so an unset field differs from zero. Date is a real DateTime rather
 * than the formatted string used by OnceScheduleDto. No JSON attributes are applied, so member
 * names are used as written.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public class ScheduleUpdateDto
    {
        public string ScheduleType { get; set; }

        public DateTime? Date { get; set; }

        public int? Hour { get; set; }

        public int? Minute { get; set; }

        public string ScheduleBy { get; set; }

        public int? Interval { get; set; }

        public int? HourEnd { get; set; }

        public int? HourStart { get; set; }

        public int? MinuteEnd { get; set; }

        public int? MinuteStart { get; set; }

        /// <summary>
        /// The collections default to empty, matching the output schedule shapes.
        /// </summary>
        public List<string> DaysOfWeek { get; set; } = new List<string>();

        public int[] DaysOfMonth { get; set; } = new int[0];

        public int[] Weeks { get; set; } = new int[0];
    }
}
