// Stand-in for the company's server: the three visit reports (preparation call, last inventory,
// pre-visit instructions), built as small PDFs from the visit's data when they are asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SaisieFrais.Server
{
    internal static class Reports
    {
        private static string Date(DateTime? d) => d?.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) ?? "";

        private static string Address(LIBSaisieFrais.Models.CurrentDetails d)
        {
            var parts = new[] { d.address1Customers, d.address2Customers, (d.postcodeTown + " " + d.nameTown).Trim() };
            return string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        private static bool Spanish(SeedService s) => string.Equals(s.language, "ES", StringComparison.OrdinalIgnoreCase);

        public static byte[] AppelPrepa(SeedService s, string serviceType)
        {
            var d = s.detail;
            bool es = Spanish(s);
            var lines = new List<string>
            {
                (es ? "Servicio n° " : "Prestation n° ") + s.idServices + (string.IsNullOrEmpty(serviceType) ? "" : " - " + serviceType),
                (es ? "Tienda : " : "Magasin : ") + d.nameShop + " (" + d.nameCodeCustomers + ")",
                (es ? "Dirección : " : "Adresse : ") + Address(d),
                (es ? "Fecha prevista : " : "Date prévue : ") + Date(d.datePlanned),
                "",
                (es ? "Contacto : " : "Contact : ") + d.firstNameContact + " " + d.nameContact + (string.IsNullOrEmpty(d.numTelMobileContact) ? "" : " - " + d.numTelMobileContact),
                (es ? "Teléfono de la tienda : " : "Téléphone du magasin : ") + (string.IsNullOrEmpty(d.numPhoneCustomers) ? (es ? "no indicado" : "non renseigné") : d.numPhoneCustomers),
                (es ? "Stock previsto : " : "Stock prévu : ") + d.stockPlannedServices.ToString(CultureInfo.InvariantCulture),
                (es ? "Personal del cliente : " : "Personnel du client : ") + (d.countOperatorClientServices?.ToString(CultureInfo.InvariantCulture) ?? "0"),
                "",
                es ? "Equipo previsto :" : "Effectif prévu :",
            };
            foreach (SeedStaffing st in s.staffing)
                lines.Add("  - " + st.role + " x" + st.countOperatorsNeeded + (string.IsNullOrEmpty(st.hour) ? "" : (es ? " a las " : " à ") + st.hour));
            if (!string.IsNullOrEmpty(d.overallmessageServices))
            {
                lines.Add("");
                lines.Add((es ? "Mensaje : " : "Message : ") + d.overallmessageServices);
            }
            return PdfReport.Build(es ? "Llamada de preparación" : "Appel de préparation", lines);
        }

        public static byte[] LastInventory(SeedService s)
        {
            var d = s.detail;
            bool es = Spanish(s);
            SeedLastInventory li = s.lastInventory ?? new SeedLastInventory { daysAgo = 365 };
            DateTime last = (d.datePlanned ?? DateTime.Today).Date.AddDays(-li.daysAgo);
            var lines = new List<string>
            {
                (es ? "Servicio n° " : "Prestation n° ") + s.idServices,
                (es ? "Tienda : " : "Magasin : ") + d.nameShop + " (" + d.nameCodeCustomers + ")",
                (es ? "Dirección : " : "Adresse : ") + Address(d),
                "",
                (es ? "Fecha del último inventario : " : "Date du dernier inventaire : ") + last.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                (es ? "Valor del stock contado : " : "Valeur du stock compté : ") + li.stockValue.ToString(CultureInfo.InvariantCulture),
                (es ? "Referencias contadas : " : "Références comptées : ") + li.references.ToString(CultureInfo.InvariantCulture),
                (es ? "Operadores : " : "Opérateurs : ") + li.operators.ToString(CultureInfo.InvariantCulture),
                "",
                (es ? "Stock previsto para esta visita : " : "Stock prévu pour cette visite : ") + d.stockPlannedServices.ToString(CultureInfo.InvariantCulture),
            };
            return PdfReport.Build(es ? "Último inventario" : "Dernier inventaire", lines);
        }

        public static byte[] Previsite(SeedService s, string serviceType, string lang)
        {
            var d = s.detail;
            string l = (lang ?? "FR").Trim().ToUpperInvariant();
            string title;
            string[] labels; // visit, shop, address, date, service, language, instructions
            string[] steps;
            switch (l)
            {
                case "ES":
                    title = "Recordatorio de instrucciones - previsita";
                    labels = new[] { "Servicio n° ", "Tienda : ", "Dirección : ", "Fecha prevista : ", "Tipo : ", "Idioma : Español", "Instrucciones :" };
                    steps = new[]
                    {
                        "Presentarse 15 minutos antes de la hora prevista.",
                        "Llevar la acreditación y el chaleco de la empresa.",
                        "Verificar con el responsable las zonas a contar.",
                    };
                    break;
                case "IT":
                    title = "Promemoria istruzioni - pre-visita";
                    labels = new[] { "Servizio n° ", "Negozio : ", "Indirizzo : ", "Data prevista : ", "Tipo : ", "Lingua : Italiano", "Istruzioni :" };
                    steps = new[]
                    {
                        "Presentarsi 15 minuti prima dell'orario previsto.",
                        "Portare il badge e il gilet aziendale.",
                        "Verificare con il responsabile le zone da contare.",
                    };
                    break;
                default:
                    l = "FR";
                    title = "Rappel des consignes - pré-visite";
                    labels = new[] { "Prestation n° ", "Magasin : ", "Adresse : ", "Date prévue : ", "Type : ", "Langue : Français", "Consignes :" };
                    steps = new[]
                    {
                        "Se présenter 15 minutes avant l'heure prévue.",
                        "Porter le badge et le gilet de l'entreprise.",
                        "Vérifier avec le responsable les zones à compter.",
                    };
                    break;
            }
            var lines = new List<string>
            {
                labels[0] + s.idServices,
                labels[1] + d.nameShop + " (" + d.nameCodeCustomers + ")",
                labels[2] + Address(d),
                labels[3] + Date(d.datePlanned),
                labels[4] + (serviceType ?? ""),
                labels[5] + " (" + l + ")",
                "",
                labels[6],
            };
            lines.AddRange(steps.Select(x => "  - " + x));
            if (!string.IsNullOrEmpty(d.overallmessageServices))
                lines.Add("  - " + d.overallmessageServices);
            return PdfReport.Build(title, lines);
        }
    }
}
