/*
 * Checks that OcrEngine.Main reads a receipt image: DrawReceipt renders text lines in black on
 * white into a temporary PNG, the engine gets that path, and the test reads the total, date and
 * time from the XML document it returns.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using APPSaisieFrais.Services;
using Xunit;

public class OcrTests
{
    [Fact]
    public async Task OcrEngineReadsTotalDateAndTimeOfADrawnReceipt()
    {
        string path = Path.Combine(Path.GetTempPath(), "receipt-" + Path.GetRandomFileName() + ".png");
        DrawReceipt(path, "BOULANGERIE DUPONT", "Date: 10/12/2026 12:34", "TOTAL TTC 23,40 EUR");

        var xml = await OcrEngine.Main(path);

        // A decimal comma in the image comes back as a decimal point, and the day/month/year date
        // as year-month-day.
        Assert.Equal("23.40", xml.GetElementsByTagName("total").Item(0).InnerText);
        Assert.Equal("2026-12-10", xml.GetElementsByTagName("date").Item(0).InnerText);
        Assert.Equal("12:34", xml.GetElementsByTagName("time").Item(0).InnerText);
    }

    internal static void DrawReceipt(string path, params string[] lines)
    {
        // Each line gets 80 pixels plus a 120-pixel margin, and line i is drawn at y = 40 + 80i.
        // For 3 lines the bitmap is 360 pixels high.
        using (var bitmap = new Bitmap(900, 120 + 80 * lines.Length))
        using (var graphics = Graphics.FromImage(bitmap))
        using (var font = new Font(FontFamily.GenericSansSerif, 32))
        {
            graphics.Clear(Color.White);
            for (int i = 0; i < lines.Length; i++)
                graphics.DrawString(lines[i], font, Brushes.Black, 30, 40 + 80 * i);
            bitmap.Save(path, ImageFormat.Png);
        }
    }
}
