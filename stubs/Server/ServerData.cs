// Stand-in for the company's server: the data one server instance works on, loaded from the seed
// file, kept in memory, and the answer to each request of the protocol. Not thread-safe by
// itself: CompanyServer holds a lock around every call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using APPSaisieFrais.Models;
using LIBSaisieFrais.Models;
using Newtonsoft.Json;

namespace SaisieFrais.Server
{
    internal sealed class ServerData
    {
        public const string StatusToControl = "En attente de contrôle";

        private readonly SeedFile seed;
        private readonly Version minVersion;
        private readonly List<Worker> workers = new List<Worker>();
        private readonly List<StoredCharge> charges = new List<StoredCharge>();
        private readonly List<Visit> visits = new List<Visit>();
        private readonly Dictionary<long, SeedService> services = new Dictionary<long, SeedService>();

        /// <summary>Monday (midnight) of the week the instance was loaded in; visit offsets count from it.</summary>
        public DateTime Monday { get; }

        private ServerData(SeedFile seed)
        {
            this.seed = seed;
            minVersion = ParseVersion(seed.minAppVersion) ?? new Version(1, 0, 0);

            DateTime now = Unspecified(DateTime.Now);
            DateTime today = now.Date;
            Monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));

            foreach (SeedWorker w in seed.workers)
            {
                workers.Add(new Worker
                {
                    IdWorker = w.idWorker,
                    Login = w.login,
                    Password = w.password,
                    Name = w.name,
                    Firstname = w.firstname,
                    IdCompany = w.idCompany,
                    IdEnumWorkerType = w.idEnumWorkerType,
                    Registration = string.IsNullOrEmpty(w.registration) ? null : w.registration,
                    Mileage = w.mileage,
                    LastCarsKm = w.lastCarsKmDaysAgo.HasValue ? now.AddDays(-w.lastCarsKmDaysAgo.Value) : DateTime.MinValue,
                    Email = w.email,
                });
            }

            // The seed charges' receipt picture, a small file beside the server.
            byte[] picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "receipt.png"));
            foreach (SeedCharge c in seed.charges)
            {
                charges.Add(new StoredCharge
                {
                    Index = c.index,
                    IdWorker = c.idWorker,
                    DateCharge = today.AddDays(-c.daysAgo).Add(ParseHour(c.hour)),
                    Amount = c.amount,
                    Title = c.title,
                    IdCategory = c.idCategory,
                    IdType = c.idType,
                    IdCountry = c.idCountry,
                    Description = c.description,
                    Overnight = c.overnight,
                    Status = c.status,
                    Picture = picture,
                    PictureExtension = ".png",
                    NbWorker = 1,
                });
            }

            foreach (SeedVisit v in seed.visits)
            {
                visits.Add(new Visit { Seed = v, DatePlanned = Monday.AddDays(v.dayOffset).Add(ParseHour(v.hour)) });
            }

            foreach (SeedService s in seed.services)
            {
                services[s.idServices] = s;
                if (s.detail == null) s.detail = new CurrentDetails();
                s.detail.idServices = s.idServices;
                s.detail.datePlanned = VisitDate(s.idServices);
            }
        }

        public static ServerData Load(string dataFile)
        {
            string json = File.ReadAllText(dataFile);
            SeedFile seed = JsonConvert.DeserializeObject<SeedFile>(json) ?? throw new InvalidDataException("empty data file: " + dataFile);
            return new ServerData(seed);
        }

        // ------------------------------------------------------------------ reference lists

        public List<Category> Categories(int idCompany)
        {
            return CategoriesOf(idCompany).Select(c => new Category(c.id, c.name)).ToList();
        }

        public List<LowCountry> Countries()
        {
            return seed.countries.Select(ToLowCountry).ToList();
        }

        public List<LowCountry> CompanyCountries()
        {
            return seed.companyCountryIds
                .Select(id => seed.countries.FirstOrDefault(c => c.idCountry == id))
                .Where(c => c != null)
                .Select(ToLowCountry)
                .ToList();
        }

        public List<LowWorker> Workers()
        {
            return workers.Select(w => new LowWorker(w.IdWorker, w.Name, w.Firstname)).ToList();
        }

        /// <summary>The charge types the app offers, in the given language (1 French, 2 Spanish).</summary>
        public List<SubCategory> SubCategories(int languageId)
        {
            return SubCategoriesOf(languageId).Where(s => s.listed).Select(ToSubCategory).ToList();
        }

        public float MileageRate(long idCountry)
        {
            float rate;
            return seed.mileageRatesByCountry.TryGetValue(idCountry.ToString(CultureInfo.InvariantCulture), out rate) ? rate : 0f;
        }

        // ------------------------------------------------------------------ charges

        public List<CostCustom> Charges(long idWorker)
        {
            return charges.Where(c => c.IdWorker == idWorker)
                .OrderByDescending(c => c.DateCharge)
                .Select(c => new CostCustom
                {
                    dateCharge = c.DateCharge.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    dateCharges = c.DateCharge,
                    amount = c.Amount,
                    title = c.Title,
                    index = c.Index,
                    picture = c.Picture,
                    pictureExtension = c.PictureExtension,
                    statut = c.Status,
                })
                .ToList();
        }

        /// <summary>Number of the worker's charges, -1 when there is none.</summary>
        public int ChargeCount(long idWorker)
        {
            int count = charges.Count(c => c.IdWorker == idWorker);
            return count == 0 ? -1 : count;
        }

        /// <summary>One charge with its category/type/country as objects, named in the language of idCompany; null when unknown.</summary>
        public CostPage Cost(string index, int idCompany)
        {
            StoredCharge c = FindCharge(index);
            if (c == null) return null;

            SeedCategory category = CategoriesOf(idCompany).FirstOrDefault(x => x.id == c.IdCategory)
                ?? seed.categoriesByCompany.Values.SelectMany(x => x).FirstOrDefault(x => x.id == c.IdCategory);
            SeedSubCategory type = SubCategoriesOf(LanguageOf(idCompany)).FirstOrDefault(x => x.id == c.IdType)
                ?? seed.subcategoriesByLanguage.Values.SelectMany(x => x).FirstOrDefault(x => x.id == c.IdType);
            SeedCountry country = seed.countries.FirstOrDefault(x => x.idCountry == c.IdCountry);

            return new CostPage
            {
                indexName = c.Index,
                dateCharge = c.DateCharge,
                category = category == null ? null : new Category(category.id, category.name),
                subCategory = type == null ? null : ToSubCategory(type),
                country = country == null ? null : ToLowCountry(country),
                amount = c.Amount,
                description = c.Description,
                picture = c.Picture,
            };
        }

        /// <summary>Stores a new charge and answers its index, or "#..." when it cannot be stored.</summary>
        public string AddCharge(PostCharges charge, byte[] picture, byte[] document, string documentExtension)
        {
            if (charge == null) return "#La dépense est absente de la requête.";
            Worker worker = FindWorker(charge.idWorker);
            if (worker == null) return "#Collaborateur inconnu : " + charge.idWorker + ".";
            if (!seed.categoriesByCompany.Values.SelectMany(x => x).Any(x => x.id == charge.idCategory))
                return "#Catégorie de dépense inconnue : " + charge.idCategory + ".";
            if (!seed.subcategoriesByLanguage.Values.SelectMany(x => x).Any(x => x.id == charge.idType))
                return "#Type de dépense inconnu : " + charge.idType + ".";
            if (!seed.countries.Any(x => x.idCountry == charge.idCountry))
                return "#Pays inconnu : " + charge.idCountry + ".";
            if (charge.amount <= 0) return "#Le montant de la dépense doit être positif.";
            if (charge.dateCharge == default(DateTime)) return "#La date de la dépense est absente.";

            DateTime date = charge.dateCharge.Kind == DateTimeKind.Utc ? charge.dateCharge.ToLocalTime() : charge.dateCharge;
            date = Unspecified(date);

            int number = charges.Count(c => c.IdWorker == worker.IdWorker) + 1;
            string prefix = worker.IdWorker.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0') + "-" + DateTime.Now.ToString("yy", CultureInfo.InvariantCulture);
            string index = prefix + number.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0');
            while (FindCharge(index) != null)
            {
                number++;
                index = prefix + number.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0');
            }

            SeedSubCategory type = SubCategoriesOf(LanguageOf((int)worker.IdCompany)).FirstOrDefault(x => x.id == charge.idType)
                ?? seed.subcategoriesByLanguage.Values.SelectMany(x => x).First(x => x.id == charge.idType);

            charges.Add(new StoredCharge
            {
                Index = index,
                IdWorker = worker.IdWorker,
                DateCharge = date,
                Amount = charge.amount,
                VatAmount = charge.VATamount,
                Title = type.name,
                IdCategory = charge.idCategory,
                IdType = charge.idType,
                IdCountry = charge.idCountry,
                Description = charge.description ?? string.Empty,
                Overnight = charge.overnight,
                NbWorker = charge.nbWorker,
                OnlyGetVat = charge.onlygetvat,
                Status = StatusToControl,
                Picture = picture ?? Array.Empty<byte>(),
                PictureExtension = string.IsNullOrEmpty(charge.pictureExtension) ? ".jpg" : charge.pictureExtension,
                Document = document,
                DocumentExtension = documentExtension,
            });
            return index;
        }

        public string StoredChargeJson(string index)
        {
            StoredCharge c = FindCharge(index);
            return c == null ? null : JsonConvert.SerializeObject(c);
        }

        public string DeleteCharge(string index)
        {
            if (string.IsNullOrWhiteSpace(index)) return "#La référence de la dépense est absente de la requête.";
            StoredCharge c = FindCharge(index);
            if (c == null) return "#Aucune dépense ne porte la référence " + index.Trim() + ".";
            charges.Remove(c);
            return "La dépense " + c.Index + " a été supprimée.";
        }

        // ------------------------------------------------------------------ user and car

        public Connect Connect(string login, string password, string version)
        {
            Worker w = FindWorker(login);
            if (w == null || password == null || !string.Equals(w.Password, password, StringComparison.Ordinal))
                return new Connect { pass = false, message = "#Identifiant ou mot de passe incorrect." };

            Version v = ParseVersion(version);
            if (v == null || v < minVersion)
                return new Connect { pass = false, message = "version," + seed.minAppVersion };

            return new Connect
            {
                pass = true,
                message = "OK",
                idWorker = w.IdWorker,
                name = w.Name,
                firstname = w.Firstname,
                registration = w.Registration,
                lastCarsKm = w.LastCarsKm,
                mileage = w.Mileage,
                idEnumWorkerType = w.IdEnumWorkerType,
                idCompany = w.IdCompany,
            };
        }

        public string ForgotPassword(string login)
        {
            Worker w = FindWorker(login);
            if (w == null) return "#Identifiant inconnu.";
            try
            {
                // The reset mail goes through the mail server of the app's own settings.
                using (var smtp = new SmtpClient(Environment.GetEnvironmentVariable("SAISIEFRAIS_SMTP_HOST") ?? "127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("SAISIEFRAIS_SMTP_PORT") ?? "2525")))
                    smtp.Send("saisie-frais@example.com", w.Email, "Réinitialisation du mot de passe",
                        "Bonjour " + w.Firstname + " " + w.Name + ",\n\nUn nouveau mot de passe a été demandé pour le compte " + w.Login + ". Répondez à ce message pour le choisir.");
            }
            catch (SmtpException e)
            {
                return "#L'e-mail de réinitialisation n'a pas pu être envoyé : " + e.Message;
            }
            return "Un e-mail pour choisir un nouveau mot de passe a été envoyé à l'adresse du compte " + w.Login + " : " + w.Email + ".";
        }

        public string UpdateMileage(long idWorker, long mileage, string registration)
        {
            Worker w = FindWorker(idWorker);
            if (w == null) return "#Collaborateur inconnu : " + idWorker + ".";
            if (string.IsNullOrEmpty(w.Registration)) return "#Aucun véhicule n'est associé à ce collaborateur.";
            if (NormalizeRegistration(registration) != NormalizeRegistration(w.Registration))
                return "#L'immatriculation " + (registration ?? "") + " n'est pas celle du véhicule du collaborateur.";
            if (mileage < 0) return "#Le kilométrage doit être positif.";
            w.Mileage = mileage;
            w.LastCarsKm = Unspecified(DateTime.Now);
            return "OK";
        }

        // ------------------------------------------------------------------ road map

        /// <summary>The worker's rows planned in [start, start + 7 days), in date order.</summary>
        public List<CurrentWeek> CurrentWeek(long idWorker, DateTime start, int? numWeek)
        {
            DateTime end = start.AddDays(7);
            int week = numWeek ?? ISOWeek.GetWeekOfYear(start);
            return visits
                .Where(v => v.Seed.idWorker == idWorker && v.DatePlanned >= start && v.DatePlanned < end)
                .OrderBy(v => v.DatePlanned)
                .Select(v => new CurrentWeek
                {
                    numWeek = week,
                    idWorkersServices = v.Seed.idWorkersServices,
                    idServices = v.Seed.idServices,
                    nameShop = v.Seed.nameShop,
                    datePlanned = v.DatePlanned,
                    datePlannedfixe = v.DatePlanned.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    myDate = v.DatePlanned,
                    nameCustomers = v.Seed.nameCustomers,
                    nameEnumServiceType = v.Seed.nameEnumServiceType,
                    sigleWorkers = v.Seed.sigleWorkers,
                    hosting = v.Seed.hosting,
                    outwardJourney = v.Seed.outwardJourney,
                    backJourney = v.Seed.backJourney,
                    personalMessage = v.Seed.personalMessage,
                    HebergementVisible = !string.IsNullOrEmpty(v.Seed.hosting),
                    MessageVisible = !string.IsNullOrEmpty(v.Seed.personalMessage),
                    BackVisible = !string.IsNullOrEmpty(v.Seed.backJourney),
                })
                .ToList();
        }

        /// <summary>Detail, staffing and team of a visit; three empty arrays for an unknown visit.</summary>
        public RoadMapCurrentDetailsReturn CurrentDetail(long idServices, long idWorker)
        {
            SeedService s;
            if (!services.TryGetValue(idServices, out s))
            {
                return new RoadMapCurrentDetailsReturn
                {
                    currentDetails = new CurrentDetails[0],
                    currentDetailEffectives = new CurrentDetailEffective[0],
                    currentDetailRiCes = new CurrentDetailRice[0],
                };
            }
            DateTime day = VisitDate(idServices).Date;
            return new RoadMapCurrentDetailsReturn
            {
                currentDetails = new[] { s.detail },
                currentDetailEffectives = s.staffing.Select(x => new CurrentDetailEffective
                {
                    idServices = idServices,
                    role = x.role,
                    countOperatorsNeeded = x.countOperatorsNeeded,
                    startTime = StartOf(day, x.hour, idServices),
                }).ToArray(),
                currentDetailRiCes = s.team.Select(m => new CurrentDetailRice
                {
                    idServices = idServices,
                    firstname = m.firstname,
                    name = m.name,
                    sigleWorkers = m.sigleWorkers,
                    datePlanned = StartOf(day, m.hour, idServices),
                }).ToArray(),
            };
        }

        /// <summary>The team of a visit; empty for an unknown visit.</summary>
        public List<CurrentDetailsEffectiveList> EffectiveList(long idServices)
        {
            SeedService s;
            if (!services.TryGetValue(idServices, out s)) return new List<CurrentDetailsEffectiveList>();
            DateTime day = VisitDate(idServices).Date;
            return s.team.Select(m => new CurrentDetailsEffectiveList
            {
                IdServices = idServices,
                Firstname = m.firstname,
                Name = m.name,
                SigleWorkers = m.sigleWorkers,
                DatePlanned = StartOf(day, m.hour, idServices),
                Agence = m.agence,
                Phone = m.phone,
            }).ToList();
        }

        /// <summary>The report as PDF bytes, or null when the visit does not have it.</summary>
        public byte[] Report(string kind, long idServices, string lang)
        {
            SeedService s;
            if (!services.TryGetValue(idServices, out s)) return null;
            if (!s.reports.Any(r => string.Equals(r, kind, StringComparison.OrdinalIgnoreCase))) return null;
            Visit visit = visits.FirstOrDefault(v => v.Seed.idServices == idServices);
            string serviceType = visit?.Seed.nameEnumServiceType;
            switch (kind)
            {
                case "appelprepa": return Reports.AppelPrepa(s, serviceType);
                case "lastinventory": return Reports.LastInventory(s);
                case "previsite": return Reports.Previsite(s, serviceType, lang);
                default: return null;
            }
        }

        // ------------------------------------------------------------------ helpers

        private IEnumerable<SeedCategory> CategoriesOf(int idCompany)
        {
            List<SeedCategory> list;
            return seed.categoriesByCompany.TryGetValue(idCompany.ToString(CultureInfo.InvariantCulture), out list) ? list : Enumerable.Empty<SeedCategory>();
        }

        private IEnumerable<SeedSubCategory> SubCategoriesOf(int languageId)
        {
            List<SeedSubCategory> list;
            return seed.subcategoriesByLanguage.TryGetValue(languageId.ToString(CultureInfo.InvariantCulture), out list) ? list : Enumerable.Empty<SeedSubCategory>();
        }

        private int LanguageOf(int idCompany)
        {
            SeedCompany c = seed.companies.FirstOrDefault(x => x.idCompany == idCompany);
            return c?.languageId ?? idCompany;
        }

        private DateTime VisitDate(long idServices)
        {
            Visit v = visits.FirstOrDefault(x => x.Seed.idServices == idServices);
            return v?.DatePlanned ?? Monday;
        }

        private DateTime StartOf(DateTime day, string hour, long idServices)
        {
            return string.IsNullOrEmpty(hour) ? VisitDate(idServices) : day.Add(ParseHour(hour));
        }

        private Worker FindWorker(long idWorker) => workers.FirstOrDefault(w => w.IdWorker == idWorker);

        private Worker FindWorker(string login)
        {
            if (string.IsNullOrWhiteSpace(login)) return null;
            string l = login.Trim();
            return workers.FirstOrDefault(w => string.Equals(w.Login, l, StringComparison.OrdinalIgnoreCase));
        }

        private StoredCharge FindCharge(string index)
        {
            if (string.IsNullOrWhiteSpace(index)) return null;
            string i = index.Trim();
            return charges.FirstOrDefault(c => string.Equals(c.Index, i, StringComparison.OrdinalIgnoreCase));
        }

        private static LowCountry ToLowCountry(SeedCountry c) => new LowCountry(c.idCountry, c.name, c.currency);

        private static SubCategory ToSubCategory(SeedSubCategory s) => new SubCategory(s.id, s.name, s.amountRefundedMax, s.vat);

        private static string NormalizeRegistration(string r)
        {
            if (r == null) return string.Empty;
            return new string(r.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }

        private static Version ParseVersion(string text)
        {
            Version v;
            return !string.IsNullOrWhiteSpace(text) && Version.TryParse(text.Trim(), out v) ? v : null;
        }

        private static TimeSpan ParseHour(string hour)
        {
            if (string.IsNullOrEmpty(hour)) return TimeSpan.Zero;
            return TimeSpan.ParseExact(hour, @"hh\:mm", CultureInfo.InvariantCulture);
        }

        private static DateTime Unspecified(DateTime d) => DateTime.SpecifyKind(d, DateTimeKind.Unspecified);

        private sealed class Worker
        {
            public long IdWorker;
            public string Login;
            public string Password;
            public string Name;
            public string Firstname;
            public long IdCompany;
            public long IdEnumWorkerType;
            public string Registration;
            public long Mileage;
            public DateTime LastCarsKm;
            public string Email;
        }

        private sealed class StoredCharge
        {
            public string Index;
            public long IdWorker;
            public DateTime DateCharge;
            public decimal Amount;
            public decimal VatAmount;
            public string Title;
            public int IdCategory;
            public long IdType;
            public long IdCountry;
            public string Description;
            public int? Overnight;
            public int NbWorker;
            public bool OnlyGetVat;
            public string Status;
            public byte[] Picture;
            public string PictureExtension;
            public byte[] Document;
            public string DocumentExtension;
        }

        internal sealed class Visit
        {
            public SeedVisit Seed;
            public DateTime DatePlanned;
        }
    }
}
