/*
 * Helpers shared by the pages. They fill hospital heading placeholders from a MultiHospitalBLL
 * lookup, parse the print-table definitions embedded in a template, spell amounts in words, read
 * appSettings, append to a daily error log, parse dates against one exact format and compute
 * HMAC-SHA256. The methods keep no instance state. The only shared data are the static word
 * tables, which NumberToWords uses through Words. HospitalInformation needs a current HTTP request
 * with a session, and AddToLogFile writes under the application's root folder.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Cylaza.Mediware.CAS.Core;
using Cylaza.Mediware.CAS.Domain;

/// <summary>Functions the pages share.</summary>
public class GenFunction
{
    /// <summary>
    /// Indexed directly by any value 0 to 19. Entry 0 is empty so that a zero units digit adds no
    /// word, as in 250 giving "Fifty" plus nothing.
    /// </summary>
    private static readonly string[] Ones = { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
        "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
    /// <summary>
    /// Indexed by the tens digit. Entries 0 and 1 are never reached, because values below 20 are
    /// taken from Ones instead.
    /// </summary>
    private static readonly string[] Tens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
    /// <summary>
    /// Indexed by how many three-digit groups have already been consumed: 0 for units, 1 for
    /// thousands, 2 for millions, 3 for billions.
    /// </summary>
    private static readonly string[] Scales = { "", " Thousand", " Million", " Billion" };

    /// <summary>Fills the heading placeholders with the hospital mhCode, or the session's when mhCode is "".</summary>
    public void HospitalInformation(ref string html, string mhCode)
    {
        var criteria = new Criteria();
        // An empty mhCode falls back to the session's HoCode, so the heading follows the signed-in
        // hospital unless a caller names another one.
        criteria.Add("MH_Code", "=", mhCode == "" ? Convert.ToString(HttpContext.Current.Session["HoCode"]) : mhCode, " ");
        DataTable dt = new MultiHospitalBLL().RetrieveAsDt(criteria);
        // Each [HospitalName], [HospitalAddress] and [HospitalPhone] placeholder takes the MHC_
        // column of the first row. Concatenating with "" turns DBNull into empty text, and when no
        // hospital row exists every placeholder is cleared.
        foreach (string field in new[] { "Name", "Address", "Phone" })
        {
            html = html.Replace("[Hospital" + field + "]", dt.Rows.Count > 0 ? dt.Rows[0]["MHC_" + field] + "" : "");
        }
    }

    /// <summary>Reads the template's print tables: a comment holding &lt;printtable name=".." TableStyle=".." ...&gt;
    /// elements, each with &lt;field Id=".." Title=".." Visible=".." HeaderStyle=".." ItemStyle=".." FooterStyle=".."/&gt;.</summary>
    public PrintTableList GetPrintTable(string html)
    {
        var list = new PrintTableList();
        // Only the first opening tag and the first closing tag are used. When either is missing,
        // or the closing tag comes first, an empty list is returned without any parsing.
        int start = html.IndexOf("<printtables>"), end = html.IndexOf("</printtables>");
        if (start < 0 || end < start)
        {
            return list;
        }
        // 14 is the length of "</printtables>", so the substring runs from the opening tag through
        // the whole closing tag. XElement.Parse throws if the markup between them is not
        // well-formed XML.
        foreach (XElement table in XElement.Parse(html.Substring(start, end - start + 14)).Elements("printtable"))
        {
            // A missing attribute reads as "", so no string property of a table or field is ever
            // null.
            Func<XElement, string, string> attr = (e, name) => (string)e.Attribute(name) ?? "";
            // Visible is false only for the exact text "false". A missing attribute, "False" or
            // any other value counts as visible. Fields keep their order in the template.
            list.Add(new PrintTable
            {
                Name = attr(table, "name"),
                TableStyle = attr(table, "TableStyle"),
                HeaderRowStyle = attr(table, "HeaderRowStyle"),
                HeaderDefaultCellStyle = attr(table, "HeaderDefaultCellStyle"),
                ItemRowStyle = attr(table, "ItemRowStyle"),
                ItemDefaultCellStyle = attr(table, "ItemDefaultCellStyle"),
                FooterRowStyle = attr(table, "FooterRowStyle"),
                FooterDefaultCellStyle = attr(table, "FooterDefaultCellStyle"),
                Fields = table.Elements("field").Select(f => new PrintField
                {
                    Id = attr(f, "Id"),
                    Title = attr(f, "Title"),
                    Visible = attr(f, "Visible") != "false",
                    HeaderStyle = attr(f, "HeaderStyle"),
                    ItemStyle = attr(f, "ItemStyle"),
                    FooterStyle = attr(f, "FooterStyle")
                }).ToList()
            });
        }
        return list;
    }

    /// <summary>"Rupees One Thousand Two Hundred and Fifty Paise Only": the whole part in words after the currency,
    /// the fraction (to decimals places) in words before the coin notation, then closing ("" for "Only").</summary>
    public string NumberToWords(decimal amount, int decimals, string currency, string coinNotation, string closing)
    {
        // The sign is dropped, so a negative amount is spelled like a positive one. Rounding
        // happens before the split: 1250.505 with decimals 2 becomes 1250.51, giving whole 1250
        // and fraction 0.51.
        decimal value = Math.Round(Math.Abs(amount), decimals, MidpointRounding.AwayFromZero), whole = Math.Floor(value);
        // The fraction is scaled to a whole number of coins: 0.51 × 100 gives 51, and 1250.50
        // gives 50, spelled as "Fifty Paise".
        long fraction = (long)((value - whole) * (decimal)Math.Pow(10, decimals));
        // Trim drops the leading blank when currency is empty.
        string words = (currency + " " + Words((long)whole)).Trim();
        // A zero fraction adds no coin part: 780.00 gives "Rupees Seven Hundred Eighty Only".
        if (fraction > 0)
        {
            words += " and " + Words(fraction) + " " + coinNotation;
        }
        // Words never inserts "and" after Hundred, so 1250.50 gives "Rupees One Thousand Two
        // Hundred Fifty and Fifty Paise Only".
        return words.Trim() + " " + (closing == "" ? "Only" : closing);
    }

    /// <summary>
    /// Splits the number into three-digit groups starting from the lowest, and puts each non-zero
    /// group's words and scale in front of the text built so far. For 1250 the group 250 gives "Two
    /// Hundred Fifty", then the group 1 gives "One Thousand", producing "One Thousand Two Hundred
    /// Fifty". Zero groups are skipped, so 1000050 gives "One Million Fifty".
    /// </summary>
    private static string Words(long number)
    {
        if (number == 0)
        {
            return "Zero";
        }
        string words = "";
        for (int scale = 0; number > 0; scale++, number /= 1000)
        {
            int part = (int)(number % 1000);
            if (part > 0)
            {
                // Values below twenty come straight from Ones. Any other value is a tens word plus
                // a ones word, and the trailing blank left when the units digit is zero is removed
                // by Trim.
                string partWords = (part >= 100 ? Ones[part / 100] + " Hundred " : "")
                    + (part % 100 < 20 ? Ones[part % 100] : Tens[part % 100 / 10] + " " + Ones[part % 10]);
                words = partWords.Trim() + Scales[scale] + " " + words;
            }
        }
        return words.Trim();
    }

    public string GetConfiguration(string key)
    {
        // A missing key gives "" rather than null.
        return ConfigurationManager.AppSettings[key] ?? "";
    }

    /// <summary>Appends a line to App_Data/Log/ErrorLog_yyyyMMdd.txt, with the user and screen when given.</summary>
    public void AddToLogFile(string message, Exception ex, string userCode, string screen)
    {
        // CreateDirectory does nothing when the folder already exists, so every call can run it.
        // The file name uses the local date, so each day starts a new file, and AppendAllText
        // creates that file on first use.
        string folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Log");
        Directory.CreateDirectory(folder);
        // User and screen are each followed by a blank, and TrimStart removes the leading blank
        // when userCode is empty. An exception is written on its own line in its ToString form,
        // stack trace included.
        File.AppendAllText(Path.Combine(folder, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (userCode + " " + screen + " ").TrimStart() + message
            + (ex == null ? "" : Environment.NewLine + ex) + Environment.NewLine);
    }

    public bool ConvertToDate(string text, ref DateTime date, string format)
    {
        // The text must match the format exactly, under the invariant culture. On failure the
        // method returns false and date is overwritten with DateTime.MinValue.
        return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    /// <summary>HMAC-SHA256 of the message's UTF-8 bytes keyed with the key's: lower-case hex when hex, else Base64.</summary>
    public string GetHMACSHA256(string message, string key, bool hex)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
        {
            byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
            // Hex gives 64 lower-case characters, two per byte of the 32-byte hash. Base64 gives
            // 44 characters.
            return hex ? string.Concat(hash.Select(b => b.ToString("x2"))) : Convert.ToBase64String(hash);
        }
    }
}
