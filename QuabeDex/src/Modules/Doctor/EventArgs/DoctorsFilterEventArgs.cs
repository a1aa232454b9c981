/*
 * Carries filter choices from filter items to the doctor list as nullable ids. A null item gives a
 * null id, and the day id is a DayOfWeek number.
 */
namespace QuabeDex.Modules.Doctor.EventArgs
{
    public class DoctorsFilterEventArgs : System.EventArgs
    {
        public DoctorsFilterEventArgs(FilterItemViewModel selectedSpeciality,
            FilterItemViewModel selectedHospital, 
            FilterItemViewModel selectedScheduleDay)
        {
            SelectedSpecialityId = (int?)selectedSpeciality?.Id;
            SelectedHospitalId = (int?)selectedHospital?.Id;
            SelectedScheduleDay = (int?)selectedScheduleDay?.Id;
        }

        public int? SelectedSpecialityId { get; }
        public int? SelectedHospitalId { get; }
        public int? SelectedScheduleDay { get; }
    }
}
