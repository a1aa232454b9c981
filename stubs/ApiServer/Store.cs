// Stands in for the clinic's REST API: the state behind stubs/ApiServer, kept in memory and seeded
// from seed.json beside it (hospitals, doctors and their weekly schedules, articles, vouchers, a demo
// account, ...). Users, patients, appointments, points, vouchers and inboxes change as the routes run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorvobex.AuthenticationService.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Data.Models.Inboxes;
using QuabeDex.Data.Models.Loyalties;

namespace ApiServer
{
    /// <summary>
    /// One registered user and what the server keeps for it. Patients[0] is the user's own record.
    /// </summary>
    public class Account
    {
        public User User;
        public string Password;
        public string ReferralCode;
        public bool Newsletter, LoggedInBefore, Unverified;
        public int Points, Collected;
        public List<Patient> Patients = new List<Patient>();
        public List<Appointment> Appointments = new List<Appointment>();
        public List<History> Histories = new List<History>();
        public List<Voucher> Vouchers = new List<Voucher>();
        public List<Inbox> Inbox = new List<Inbox>();
        public List<string> PushTokens = new List<string>();
        public HashSet<long> CheckIns = new HashSet<long>();
    }

    public class Store
    {
        /// <summary>
        /// Links and pictures are written with this mark; each answer replaces it with the address the
        /// request came to, so they point back at this server.
        /// </summary>
        public const string Base = "{base}";

        public readonly JObject Seed;
        public readonly List<Account> Accounts = new List<Account>();
        public readonly Dictionary<string, Account> Tokens = new Dictionary<string, Account>();
        public readonly List<JObject> Forms = new List<JObject>();
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        private long _NextId = 1000;

        public Store(string seedJson)
        {
            // Dates stay the strings the seed writes, so they reach the app with their own offset.
            Seed = JsonConvert.DeserializeObject<JObject>(seedJson, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            foreach (JObject demo in Seed["accounts"] ?? new JArray())
            {
                var account = Register((string)demo["full_name"], (string)demo["email"], (string)demo["password"], (string)demo["phone"],
                    (string)demo["gender"], (string)demo["address"], ParseDate((string)demo["dob"]));
                account.Unverified = (bool?)demo["verified"] == false;
                foreach (JObject family in demo["family"] ?? new JArray())
                    AddPatient(account, family.ToObject<Patient>());
                foreach (JObject booking in demo["appointments"] ?? new JArray())
                {
                    var when = ParseDateTime((string)booking["schedule"]);
                    var appointment = Book(account, Doctor((long)booking["doctor_id"]), Hospital((long)booking["hospital_id"]), (string)booking["service_unit_id"],
                        when.Date, when.ToString("HH:mm"), account.Patients[(int)booking["patient"]], (string)booking["concern"], null);
                    appointment.AppointmentStatusId = (AppointmentStatus)(int)booking["status"];
                    appointment.AppointmentStatus = StatusName(appointment.AppointmentStatusId);
                    appointment.CancelReason = (string)booking["cancel_reason"];
                }
            }
        }

        public long NextId() => ++_NextId;

        public static DateTimeOffset Now => DateTimeOffset.Now;

        public static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        public static string StatusName(AppointmentStatus status) => new[] { "", "Open", "Confirmed", "Cancelled", "Closed" }[(int)status];

        #region Seed lookups
        public IEnumerable<JObject> Items(string kind) => (Seed["articles"]?[kind] as JArray ?? new JArray()).Cast<JObject>();

        public IEnumerable<JObject> All(string key) => (Seed[key] as JArray ?? new JArray()).Cast<JObject>();

        public static JObject ById(IEnumerable<JObject> items, long id) => items.FirstOrDefault(x => (long?)x["id"] == id);

        public JObject Doctor(long id) => ById(All("doctors"), id);

        public JObject Hospital(long id) => ById(All("hospitals"), id);

        public static IEnumerable<long> Ids(JObject item, string key) => (item[key] as JArray ?? new JArray()).Select(x => (long)x);

        /// <summary>
        /// A hospital as lists show it; the detail adds its service groups and the doctors working there.
        /// </summary>
        public Hospital HospitalModel(JObject raw, bool detail)
        {
            var hospital = raw.ToObject<Hospital>();
            if (detail)
            {
                hospital.Services = Ids(raw, "service_ids").Select(id => ById(All("services"), id)?.ToObject<Service>()).Where(x => x != null).ToList();
                hospital.Doctors = All("doctors").Where(d => Schedules(d).Any(s => s.HospitalId == hospital.Id.ToString()))
                                                 .Select(d => DoctorModel(d, false)).ToList();
            }
            else
            {
                hospital.Galleries = null;
                hospital.NearbyFacilities = null;
            }
            return hospital;
        }

        public static IEnumerable<DoctorHospitalSchedule> Schedules(JObject doctor) =>
            (doctor["schedules"] as JArray ?? new JArray()).Select(x => x.ToObject<DoctorHospitalSchedule>());

        /// <summary>
        /// A doctor with its specialities and weekly rows (named after their hospital); withHospitals
        /// adds the hospitals it works at.
        /// </summary>
        public Doctor DoctorModel(JObject raw, bool withHospitals)
        {
            var doctor = raw.ToObject<Doctor>();
            doctor.Speciality = Ids(raw, "speciality_ids").Select(id => ById(All("specialities"), id)?.ToObject<Speciality>()).Where(x => x != null).ToList();
            doctor.Schedules = Schedules(raw).Select(s =>
            {
                s.HospitalName = (string)Hospital(long.Parse(s.HospitalId))?["title"];
                return s;
            }).ToList();
            doctor.Hospital = withHospitals
                ? doctor.Schedules.Select(s => long.Parse(s.HospitalId)).Distinct().Select(id => HospitalModel(Hospital(id), false)).ToList()
                : null;
            return doctor;
        }
        #endregion

        #region Accounts and patients
        public Account FindByEmail(string email) =>
            Accounts.FirstOrDefault(x => string.Equals(x.User.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Stores a user with its own patient record, a referral code, the joining points and a welcome
        /// message. The caller has checked the fields.
        /// </summary>
        public Account Register(string fullName, string email, string password, string phone, string gender, string address, DateTime? dob)
        {
            var names = fullName.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var account = new Account { Password = password };
            account.User = new User
            {
                Id = NextId(), FullName = fullName.Trim(), Email = email.Trim(), Phone = phone, Gender = gender, IsActive = true,
                Dob = dob?.ToString("yyyy-MM-dd"), CreatedAt = Now, UpdatedAt = Now,
            };
            var letters = new string(names[0].Where(char.IsLetter).Take(4).ToArray()).ToUpperInvariant();
            account.ReferralCode = (letters.Length > 0 ? letters : "QDX") + account.User.Id;
            Accounts.Add(account);
            AddPatient(account, new Patient
            {
                FirstName = names[0], LastName = names.Length > 1 ? names[1] : null, Email = account.User.Email, Mobile = phone,
                Gender = gender, Address = address, Dob = dob.HasValue ? new DateTimeOffset(dob.Value) : (DateTimeOffset?)null, RelatedTo = "Self"
            });
            var joining = (int)Seed["loyalty"]["register_point"];
            AddPoints(account, joining, "register", "Points for joining");
            account.User.MessageCollectionPoint = new UserCollectionPoint { Register = $"You have collected {joining} points for joining." };
            AddInbox(account, "general", "Welcome to QuabeDex", $"Hello {account.User.FullName}, your account is ready.", null);
            return account;
        }

        /// <summary>
        /// Adds a patient to the account under a new id; a patient without a medical record gets a new
        /// one. The user's own record keeps the user's account fields in step.
        /// </summary>
        public Patient AddPatient(Account account, Patient patient)
        {
            patient.Id = NextId();
            patient.PatientId = patient.PatientId ?? $"P{patient.Id:D6}";
            patient.MedicalRecord = patient.MedicalRecord ?? $"{patient.Id:D8}";
            patient.RelatedTo = patient.RelatedTo ?? "Family";
            patient.PatientCard = new Uri($"{Base}/assets/card/{patient.PatientId}.png", UriKind.RelativeOrAbsolute);
            patient.PatientCard90 = new Uri($"{Base}/assets/card90/{patient.PatientId}.png", UriKind.RelativeOrAbsolute);
            patient.QrImage = $"{Base}/assets/qr/{patient.PatientId}.png";
            patient.CreatedAt = patient.UpdatedAt = Now;
            account.Patients.Add(patient);
            SyncUser(account);
            return patient;
        }

        public void SyncUser(Account account)
        {
            var self = account.Patients[0];
            var user = account.User;
            user.FullName = string.Join(" ", new[] { self.FirstName, self.LastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
            user.Email = self.Email ?? user.Email;
            user.Phone = self.Mobile;
            user.Gender = self.Gender;
            user.Dob = self.Dob?.ToString("yyyy-MM-dd");
            user.PatientId = self.PatientId;
            user.MedicalRecord = self.MedicalRecord;
            user.ProfilePicture = self.ProfilePicture;
            user.QrImage = new Uri(self.QrImage, UriKind.RelativeOrAbsolute);
            user.UpdatedAt = Now;
        }

        /// <summary>
        /// The clinic's records that a medical record number and birth date can claim: the seeded ones and
        /// every registered patient. The number is compared without the dashes that the app's masked entry puts in.
        /// </summary>
        public Patient FindRecord(string medicalRecord, DateTime? dob) =>
            All("medical_records").Select(x => x.ToObject<Patient>())
                .Concat(Accounts.SelectMany(a => a.Patients))
                .FirstOrDefault(p => p.MedicalRecord?.Replace("-", "") == medicalRecord?.Replace("-", "").Trim() && dob.HasValue && p.Dob?.Date == dob.Value.Date);
        #endregion

        #region Points and inbox
        public void AddPoints(Account account, int points, string action, string message)
        {
            account.Points += points;
            if (points > 0)
                account.Collected += points;
            account.Histories.Insert(0, new History
            {
                Id = NextId(), Uuid = Guid.NewGuid().ToString(), Action = action, Message = message,
                PointIn = points > 0 ? points.ToString() : "0", PointOut = points < 0 ? (-points).ToString() : "0",
                CreatedAt = Now, UpdatedAt = Now
            });
        }

        public void AddInbox(Account account, string type, string title, string description, string targetId)
        {
            account.Inbox.Insert(0, new Inbox
            {
                Id = NextId(), TypeRaw = type, Title = title, Description = description, TargetId = targetId, CreatedAt = Now, UpdatedAt = Now
            });
        }

        /// <summary>
        /// The tier reached with the points collected so far, and the one after it (null at the top).
        /// </summary>
        public (Tier Now, Tier Next) Tiers(Account account)
        {
            var tiers = All("tiers").Select(x => x.ToObject<Tier>()).OrderBy(t => int.Parse(t.StartPoint)).ToList();
            var now = tiers.Last(t => int.Parse(t.StartPoint) <= account.Collected);
            return (now, tiers.FirstOrDefault(t => int.Parse(t.StartPoint) > account.Collected));
        }
        #endregion

        #region Schedules and appointments
        /// <summary>
        /// The status ids the app sends and reads: 1 open, 2 confirmed, 3 cancelled, 4 closed (visited).
        /// </summary>
        public static readonly AppointmentStatus Open = (AppointmentStatus)1, Cancelled = (AppointmentStatus)3, Closed = (AppointmentStatus)4;

        public static bool IsActive(Appointment appointment) => (int)appointment.AppointmentStatusId == 1 || (int)appointment.AppointmentStatusId == 2;

        /// <summary>
        /// The times still free on a day: the doctor's rows for that weekday at the hospital, cut into
        /// slots, less the past and the times booked by an open appointment (but the one being moved).
        /// </summary>
        public List<string> FreeSlots(JObject doctor, long hospitalId, DateTime day, string serviceUnit, string movingAppointmentId = null)
        {
            var units = doctor["service_units"] as JArray;
            if (!string.IsNullOrWhiteSpace(serviceUnit) && units != null && units.All(u => (string)u != serviceUnit))
                return new List<string>();

            var step = TimeSpan.FromMinutes((int)Seed["slot_minutes"]);
            var slots = new List<string>();
            foreach (var row in Schedules(doctor).Where(s => s.HospitalId == hospitalId.ToString()
                                                             && string.Equals(s.Day, day.DayOfWeek.ToString(), StringComparison.OrdinalIgnoreCase)))
                for (var time = TimeSpan.Parse(row.TimeStart); time + step <= TimeSpan.Parse(row.TimeEnd); time += step)
                    if (day.Date + time > DateTime.Now)
                        slots.Add(time.ToString(@"hh\:mm"));

            var booked = Accounts.SelectMany(a => a.Appointments)
                .Where(a => IsActive(a) && a.DoctorId == (string)doctor["id"] && a.Hospital.Id == hospitalId
                            && a.AppointmentDate.Date == day.Date && a.AppointmentId != movingAppointmentId)
                .Select(a => a.AppointmentTime);
            return slots.Distinct().Except(booked).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Writes a booking (new, or the moved one) for a slot the caller has found free; its queue
        /// number is its place among the day's bookings of that doctor.
        /// </summary>
        public Appointment Book(Account account, JObject doctor, JObject hospital, string serviceUnit, DateTime day, string time,
            Patient patient, string concern, Appointment moved)
        {
            var appointment = moved ?? new Appointment { Id = NextId(), CreatedAt = Now, Device = "app" };
            appointment.AppointmentId = appointment.AppointmentId ?? $"AP{appointment.Id}";
            appointment.Patient = patient;
            appointment.PatientId = patient.PatientId;
            appointment.FirstName = patient.FirstName;
            appointment.LastName = patient.LastName;
            appointment.Email = patient.Email ?? account.User.Email;
            appointment.DoctorId = (string)doctor["id"];
            appointment.Doctor = DoctorModel(doctor, false);
            appointment.Hospital = HospitalModel(hospital, false);
            appointment.ServiceUnitId = serviceUnit;
            appointment.AppointmentDate = new DateTimeOffset(day.Date);
            appointment.AppointmentDay = day.DayOfWeek.ToString();
            appointment.AppointmentTime = time;
            appointment.ScheduleNo = time;
            appointment.AppointmentStatusId = Open;
            appointment.AppointmentStatus = StatusName(Open);
            appointment.Note = concern;
            appointment.UpdatedAt = Now;
            if (moved == null)
                account.Appointments.Add(appointment);
            appointment.AppointmentQueue = Accounts.SelectMany(a => a.Appointments)
                .Count(a => IsActive(a) && a.DoctorId == appointment.DoctorId && a.Hospital.Id == appointment.Hospital.Id
                            && a.AppointmentDate == appointment.AppointmentDate && string.CompareOrdinal(a.AppointmentTime, time) <= 0);
            return appointment;
        }

        /// <summary>
        /// An open booking whose time has passed is a finished visit: it closes and the user is asked
        /// for a rating.
        /// </summary>
        public void CloseVisited(Account account)
        {
            foreach (var appointment in account.Appointments.Where(a => IsActive(a) && a.AppointmentDate.Date + TimeSpan.Parse(a.AppointmentTime) < DateTime.Now))
            {
                appointment.AppointmentStatusId = Closed;
                appointment.AppointmentStatus = StatusName(Closed);
                appointment.UpdatedAt = Now;
                AddInbox(account, "apppointment_rating", "How was your visit?",
                    $"Please rate your visit to {appointment.Doctor.Name} on {appointment.AppointmentDate:d MMMM yyyy}.", appointment.AppointmentId);
            }
        }
        #endregion

        #region Parsing
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-dd HH:mm:ss", "d MMMM yyyy", "dd MMMM yyyy", "d MMM yyyy",
            "dddd, d MMMM yyyy", "dd/MM/yyyy", "MM/dd/yyyy"
        };

        public static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            foreach (var culture in new[] { CultureInfo.InvariantCulture, new CultureInfo("id-ID") })
                if (DateTime.TryParseExact(text.Trim(), DateFormats, culture, DateTimeStyles.AllowWhiteSpaces, out var date))
                    return date.Date;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var any) ? any.Date : (DateTime?)null;
        }

        /// <summary>
        /// "2020-01-05 09:30" as a date and a time; a missing time is midnight.
        /// </summary>
        public static DateTime ParseDateTime(string text)
        {
            var parts = (text ?? "").Trim().Split(' ');
            var date = ParseDate(parts[0]) ?? throw new FormatException($"Not a date: {text}");
            return parts.Length > 1 && TimeSpan.TryParse(parts[parts.Length - 1], CultureInfo.InvariantCulture, out var time) ? date + time : date;
        }
        #endregion
    }
}
