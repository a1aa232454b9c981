/*
 * Plain hospital id and name, both held as strings.
 */
namespace QuabeDex.Modules.Doctor.Models
{
    public class HospitalModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
