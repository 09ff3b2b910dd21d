// Stand-in for the company's server: a minimal PDF writer (one A4 page of text lines, the
// standard Helvetica fonts, uncompressed content) used for the visit reports it builds on request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SaisieFrais.Server
{
    internal static class PdfReport
    {
        private const int MaxLineChars = 88;
        private const int MaxLines = 50;

        /// <summary>One page: a bold title, then the lines (long lines are wrapped, extra lines dropped).</summary>
        public static byte[] Build(string title, IEnumerable<string> lines)
        {
            var wrapped = new List<string>();
            foreach (string line in lines)
            {
                foreach (string part in Wrap(line ?? string.Empty))
                    wrapped.Add(part);
            }
            if (wrapped.Count > MaxLines)
                wrapped.RemoveRange(MaxLines, wrapped.Count - MaxLines);

            var content = new MemoryStream();
            Ascii(content, "BT\n/F2 16 Tf\n50 790 Td\n");
            Text(content, title);
            Ascii(content, " Tj\nET\n");
            Ascii(content, "BT\n/F1 11 Tf\n14 TL\n50 760 Td\n");
            bool first = true;
            foreach (string line in wrapped)
            {
                if (!first) Ascii(content, "T*\n");
                Text(content, line);
                Ascii(content, " Tj\n");
                first = false;
            }
            Ascii(content, "ET\n");
            byte[] stream = content.ToArray();

            var objects = new List<byte[]>
            {
                Latin("<< /Type /Catalog /Pages 2 0 R >>"),
                Latin("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                Latin("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>"),
                Latin("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
                Latin("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"),
                Concat(Latin("<< /Length " + stream.Length.ToString(CultureInfo.InvariantCulture) + " >>\nstream\n"), stream, Latin("endstream")),
                InfoDictionary(title),
            };

            var pdf = new MemoryStream();
            Ascii(pdf, "%PDF-1.4\n");
            pdf.Write(new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' }, 0, 6);
            var offsets = new long[objects.Count];
            for (int i = 0; i < objects.Count; i++)
            {
                offsets[i] = pdf.Position;
                Ascii(pdf, (i + 1).ToString(CultureInfo.InvariantCulture) + " 0 obj\n");
                pdf.Write(objects[i], 0, objects[i].Length);
                Ascii(pdf, "\nendobj\n");
            }
            long xref = pdf.Position;
            Ascii(pdf, "xref\n0 " + (objects.Count + 1).ToString(CultureInfo.InvariantCulture) + "\n");
            Ascii(pdf, "0000000000 65535 f \n");
            foreach (long offset in offsets)
                Ascii(pdf, offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            Ascii(pdf, "trailer\n<< /Size " + (objects.Count + 1).ToString(CultureInfo.InvariantCulture) + " /Root 1 0 R /Info 7 0 R >>\n");
            Ascii(pdf, "startxref\n" + xref.ToString(CultureInfo.InvariantCulture) + "\n%%EOF\n");
            return pdf.ToArray();
        }

        private static byte[] InfoDictionary(string title)
        {
            var ms = new MemoryStream();
            Ascii(ms, "<< /Title ");
            Text(ms, title);
            Ascii(ms, " /Producer (Company server stand-in) >>");
            return ms.ToArray();
        }

        private static IEnumerable<string> Wrap(string line)
        {
            if (line.Length <= MaxLineChars)
            {
                yield return line;
                yield break;
            }
            string rest = line;
            while (rest.Length > MaxLineChars)
            {
                int cut = rest.LastIndexOf(' ', MaxLineChars);
                if (cut <= 0) cut = MaxLineChars;
                yield return rest.Substring(0, cut);
                rest = "    " + rest.Substring(cut).TrimStart();
            }
            yield return rest;
        }

        /// <summary>Writes a PDF literal string "(...)" in WinAnsi encoding.</summary>
        private static void Text(Stream s, string text)
        {
            s.WriteByte((byte)'(');
            foreach (char c in text ?? string.Empty)
            {
                byte b = ToWinAnsi(c);
                if (b == (byte)'(' || b == (byte)')' || b == (byte)'\\')
                    s.WriteByte((byte)'\\');
                s.WriteByte(b);
            }
            s.WriteByte((byte)')');
        }

        private static byte ToWinAnsi(char c)
        {
            if (c >= 0x20 && c < 0x7F) return (byte)c;
            if (c >= 0xA0 && c <= 0xFF) return (byte)c;
            switch (c)
            {
                case '€': return 0x80;
                case '…': return 0x85;
                case '‘': return 0x91;
                case '’': return 0x92;
                case '“': return 0x93;
                case '”': return 0x94;
                case '–': return 0x96;
                case '—': return 0x97;
                case 'œ': return 0x9C;
                case 'Œ': return 0x8C;
                case '\t': return (byte)' ';
                default: return (byte)'?';
            }
        }

        private static void Ascii(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        private static byte[] Latin(string text) => Encoding.ASCII.GetBytes(text);

        private static byte[] Concat(params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }
    }
}
