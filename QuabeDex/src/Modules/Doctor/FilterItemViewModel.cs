/*
 * Pairs a numeric id with a display title for a filter choice built from a hospital, a speciality,
 * a weekday or raw values. For weekdays, Id is the DayOfWeek number and Title is the culture's day
 * name, e.g. Monday gives 1.
 */
using System;
using System.Globalization;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;

namespace QuabeDex.Modules.Doctor
{
    public class FilterItemViewModel
    {
        public FilterItemViewModel(long id, string title)
        {
            Id = id;
            Title = title;
        }

        public FilterItemViewModel(Hospital hospital)
        {
            Id = hospital.Id;
            Title = hospital.Title;
        }

        public FilterItemViewModel(Speciality speciality)
        {
            Id = speciality.Id;
            Title = speciality.Title;
        }

        public FilterItemViewModel(DayOfWeek dayOfWeek, CultureInfo cultureInfo)
        {
            Id = (int)dayOfWeek;
            Title = cultureInfo.DateTimeFormat.GetDayName(dayOfWeek);
        }

        public long Id { get; }
        public string Title { get; }
    }
}
