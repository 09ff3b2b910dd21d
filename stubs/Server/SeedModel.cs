// Stand-in for the company's server: shapes of the seed data file (data.json) read at start-up.
// Dates are stored as offsets (days ago, or days after this week's Monday) and turned into real
// dates when an instance loads the file.
using System.Collections.Generic;
using LIBSaisieFrais.Models;

namespace SaisieFrais.Server
{
    internal sealed class SeedFile
    {
        public string minAppVersion { get; set; }
        public List<SeedCompany> companies { get; set; } = new List<SeedCompany>();
        public List<SeedWorker> workers { get; set; } = new List<SeedWorker>();
        public Dictionary<string, List<SeedCategory>> categoriesByCompany { get; set; } = new Dictionary<string, List<SeedCategory>>();
        public Dictionary<string, List<SeedSubCategory>> subcategoriesByLanguage { get; set; } = new Dictionary<string, List<SeedSubCategory>>();
        public List<SeedCountry> countries { get; set; } = new List<SeedCountry>();
        public List<long> companyCountryIds { get; set; } = new List<long>();
        public Dictionary<string, float> mileageRatesByCountry { get; set; } = new Dictionary<string, float>();
        public List<SeedCharge> charges { get; set; } = new List<SeedCharge>();
        public List<SeedVisit> visits { get; set; } = new List<SeedVisit>();
        public List<SeedService> services { get; set; } = new List<SeedService>();
    }

    internal sealed class SeedCompany
    {
        public int idCompany { get; set; }
        /// <summary>Language id of the company's charge type names (1 French, 2 Spanish).</summary>
        public int languageId { get; set; }
        /// <summary>Kept for reference only; not served (the app knows it from idCompany).</summary>
        public string defaultCountry { get; set; }
    }

    internal sealed class SeedWorker
    {
        public long idWorker { get; set; }
        public string login { get; set; }
        public string password { get; set; }
        public string name { get; set; }
        public string firstname { get; set; }
        public long idCompany { get; set; }
        public long idEnumWorkerType { get; set; }
        public string registration { get; set; }
        public long mileage { get; set; }
        /// <summary>Days since the last mileage reading; null when there never was one.</summary>
        public int? lastCarsKmDaysAgo { get; set; }
        public string email { get; set; }
    }

    internal sealed class SeedCategory
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    internal sealed class SeedSubCategory
    {
        public long id { get; set; }
        public string name { get; set; }
        public double amountRefundedMax { get; set; }
        public double vat { get; set; }
        /// <summary>False for types the app never offers in its list (the mileage type).</summary>
        public bool listed { get; set; } = true;
    }

    internal sealed class SeedCountry
    {
        public long idCountry { get; set; }
        public string name { get; set; }
        public string currency { get; set; }
    }

    internal sealed class SeedCharge
    {
        public string index { get; set; }
        public long idWorker { get; set; }
        public int daysAgo { get; set; }
        /// <summary>"HH:mm" time of the charge on that day.</summary>
        public string hour { get; set; }
        public decimal amount { get; set; }
        public string title { get; set; }
        public int idCategory { get; set; }
        public long idType { get; set; }
        public long idCountry { get; set; }
        public string description { get; set; }
        public int? overnight { get; set; }
        public string status { get; set; }
    }

    internal sealed class SeedVisit
    {
        public long idWorkersServices { get; set; }
        public long idWorker { get; set; }
        /// <summary>-1 for a row with no visit behind it (day off, training).</summary>
        public long idServices { get; set; }
        /// <summary>Days after this week's Monday (0..27).</summary>
        public int dayOffset { get; set; }
        public string hour { get; set; }
        public string nameShop { get; set; }
        public string nameCustomers { get; set; }
        public string nameEnumServiceType { get; set; }
        public string sigleWorkers { get; set; }
        public string outwardJourney { get; set; }
        public string backJourney { get; set; }
        public string hosting { get; set; }
        public string personalMessage { get; set; }
    }

    internal sealed class SeedService
    {
        public long idServices { get; set; }
        /// <summary>Language of the visit's own reports (FR or ES).</summary>
        public string language { get; set; }
        /// <summary>Which reports exist: "appelprepa", "lastinventory", "previsite".</summary>
        public List<string> reports { get; set; } = new List<string>();
        public SeedLastInventory lastInventory { get; set; }
        /// <summary>Shop, address and contact fields, named as in the model class; datePlanned is filled from the visit.</summary>
        public CurrentDetails detail { get; set; }
        public List<SeedStaffing> staffing { get; set; } = new List<SeedStaffing>();
        public List<SeedTeamMember> team { get; set; } = new List<SeedTeamMember>();
    }

    internal sealed class SeedLastInventory
    {
        public int daysAgo { get; set; }
        public long stockValue { get; set; }
        public int references { get; set; }
        public int operators { get; set; }
    }

    internal sealed class SeedStaffing
    {
        public string role { get; set; }
        public int countOperatorsNeeded { get; set; }
        /// <summary>"HH:mm" start on the visit's day; the visit's hour when absent.</summary>
        public string hour { get; set; }
    }

    internal sealed class SeedTeamMember
    {
        public string name { get; set; }
        public string firstname { get; set; }
        public string sigleWorkers { get; set; }
        public string agence { get; set; }
        public string phone { get; set; }
        /// <summary>"HH:mm" start on the visit's day; the visit's hour when absent.</summary>
        public string hour { get; set; }
    }
}
