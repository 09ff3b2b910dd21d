// Stand-in for the cloud receipt OCR service's recognition: runs the local tesseract program on the
// image, picks vendor, date, time and total out of the text and writes them as a small XML result.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace Abbyy.CloudSdk.V2.Client
{
    /// <summary>
    /// The cloud service reads receipts on its own servers; here the image is copied to a temporary
    /// file, read by the local tesseract program (with French data when it lists fra), and turned
    /// into a small XML of vendor, date, time and total.
    /// </summary>
    internal static class ReceiptReader
    {
        const string Program = "tesseract";

        static readonly Regex Amount = new Regex(
            @"(?<![\d.,/:-])(\d{1,7})\s?[.,]\s?(\d{2})(?!\d|[.,/-]\d)", RegexOptions.Compiled);
        static readonly Regex IsoDate = new Regex(
            @"(?<!\d)(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?!\d)", RegexOptions.Compiled);
        static readonly Regex DayFirstDate = new Regex(
            @"(?<!\d)(\d{1,2})\s?[/.-]\s?(\d{1,2})\s?[/.-]\s?(\d{4}|\d{2})(?!\d)", RegexOptions.Compiled);
        static readonly Regex Time = new Regex(
            @"(?<![\d.,/-])([01]?\d|2[0-3])\s?[:hH]\s?([0-5]\d)(?!\d)", RegexOptions.Compiled);
        static readonly Regex TotalWord = new Regex(@"TOTAL|TTC|MONTANT", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        static bool? frenchInstalled;

        /// <summary>Recognizes the image and returns the path of the XML result it wrote.</summary>
        public static async Task<string> ReadAsync(Stream image, string fileName)
        {
            var folder = Path.Combine(Path.GetTempPath(), "receipt-ocr");
            Directory.CreateDirectory(folder);
            var id = Guid.NewGuid().ToString("N");
            var extension = string.IsNullOrEmpty(fileName) ? "" : Path.GetExtension(fileName);
            var imagePath = Path.Combine(folder, id + (string.IsNullOrEmpty(extension) ? ".img" : extension));
            try
            {
                using (var output = File.Create(imagePath))
                    await image.CopyToAsync(output).ConfigureAwait(false);

                var text = await Task.Run(() => Recognize(imagePath)).ConfigureAwait(false);
                var xmlPath = Path.Combine(folder, id + ".xml");
                WriteXml(xmlPath, text);
                return xmlPath;
            }
            finally
            {
                try { File.Delete(imagePath); } catch (IOException) { }
            }
        }

        static string Recognize(string imagePath)
        {
            if (frenchInstalled == null)
            {
                var langs = Run("--list-langs");
                frenchInstalled = langs.Split('\n').Any(l => l.Trim() == "fra");
            }
            var args = "\"" + imagePath + "\" stdout" + (frenchInstalled == true ? " -l fra" : "");
            return Run(args);
        }

        static string Run(string arguments)
        {
            var start = new ProcessStartInfo(Program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Win32Exception e)
            {
                throw new InvalidOperationException(
                    "Receipt recognition needs the '" + Program + "' program (Debian package tesseract-ocr), which could not be started: " + e.Message, e);
            }
            using (process)
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(
                        "Receipt recognition failed: '" + Program + " " + arguments + "' exited with code " + process.ExitCode + ": " + error.Result.Trim());
                return output.Result;
            }
        }

        /// <summary>
        /// Where the service extracts fields itself, here they are guessed from plain text: vendor
        /// is the first line with a letter, date the first valid ISO or day-first date, time from
        /// the date's line or else the first line that has one, total the largest amount on lines
        /// with TOTAL, TTC or MONTANT, or else on any line; dates are cut out before times and
        /// amounts are sought, and a field not found is left out.
        /// </summary>
        static void WriteXml(string path, string text)
        {
            var lines = text.Replace("\r", "").Split('\n').Select(l => l.Trim()).ToList();
            var vendor = lines.FirstOrDefault(l => l.Any(char.IsLetter));
            var date = FindDate(lines, out var dateLine);
            var time = FindTime(dateLine) ?? lines.Select(FindTime).FirstOrDefault(t => t != null);
            var total = FindTotal(lines);

            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("receipt");
                if (vendor != null)
                {
                    writer.WriteStartElement("vendor");
                    writer.WriteElementString("name", new string(vendor.Where(c => !char.IsControl(c)).ToArray()));
                    writer.WriteEndElement();
                }
                if (date != null)
                    writer.WriteElementString("date", date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                if (time != null)
                    writer.WriteElementString("time", time);
                if (total != null)
                    writer.WriteElementString("total", total.Value.ToString("0.00", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        static DateTime? FindDate(System.Collections.Generic.List<string> lines, out string line)
        {
            foreach (var l in lines)
            {
                foreach (Match m in IsoDate.Matches(l))
                    if (MakeDate(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value) is DateTime d) { line = l; return d; }
                foreach (Match m in DayFirstDate.Matches(l))
                    if (MakeDate(m.Groups[3].Value, m.Groups[2].Value, m.Groups[1].Value) is DateTime d) { line = l; return d; }
            }
            line = null;
            return null;
        }

        static DateTime? MakeDate(string year, string month, string day)
        {
            int y = int.Parse(year, CultureInfo.InvariantCulture), m = int.Parse(month, CultureInfo.InvariantCulture), d = int.Parse(day, CultureInfo.InvariantCulture);
            if (year.Length == 2)
                y += 2000;
            if (m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m))
                return null;
            return new DateTime(y, m, d);
        }

        static string FindTime(string line)
        {
            if (line == null)
                return null;
            // Dates are removed first so that their parts are not read as an hour and minutes.
            var rest = DayFirstDate.Replace(IsoDate.Replace(line, " "), " ");
            var m = Time.Match(rest);
            return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture).ToString("00", CultureInfo.InvariantCulture) + ":" + m.Groups[2].Value : null;
        }

        static decimal? FindTotal(System.Collections.Generic.List<string> lines)
        {
            var onTotalLines = lines.Where(l => TotalWord.IsMatch(l)).SelectMany(Amounts).ToList();
            var all = onTotalLines.Count > 0 ? onTotalLines : lines.SelectMany(Amounts).ToList();
            return all.Count > 0 ? all.Max() : (decimal?)null;
        }

        static System.Collections.Generic.IEnumerable<decimal> Amounts(string line)
        {
            var rest = DayFirstDate.Replace(IsoDate.Replace(line, " "), " ");
            foreach (Match m in Amount.Matches(rest))
                yield return decimal.Parse(m.Groups[1].Value + "." + m.Groups[2].Value, CultureInfo.InvariantCulture);
        }
    }
}
