/*
 * Groups a doctor with a hospital id and a speciality id, each of which may be null, all set
 * together in the constructor.
 */
using QuabeDex.Data.Models.Doctors;

namespace QuabeDex.Data.Models.Appointments
{
    public class AppointmentDoctor
    {
        public AppointmentDoctor(Doctor doctor, int? hospitalId, int? specialityId)
        {
            Doctor = doctor;
            HospitalId = hospitalId;
            SpecialityId = specialityId;
        }

        public Doctor Doctor { get; set; }
        public int? HospitalId { get; set; }
        public int? SpecialityId { get; set; }
    }
}
