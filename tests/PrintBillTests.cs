/*
 * End-to-end tests of the bill print page. Before every test the constructor reloads the database
 * schema and the seed data through psql. Each test then requests the running page over HTTP as a
 * browser would, turns the returned PDF into text with pdftotext, and checks lines in it. Tests
 * also read or change rows with SQL to check print counts and to set up cases. Parallel runs are
 * turned off for the whole assembly because every test shares one database, one server and one
 * template file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test reloads the schema and tests/seed.sql, then asks the page running on 127.0.0.1:8080 (bash start.sh) as a browser would.
public class PrintBillTests
{
    /// <summary>
    /// The server must already be listening here before the tests start.
    /// </summary>
    const string Page = "http://127.0.0.1:8080/Billing/PrintBill.aspx";
    static readonly string Root = FindRoot();
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own cookie container and
    /// therefore its own ASP.NET session. Within a test the cookies tie the requests together, as
    /// in the GET and then POST of the print-button test.
    /// </summary>
    readonly HttpClient _browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public PrintBillTests()
    {
        // The schema is loaded before the seed, so every test starts from the same rows and print
        // counts.
        Psql("-f", Path.Combine(Root, "src/App_Data/schema.sql"));
        Psql("-f", Path.Combine(Root, "tests/seed.sql"));
    }

    /// <summary>
    /// Walks up from the test output folder to the first ancestor that holds start.sh, which is
    /// taken as the repository root.
    /// </summary>
    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>
    /// Input is written and then stdin is closed so that the process sees end of input. Stdout is
    /// read to the end before waiting for exit. A non-zero exit code fails the test, with stderr as
    /// the message.
    /// </summary>
    static string Run(string file, string input, params string[] args)
    {
        var info = new ProcessStartInfo(file) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in args) info.ArgumentList.Add(arg);
        // psql takes its password from this environment variable, so no prompt is shown.
        info.Environment["PGPASSWORD"] = "cas";
        using var process = Process.Start(info);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, file + ": " + process.StandardError.ReadToEnd());
        return output;
    }

    /// <summary>
    /// -q and -tA print bare, unaligned values, so a single-value query returns just its value,
    /// such as "1". ON_ERROR_STOP makes a failing statement end with a non-zero exit, which Run
    /// turns into a failed assertion.
    /// </summary>
    static string Psql(params string[] args) =>
        Run("psql", "", new[] { "-q", "-tA", "-v", "ON_ERROR_STOP=1", "-h", "127.0.0.1", "-U", "cas", "cas" }.Concat(args).ToArray()).Trim();

    static string Sql(string command) => Psql("-c", command);

    /// <summary>
    /// Gives the same lower-case hex as GenFunction.GetHMACSHA256 in hex mode. The tests build the
    /// message from the bill number followed by the outlet code, such as "2OU2" for bill 2 at OU2,
    /// or from the bill and refund numbers, such as "32".
    /// </summary>
    static string Hmac(string message)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("ElAPISession"));
        return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(message))).ToLowerInvariant();
    }

    // The response's PDF as pdftotext reads it, its columns kept, runs of blanks made one.
    static string PdfText(HttpResponseMessage response)
    {
        // The media type and the %PDF header are checked first, so an error page fails here
        // instead of failing inside pdftotext.
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        byte[] pdf = response.Content.ReadAsByteArrayAsync().Result;
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, pdf);
        // -layout keeps table columns on one line and "-" sends the text to stdout. Runs of blanks
        // and tabs are collapsed so that assertions can use single spaces, as in "Total 450.00
        // 0.00 450.00".
        return Regex.Replace(Run("pdftotext", "", "-layout", file, "-"), "[ \t]+", " ");
    }

    string Print(string query) => PdfText(_browser.GetAsync(Page + "?" + query).Result);

    /// <summary>
    /// Used for answers that are not PDFs. GetStringAsync throws on a non-success status, so a
    /// refusal must still come back with a success status.
    /// </summary>
    string Body(string query) => _browser.GetStringAsync(Page + "?" + query).Result;

    [Fact]
    public void BillPrintsHeadingPatientItemsTotalsAndWordsAndCountsThePrint()
    {
        // A first print of bill 2 shows the plain heading, the items and the totals. 450 is
        // spelled "Four Hundred Fifty" with no "and".
        string text = Print("ReqType=BL_PrintBill&Bill_SLNO=2");
        Assert.Contains("Cylaza General Hospital", text);
        Assert.Contains("CASH BILL", text);
        Assert.Contains("Bill No: OP/B0002 Bill Date: 02/12/2026 11:00", text);
        Assert.Contains("Name: Mr. John Mathew Age/Sex: 46 Y / Male", text);
        Assert.Contains("Doctor: Dr Meera Nair MS", text);
        Assert.Contains("1 Consultation 1.00 300.00 300.00 0.00 300.00", text);
        Assert.Contains("2 Dressing 2.00 75.00 150.00 0.00 150.00", text);
        Assert.Contains("Total 450.00 0.00 450.00", text);
        Assert.Contains("Payable Amount: 450.00", text);
        Assert.Contains("Rupees Four Hundred Fifty Only", text);
        Assert.DoesNotContain("Duplicate Bill", text);
        // One print raises the count from the seeded 0 to 1.
        Assert.Equal("1", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
    }

    [Fact]
    public void BillWithDiscountAndPackagePrintsThePackageUnderItsHeading()
    {
        string text = Print("ReqType=BL_PrintBill&Bill_SLNO=1");
        Assert.Contains("1 Complete Blood Count 2.00 250.00 500.00 50.00 450.00", text);
        Assert.Contains("Cardiac Checkup Package 500.00 0.00 500.00", text);
        Assert.Contains("3 ECG 1.00", text);
        Assert.Contains("4 Echo Screening 1.00", text);
        Assert.Contains("Total 1600.00 50.00 1550.00", text);
        Assert.Contains("Rupees One Thousand Five Hundred Fifty Only", text);
    }

    [Theory]
    [InlineData("C_NS_PrintBill")]
    [InlineData("M_LR_PrintBill")]
    [InlineData("M_NS_PrintBill")]
    public void OtherModulesPrintTheSameBill(string reqType)
    {
        // Each of these request types prints the same bill and also counts the print.
        string text = Print("ReqType=" + reqType + "&Bill_SLNO=2");
        Assert.Contains("Bill No: OP/B0002", text);
        Assert.Contains("Total 450.00 0.00 450.00", text);
        Assert.Equal("1", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
    }

    [Fact]
    public void CounterPrintNamesTheCounter()
    {
        // The oucode parameter selects the outlet whose counter name is printed.
        Assert.Contains("Counter: Counter Two", Print("ReqType=M_CA_PrintBill&Bill_SLNO=2&oucode=OU2"));
    }

    [Fact]
    public void DuplicateBillFromAPrintCountAboveOneUnlessTheUserMayPrintOriginals()
    {
        // The first two prints carry no label and the third does, by which time the count has
        // reached 3.
        Assert.DoesNotContain("Duplicate Bill", Print("ReqType=BL_PrintBill&Bill_SLNO=2"));
        Assert.DoesNotContain("Duplicate Bill", Print("ReqType=BL_PrintBill&Bill_SLNO=2"));
        Assert.Contains("Duplicate Bill", Print("ReqType=BL_PrintBill&Bill_SLNO=2"));
        Assert.Equal("3", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
        // A user_menu row granting the original-print right to user U1 of hospital H1 removes the
        // label even at a higher count.
        Sql("INSERT INTO user_menu VALUES ('H1', 'U1', 'BL', 'S', 'ALLOW_ORIGINAL_BILL_PRINT')");
        Assert.DoesNotContain("Duplicate Bill", Print("ReqType=BL_PrintBill&Bill_SLNO=2"));
    }

    [Fact]
    public void ReprintNewPrintsQuantitiesAndAmountsLessTheRefund()
    {
        // ReprintNew=Y prints bill 1 net of its refund. Blood Count drops from 2 units to 1 and
        // its discount halves from 50 to 25, so its net is 250 − 25 = 225. The total is 1350 − 25
        // = 1325, and the payable amount uses a thousands separator.
        string text = Print("ReqType=BL_PrintBill&Bill_SLNO=1&ReprintNew=Y");
        Assert.Contains("1 Complete Blood Count 1.00 250.00 250.00 25.00 225.00", text);
        Assert.Contains("2 X-Ray Chest 1.00 600.00 600.00 0.00 600.00", text);
        Assert.Contains("Total 1350.00 25.00 1325.00", text);
        Assert.Contains("Payable Amount: 1,325.00", text);
    }

    [Fact]
    public void GstLabelsFollowTheHospitalsSetting()
    {
        string text = Print("ReqType=BL_PrintBill&Bill_SLNO=2");
        Assert.Contains("VAT Registration Number 32ABCDE1234F1Z5", text);
        Assert.Contains("Cgst Total 0.00", text);
        Assert.Contains("Tax Amount 0.00", text);
        // Tax splits are set on bill 2 so that the tax columns have non-zero totals.
        Sql("UPDATE bill_detl SET bdn_taxsplit1 = 18, bdn_taxsplit2 = 18 WHERE bm_slno = 2");
        string template = Path.Combine(Root, "src/Html/BillPage.htm"), html = File.ReadAllText(template);
        try
        {
            // The template's hidden Amt columns are made visible by replacing text in the file.
            // The finally block restores the original even when the assertion fails, so later
            // tests see the unchanged template.
            File.WriteAllText(template, html.Replace(" Amt\" Visible=\"false\"", " Amt\" Visible=\"true\""));
            Assert.Contains("Total 450.00 0.00 450.00 36.00 36.00", Print("ReqType=BL_PrintBill&Bill_SLNO=2"));
        }
        finally
        {
            File.WriteAllText(template, html);
        }
        // With the hospital's GST flag set to 'N', the registration number and the tax labels
        // disappear.
        Sql("UPDATE multihospital SET mhc_gst = 'N' WHERE mh_code = 'H1'");
        text = Print("ReqType=BL_PrintBill&Bill_SLNO=2");
        Assert.DoesNotContain("VAT Registration Number", text);
        Assert.DoesNotContain("Cgst Total", text);
        Assert.DoesNotContain("Tax Amount", text);
    }

    [Fact]
    public void ApiPrintsTheBillForTheRightSessionOnly()
    {
        // The API request carries HoCode and the Session hash instead of a signed-in session, and
        // the bill prints under the portal user's name.
        string text = Print("ReqType=BL_PrintBillAPI&Bill_SLNO=2&oucode=OU2&HoCode=H1&Session=" + Hmac("2OU2"));
        Assert.Contains("Bill No: OP/B0002", text);
        Assert.Contains("Printed by: Portal User", text);
        // A hash built from the wrong outlet is answered with text starting "Authentication
        // failed" instead of a PDF.
        Assert.StartsWith("Authentication failed", Body("ReqType=BL_PrintBillAPI&Bill_SLNO=2&oucode=OU2&HoCode=H1&Session=" + Hmac("2OU1")));
        // A request naming hospital H2 is refused for bill 2 even after H2 gets a portal settings
        // row.
        Sql("INSERT INTO portal_settings VALUES ('H2', 'U2')");
        Assert.StartsWith("Authentication failed", Body("ReqType=BL_PrintBillAPI&Bill_SLNO=2&oucode=OU2&HoCode=H2&Session=" + Hmac("2OU2")));
        // Refused requests do not count: only the first, accepted print is counted.
        Assert.Equal("1", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
    }

    [Fact]
    public void ApiForAHospitalWithoutPortalSettingsPrintsNothingAndLogs()
    {
        // The log name matches AddToLogFile's daily name. The file's length is recorded first, so
        // only text appended by this request is searched.
        string log = Path.Combine(Root, "src/App_Data/Log/ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        long before = File.Exists(log) ? new FileInfo(log).Length : 0;
        // The bill is moved to H2, which has no portal settings row in the seed.
        Sql("UPDATE bill_mast SET mh_code = 'H2' WHERE bm_slno = 2");
        var response = _browser.GetAsync(Page + "?ReqType=BL_PrintBillAPI&Bill_SLNO=2&oucode=OU2&HoCode=H2&Session=" + Hmac("2OU2")).Result;
        // No PDF is produced: the answer is HTML, and the print count stays 0.
        Assert.Equal("text/html", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("0", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
        Assert.Contains("BL_PrintBillAPI: Portal User is not configured in portal settings", File.ReadAllText(log).Substring((int)before));
    }

    [Fact]
    public void PrintButtonPrintsTheBillThePageHolds()
    {
        string form = _browser.GetStringAsync(Page).Result;
        // Collects the name and value of every self-closing input, hidden page-state fields
        // included. The collected form is then posted back as a postback of the Print button.
        var fields = Regex.Matches(form, "<input [^>]*?name=\"([^\"]+)\"[^>]*?(?:value=\"([^\"]*)\")?\\s*/>")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        Assert.Equal("Print", fields["btPrint"]);
        // The hidden bill field picks the bill that the post prints.
        fields["hfbmcslno"] = "2";
        string text = PdfText(_browser.PostAsync(Page, new FormUrlEncodedContent(fields)).Result);
        Assert.Contains("Bill No: OP/B0002", text);
        Assert.Equal("1", Sql("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = 2"));
    }

    [Fact]
    public void RefundBalancePrintsBilledRefundedAndBalancePerItemWithTotals()
    {
        // Refund 2 of bill 3 lists each item's billed quantity and amount, refunded quantity and
        // amount, and the balance. For Blood Sugar that is 4 − 1 = 3 units and 400 − 100 = 300.
        string text = Print("ReqType=OP_PrintRefundDetl&bmcslno=3&rfcslno=2");
        Assert.Contains("Bill No: OP/B0003", text);
        Assert.Contains("Refund No: RF0002 Refund Date: 05/12/2026 12:00 Refund Amount: 600.00", text);
        Assert.Contains("1 Blood Sugar 4.00 400.00 1.00 100.00 3.00 300.00", text);
        Assert.Contains("2 Urine Routine 2.00 300.00 0.00 0.00 2.00 300.00", text);
        // The totals agree with the three lines asserted here: refunded quantity 1 + 0 + 1 = 2,
        // refunded amount 100 + 0 + 500 = 600, balance quantity 3 + 2 + 0 = 5 and balance amount
        // 300 + 300 + 0 = 600.
        Assert.Contains("Total 2.00 600.00 5.00 600.00", text);
    }

    [Fact]
    public void RefundBalanceOfAnItemRefundedInFullIsZero()
    {
        // An item refunded in full shows zero for both its balance quantity and its balance
        // amount.
        Assert.Contains("3 Ultrasound 1.00 500.00 1.00 500.00 0.00 0.00", Print("ReqType=OP_PrintRefundDetl&bmcslno=3&rfcslno=2"));
    }

    [Fact]
    public void RefundBalanceApiPrintsForTheRightSessionOnly()
    {
        // For the refund API the hash message is the bill number followed by the refund number.
        Assert.Contains("1 Blood Sugar 4.00 400.00 1.00 100.00 3.00 300.00",
            Print("ReqType=OP_PrintRefundDetlAPI&bmcslno=3&rfcslno=2&HoCode=H1&Session=" + Hmac("32")));
        Assert.StartsWith("Authentication failed", Body("ReqType=OP_PrintRefundDetlAPI&bmcslno=3&rfcslno=2&HoCode=H1&Session=" + Hmac("31")));
        Sql("INSERT INTO portal_settings VALUES ('H2', 'U2')");
        Assert.StartsWith("Authentication failed", Body("ReqType=OP_PrintRefundDetlAPI&bmcslno=3&rfcslno=2&HoCode=H2&Session=" + Hmac("32")));
    }

    [Fact]
    public void PettyCashVouchersPrintTheirOwnValuesAndAmountInWords()
    {
        // Voucher 1's amount has paise, so the amount in words carries a coin part.
        string text = Print("ReqType=BL_PettyCash&pccSlno=1");
        Assert.Contains("Voucher No: PC0001 Date: 06/12/2026", text);
        Assert.Contains("Paid To: City Stationers Account Head: Office Stationery", text);
        Assert.Contains("Amount: 1,250.50", text);
        Assert.Contains("Rupees One Thousand Two Hundred Fifty and Fifty Paise Only", text);
        Assert.Contains("Narration: Printer paper and toner", text);
        Assert.Contains("Prepared by: Billing User", text);
        // Voucher 2 is a whole amount, so no paise part is printed.
        text = Print("ReqType=BL_PettyCash&pccSlno=2");
        Assert.Contains("Voucher No: PC0002", text);
        Assert.Contains("Rupees Seven Hundred Eighty Only", text);
    }

    [Fact]
    public void InvestigationOrdersPrintThePatientAndOrders()
    {
        // Orders are picked by patient, hospital, order date, type and consulting doctor. Orders
        // outside those filters must not appear.
        string text = Print("ReqType=INVESTIGATIONORDERS&PT_NO=P1001&mhCode=H1&OrderDate=08/12/2026&type=LAB&ConsltDr=D1");
        Assert.Contains("Name: Mr. John Mathew Age/Sex: 46 Y / Male", text);
        Assert.Contains("Order Date: 08/12/2026 Consulting Doctor: Dr Arun Kumar", text);
        Assert.Contains("1 L001 Complete Blood Count 1.00", text);
        Assert.Contains("2 L005 Liver Function Test 1.00", text);
        Assert.DoesNotContain("CT Brain", text);
        Assert.DoesNotContain("Thyroid Profile", text);
        Assert.DoesNotContain("Serum Creatinine", text);
    }

    [Fact]
    public void InvestigationOrdersAreNarrowedByDateTypeAndDoctor()
    {
        const string query = "ReqType=INVESTIGATIONORDERS&PT_NO=P1001&mhCode=H1";
        // Requires the Serum Creatinine order to be followed by a blank line, so no second order
        // is listed after it. The appended "\n" supplies that line break even when the order is
        // the last line of the text.
        Assert.Matches(@"1 L007 Serum Creatinine[^\n]*\n(?![^\n]*\S)", Print(query + "&OrderDate=09/12/2026&type=LAB&ConsltDr=D1") + "\n");
        // Changing only the type to RAD swaps the lab orders for radiology ones.
        string text = Print(query + "&OrderDate=08/12/2026&type=RAD&ConsltDr=D1");
        Assert.Contains("1 R002 CT Brain", text);
        Assert.DoesNotContain("Complete Blood Count", text);
        // Changing only the doctor gives that doctor's lab orders instead.
        text = Print(query + "&OrderDate=08/12/2026&type=LAB&ConsltDr=D2");
        Assert.Contains("1 L006 Thyroid Profile", text);
        Assert.DoesNotContain("Complete Blood Count", text);
    }
}
