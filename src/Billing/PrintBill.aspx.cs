/*
 * Renders bills, refund-balance slips, petty-cash vouchers and investigation orders as PDF
 * documents written straight into the HTTP response. Each printer loads an HTML template from the
 * site's Html folder and has _genFun stamp the hospital heading into it. It then replaces
 * bracketed placeholders such as [Bill No] with values read through the business classes, and
 * builds an item table from the template's [item List] print-table definition. PrintBill does all
 * of this by hand and also handles refunds, package grouping, GST splits and the print count. The
 * other printers share ReadTemplate, FillPrintTable, FormatCell and WritePdf, and every printer
 * catches and logs its own exceptions.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Cylaza.Mediware.CAS.Domain;

using System.Text;

public partial class Billing_PrintBill : System.Web.UI.Page
{
    /// <summary>
    /// Builds the PDF for bill billslno from BillPage.htm. BL_BilledDetails returns the bill lines:
    /// row 0 supplies every header field, and each row becomes a line of the item table. Running
    /// totals gathered while the lines are written feed the summary placeholders afterwards. With
    /// RefundNewBillPrint set, each line's quantity, gross, discount, tax and cess are reduced by
    /// what was already refunded. Payable, claim, copay, deductible and pending amounts are also
    /// reduced by the bill's refundable totals. After rendering, the stored print count rises by
    /// one. Any exception ends the work and is logged.
    /// </summary>
    private void PrintBill(string billslno, bool RefundNewBillPrint = false)
    {

        BillingBLL _billBLL;
        System.Data.DataTable _templateDt = new System.Data.DataTable();
        System.Data.DataTable currencydt;
        string htmlTemplate = "";
        System.Data.DataTable ptinfo;
        Cylaza.Mediware.CAS.Domain.RegistrationBLL _regBLL;
        System.Text.StringBuilder dethtmloutput;
        // Serial number for the Sl# column. It advances for stand-alone lines and printed package
        // lines, and it restarts when the Other Procedures block begins.
        int slno = 0;
        _billBLL = new BillingBLL();
        ptinfo = new DataTable();
        dethtmloutput = new System.Text.StringBuilder();
        string panCardDetails;
        // Set once the Other Procedures separator row has been written, so that separator appears
        // at most once per bill.
        bool tblhidden = false;
        StreamReader templateReader;
        Cylaza.Mediware.CAS.Domain.PrintTable _prt;
        Cylaza.Mediware.CAS.Domain.PrintTableList _prtlist;
        string currency = "";
        string coinnotation = "";
        panCardDetails = "";
        _regBLL = new Cylaza.Mediware.CAS.Domain.RegistrationBLL();
        _prtlist = new PrintTableList();
        _prt = new PrintTable();
        dethtmloutput.Append("");
        // Running CGST and SGST totals across all bill lines, net of refunded split amounts. They
        // feed the CGSTAmt/SGSTAmt footer cells and the [cgsttot]/[sgsttot] placeholders.
        decimal sgstotamt = 0, cgstotamt = 0;
        try
        {


            spTitle.InnerText = "Print Preview";
            // Templates live in the Html folder under the application root; MapPath("~") gives
            // that root's physical path on the server.
            string fpath = (Server.MapPath("~") + "\\Html\\");
            FileInfo fri;

            DataTable dtdiscdetails;
            string qty, discountpercentage, discountAmount, customertax, cess;
            string dedamt, copdedby;
            string totalTax, totalCess, totalNetAmt, totalGross, totalDiscount;
            // grossamount and netamount are the per-line figures printed and summed. rowNetAmt is
            // the stored line net and is used only to work out the refund balance.
            decimal grossamount, netamount, rowNetAmt, calcDiscount;
            decimal cgstAmt, sgstAmt;
            // Refund-side figures for the current line. They are reset to 0 at the top of every
            // iteration so one line's refund never carries into the next.
            decimal refundAmt, refundTax, disAmount, cgstDisAmt, sgstDisAmt, refundCess;
            decimal refundedQty, balanceQty, balanceAmt, refundDiscShare;
            decimal dedAmount, amtaftdisc, grossAmt, copayAmount, afterdisc;
            // Sum of NetAmt over uninsured scheme lines, kept as a double and converted to decimal
            // for [noninsamt].
            double totalamtAftDisc;
            string gstable;
            string fieldId;
            fri = new FileInfo(fpath + "BillPage.htm");
            // OpenText throws when BillPage.htm is absent. The outer catch then logs the error and
            // no PDF is produced.
            templateReader = fri.OpenText();



            // HtmlDecode turns entity-encoded characters in the file into their literal form
            // before any search. This lets the bracketed placeholders and the marker comments such
            // as <!--[Uppercase=Y]--> be matched as plain text.
            htmlTemplate = Server.HtmlDecode(templateReader.ReadToEnd());
            templateReader.Close();
            // The hospital heading is filled first, and every later step works on the string it
            // leaves behind.
            _genFun.HospitalInformation(ref htmlTemplate, "");
            // One row per bill line. Header fields below are always read from row 0, while the
            // item loop walks every row. When no row comes back, nothing is written to the
            // response and the print count is not touched.
            _templateDt = _billBLL.BL_BilledDetails(billslno, "");

            // Builds the list of print tables from the template text. The [item List] table is
            // taken from it by name when the item table is written.
            _prtlist = _genFun.GetPrintTable(htmlTemplate);

            Cylaza.Mediware.CAS.Core.Criteria _selectCriteria = new Cylaza.Mediware.CAS.Core.Criteria();
            _selectCriteria.Clear();
            // Selects the hospital record whose MH_Code equals the session's HoCode; only the
            // first returned row is read.
            _selectCriteria.Add("MH_Code", "=", Session["HoCode"], " ");
            Cylaza.Mediware.CAS.Domain.MultiHospitalBLL staxinfo = new Cylaza.Mediware.CAS.Domain.MultiHospitalBLL();
            System.Data.DataTable gsttablecheck = staxinfo.RetrieveAsDt(_selectCriteria);
            // gstable defaults to N when no hospital record exists. Any other value turns on the
            // VAT registration and the tax and cess block further down, and only an exact Y also
            // prints the CGST/SGST totals.
            gstable = "N";
            if (gsttablecheck.Rows.Count != 0)
            {
                gstable = gsttablecheck.Rows[0]["MHC_GST"].ToString();
            }


            // The currency name and coin notation are passed to NumberToWords for the
            // amount-in-words placeholders. With no currency row both stay empty. Concatenating a
            // cell with "" turns DBNull into text without a cast.
            currencydt = new Cylaza.Mediware.CAS.Domain.OPBillBLL().GetCurrencyAsDt();
            if (currencydt.Rows.Count > 0)
            {
                currency = currencydt.Rows[0]["CURRANCY"] + "";
                coinnotation = currencydt.Rows[0]["COINNOTATION"] + "";
            }
            bool uppercaseYes = false;
            // The template opts into upper-case text with this HTML comment. Without it, names and
            // descriptions are converted to proper case, so the database casing is never printed
            // as stored for those fields.
            if (htmlTemplate.Contains("<!--[Uppercase=Y]-->"))
            {
                uppercaseYes = true;
            }

            int packageDtlPrint = 0;
            // PackageDtlPrint app setting: 1 lists the lines inside a package, and any other value
            // leaves them out. A missing setting converts to 0. A non-numeric one throws, which
            // the outer catch logs, and nothing is printed.
            packageDtlPrint = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["PackageDtlPrint"]);

            // All bill content is produced inside this check, so an unknown bill number writes no
            // response body and leaves the print count as it was.
            if (_templateDt.Rows.Count > 0)
            {


                // patinfo 
                if (Strings.StrComp(_templateDt.Rows[0]["PT_NO"].ToString(), "", CompareMethod.Text) != 0)
                {
                    // For registered patients, the patient lookup only decides whether the patient
                    // block is filled; every value written still comes from the bill row. If the
                    // lookup returns no row, the patient placeholders in this branch are left as
                    // they are.
                    ptinfo = _billBLL.BL_Patientinfo(_templateDt.Rows[0]["PT_NO"].ToString(), "", false, "");

                    if (ptinfo.Rows.Count > 0)
                    {

                        htmlTemplate = htmlTemplate.Replace("[Patient Id]", Convert.ToString(_templateDt.Rows[0]["PT_NO"]));

                        if (uppercaseYes)
                        {
                            // The alias loses its dots and gets a single ". " separator, so "Mr."
                            // and "Mr" both print as "Mr. " before the name. The whole string is
                            // then upper-cased.
                            htmlTemplate = htmlTemplate.Replace("[PatientName]", Strings.StrConv(_templateDt.Rows[0]["SAC_ALIAS"].ToString().Replace(".", "") + ". " + _templateDt.Rows[0]["PTC_NAME"], VbStrConv.Uppercase, 0));
                        }
                        else
                        {
                            // Proper case capitalises the first letter of each word and lowercases
                            // the rest, so an all-caps stored name prints with only initial
                            // capitals.
                            htmlTemplate = htmlTemplate.Replace("[PatientName]", Strings.StrConv(_templateDt.Rows[0]["SAC_ALIAS"].ToString().Replace(".", "") + ". " + _templateDt.Rows[0]["PTC_NAME"], VbStrConv.ProperCase, 0));

                        }
                        string pAge = "";

                        // Picks the first non-zero unit: years, else months, else days.
                        // Conversion.Val reads the leading number and gives 0 for blank or
                        // non-numeric text. Example: year 0, month 7, day 12 prints "7 M". When
                        // all three are 0, the year text is printed, e.g. "0 Y".
                        if (Conversion.Val(_templateDt.Rows[0]["PTN_YEARAGE"].ToString()) > 0)
                        {
                            pAge = _templateDt.Rows[0]["PTN_YEARAGE"].ToString() + " Y";
                        }
                        else if (Conversion.Val(_templateDt.Rows[0]["PTN_MONTHAGE"].ToString()) > 0)
                        {
                            pAge = _templateDt.Rows[0]["PTN_MONTHAGE"].ToString() + " M";
                        }
                        else if (Conversion.Val(_templateDt.Rows[0]["PTN_DAYAGE"].ToString()) > 0)
                        {
                            pAge = _templateDt.Rows[0]["PTN_DAYAGE"].ToString() + " D";
                        }
                        else
                        {
                            pAge = _templateDt.Rows[0]["PTN_YEARAGE"].ToString() + " Y";
                        }

                        // Age and gender share one placeholder, e.g. "34 Y / Female". GetGender
                        // passes codes other than M and F through unchanged.
                        htmlTemplate = htmlTemplate.Replace("[Age]", pAge + " / " + GetGender(Convert.ToString(_templateDt.Rows[0]["PTC_SEX"])));

                        if (uppercaseYes)
                        {
                            // The two address lines are joined with a comma only when both are
                            // non-blank. Otherwise only the first line is printed, so a second
                            // line stored under an empty first line does not appear.
                            if (Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), "", CompareMethod.Text) != 0 & Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD2"].ToString(), "", CompareMethod.Text) != 0)
                            {
                                htmlTemplate = htmlTemplate.Replace("[Address]", Strings.StrConv(_templateDt.Rows[0]["BMC_LOADD1"].ToString() + "," + _templateDt.Rows[0]["BMC_LOADD2"].ToString(), VbStrConv.Uppercase, 0));
                            }
                            else
                            {
                                htmlTemplate = htmlTemplate.Replace("[Address]", Strings.StrConv(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), VbStrConv.Uppercase, 0));
                            }

                        }
                        else
                        {
                            // The same join rule without case conversion, so the address keeps its
                            // stored casing.
                            if (Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), "", CompareMethod.Text) != 0 & Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD2"].ToString(), "", CompareMethod.Text) != 0)
                            {
                                htmlTemplate = htmlTemplate.Replace("[Address]", _templateDt.Rows[0]["BMC_LOADD1"].ToString() + "," + _templateDt.Rows[0]["BMC_LOADD2"].ToString());
                            }
                            else
                            {
                                htmlTemplate = htmlTemplate.Replace("[Address]", _templateDt.Rows[0]["BMC_LOADD1"].ToString());
                            }
                        }

                        htmlTemplate = htmlTemplate.Replace("[contactno]", _templateDt.Rows[0]["BMC_MOBILENO"].ToString());

                        if (uppercaseYes)
                        {
                            // The patient type description follows the same upper-case or
                            // proper-case rule as the name.
                            htmlTemplate = htmlTemplate.Replace("[Ptype]", Strings.StrConv(_templateDt.Rows[0]["PTC_DESC"].ToString(), VbStrConv.Uppercase, 0));
                        }
                        else
                        {
                            htmlTemplate = htmlTemplate.Replace("[Ptype]", Strings.StrConv(_templateDt.Rows[0]["PTC_DESC"].ToString(), VbStrConv.ProperCase, 0));
                        }

                        // The template's [email] slot is always cleared and never filled.
                        htmlTemplate = htmlTemplate.Replace("[email]", "");
                    }
                    // The PAN card lookup runs only when the template contains [PANCARD] and only
                    // for bills with a patient number. Walk-in bills leave that placeholder as it
                    // is.
                    if (htmlTemplate.IndexOf("[PANCARD]") != -1)
                    {
                        panCardDetails = _regBLL.GetPANCardDetails(_templateDt.Rows[0]["PT_NO"].ToString());
                        htmlTemplate = htmlTemplate.Replace("[PANCARD]", panCardDetails);
                    }
                }
                else
                {
                    // Walk-in bill with no registration number: [Patient Id] is blanked. The other
                    // patient fields come straight from the bill row under the same rules as
                    // above, without the patient lookup.
                    htmlTemplate = htmlTemplate.Replace("[Patient Id]", "");

                    if (uppercaseYes)
                    {
                        htmlTemplate = htmlTemplate.Replace("[PatientName]", Strings.StrConv(_templateDt.Rows[0]["SAC_ALIAS"].ToString().Replace(".", "") + ". " + _templateDt.Rows[0]["PTC_NAME"].ToString(), VbStrConv.Uppercase, 0));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[PatientName]", Strings.StrConv(_templateDt.Rows[0]["SAC_ALIAS"].ToString().Replace(".", "") + ". " + _templateDt.Rows[0]["PTC_NAME"].ToString(), VbStrConv.ProperCase, 0));
                    }

                    string pAge = "";

                    if (Conversion.Val(_templateDt.Rows[0]["PTN_YEARAGE"].ToString()) > 0)
                    {
                        pAge = _templateDt.Rows[0]["PTN_YEARAGE"].ToString() + " Y";
                    }
                    else if (Conversion.Val(_templateDt.Rows[0]["PTN_MONTHAGE"].ToString()) > 0)
                    {
                        pAge = _templateDt.Rows[0]["PTN_MONTHAGE"].ToString() + " M";
                    }
                    else if (Conversion.Val(_templateDt.Rows[0]["PTN_DAYAGE"].ToString()) > 0)
                    {
                        pAge = _templateDt.Rows[0]["PTN_DAYAGE"].ToString() + " D";
                    }
                    else
                    {
                        pAge = _templateDt.Rows[0]["PTN_YEARAGE"].ToString() + " Y";
                    }

                    htmlTemplate = htmlTemplate.Replace("[Age]", pAge + " / " + GetGender(Convert.ToString(_templateDt.Rows[0]["PTC_SEX"])));

                    if (uppercaseYes)
                    {
                        if (Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), "", CompareMethod.Text) != 0 & Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD2"].ToString(), "", CompareMethod.Text) != 0)
                        {
                            htmlTemplate = htmlTemplate.Replace("[Address]", Strings.StrConv(_templateDt.Rows[0]["BMC_LOADD1"].ToString() + "," + _templateDt.Rows[0]["BMC_LOADD2"].ToString(), VbStrConv.Uppercase, 0));
                        }
                        else
                        {
                            htmlTemplate = htmlTemplate.Replace("[Address]", Strings.StrConv(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), VbStrConv.Uppercase, 0));
                        }
                    }
                    else
                    {
                        if (Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD1"].ToString(), "", CompareMethod.Text) != 0 & Strings.StrComp(_templateDt.Rows[0]["BMC_LOADD2"].ToString(), "", CompareMethod.Text) != 0)
                        {
                            htmlTemplate = htmlTemplate.Replace("[Address]", _templateDt.Rows[0]["BMC_LOADD1"].ToString() + "," + _templateDt.Rows[0]["BMC_LOADD2"].ToString());
                        }
                        else
                        {
                            htmlTemplate = htmlTemplate.Replace("[Address]", _templateDt.Rows[0]["BMC_LOADD1"].ToString());
                        }
                    }



                    htmlTemplate = htmlTemplate.Replace("[contactno]", _templateDt.Rows[0]["BMC_MOBILENO"].ToString());

                    if (uppercaseYes)
                    {
                        htmlTemplate = htmlTemplate.Replace("[Ptype]", Strings.StrConv(_templateDt.Rows[0]["PTC_DESC"].ToString(), VbStrConv.Uppercase, 0));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[Ptype]", Strings.StrConv(_templateDt.Rows[0]["PTC_DESC"].ToString(), VbStrConv.ProperCase, 0));
                    }
                    htmlTemplate = htmlTemplate.Replace("[email]", "");
                }
                // Bill number, the date text as stored in Bmd_Datei, and the number prefix are
                // separate placeholders, so the template decides how they are joined.
                htmlTemplate = htmlTemplate.Replace("[Bill No]", _templateDt.Rows[0]["BM_NO"].ToString());
                htmlTemplate = htmlTemplate.Replace("[Bill Date]", _templateDt.Rows[0]["Bmd_Datei"].ToString());
                htmlTemplate = htmlTemplate.Replace("[Bill NoPrefix]", _templateDt.Rows[0]["BMC_billnoprefix"].ToString());
                if (uppercaseYes)
                {
                    // Doctor, department and scheme names follow the template's case rule; the
                    // doctor's qualification below is printed as stored.
                    htmlTemplate = htmlTemplate.Replace("[doctor]", Strings.StrConv(_templateDt.Rows[0]["DOC_NAME"].ToString(), VbStrConv.Uppercase, 0));
                    htmlTemplate = htmlTemplate.Replace("[department]", Strings.StrConv(_templateDt.Rows[0]["DPC_DESC"].ToString(), VbStrConv.Uppercase, 0));
                    htmlTemplate = htmlTemplate.Replace("[SchemeName]", Strings.StrConv(_templateDt.Rows[0]["SCC_DESC"].ToString(), VbStrConv.Uppercase, 0));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[doctor]", Strings.StrConv(_templateDt.Rows[0]["DOC_NAME"].ToString(), VbStrConv.ProperCase, 0));
                    htmlTemplate = htmlTemplate.Replace("[department]", Strings.StrConv(_templateDt.Rows[0]["DPC_DESC"].ToString(), VbStrConv.ProperCase, 0));
                    htmlTemplate = htmlTemplate.Replace("[SchemeName]", Strings.StrConv(_templateDt.Rows[0]["SCC_DESC"].ToString(), VbStrConv.ProperCase, 0));

                }
                htmlTemplate = htmlTemplate.Replace("[DoctorQual]", _templateDt.Rows[0]["DOC_QUAL"].ToString());
                // With no bed number, both the [bed] placeholder and the literal "Bed #" label
                // text are removed. The removal applies anywhere in the template, so every
                // occurrence of that text disappears.
                if (Strings.StrComp(_templateDt.Rows[0]["BDC_NO"].ToString(), "", CompareMethod.Text) != 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[bed]", _templateDt.Rows[0]["BDC_NO"].ToString());
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[bed]", "");
                    htmlTemplate = htmlTemplate.Replace("Bed #", "");
                }
                if (Strings.StrComp(_templateDt.Rows[0]["NSC_DESC"].ToString(), "", CompareMethod.Text) != 0)
                {
                    if (uppercaseYes)
                    {
                        htmlTemplate = htmlTemplate.Replace("[Ward]", Strings.StrConv(_templateDt.Rows[0]["NSC_DESC"].ToString(), VbStrConv.Uppercase, 0));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[Ward]", Strings.StrConv(_templateDt.Rows[0]["NSC_DESC"].ToString(), VbStrConv.ProperCase, 0));
                    }
                }
                else
                {
                    // The same rule applies to the ward: the literal "Ward #" label text is
                    // stripped wherever it appears when the ward description is blank.
                    htmlTemplate = htmlTemplate.Replace("[Ward]", "");
                    htmlTemplate = htmlTemplate.Replace("Ward #", "");
                }

                string cacStr = "";

                // Builds the payment-mode caption. Bmc_Cacr O sets "OP Credit", but any positive
                // cash amount replaces it with "Cash". Card, cheque and credit are then appended
                // with " & ". Example: cash 100 and card 50 gives "Cash & Card". An O bill with
                // only a credit amount gives "OP Credit & Credit". An exception in here keeps
                // whatever caption was built so far.
                try
                {
                    if (_templateDt.Rows.Count > 0 && _templateDt.Rows[0]["Bmc_Cacr"].ToString() == "O")
                    {
                        cacStr = "OP Credit";
                    }
                    if (Conversion.Val(_templateDt.Rows[0]["Bmn_Cash"]) > 0)
                    {
                        cacStr = "Cash";
                    }
                    if (Conversion.Val(_templateDt.Rows[0]["Bmn_Card"]) > 0)
                    {
                        // Interaction.IIf evaluates both arms before choosing. The condition only
                        // tests whether an earlier mode already started the caption.
                        cacStr = Convert.ToString(Interaction.IIf(!(Strings.StrComp(cacStr, "", CompareMethod.Text) == 0), cacStr + " & Card", "Card"));
                    }
                    if (Conversion.Val(_templateDt.Rows[0]["Bmn_Cheque"]) > 0)
                    {
                        cacStr = Convert.ToString(Interaction.IIf(!(Strings.StrComp(cacStr, "", CompareMethod.Text) == 0), cacStr + " & Cheque", "Cheque"));
                    }
                    if (Conversion.Val(_templateDt.Rows[0]["Bmn_Credit"]) > 0)
                    {
                        cacStr = Convert.ToString(Interaction.IIf(!(Strings.StrComp(cacStr, "", CompareMethod.Text) == 0), cacStr + " & Credit", "Credit"));
                    }
                    if (uppercaseYes)
                    {
                        cacStr = Strings.StrConv(cacStr, VbStrConv.Uppercase, 0);
                    }
                }
                catch (Exception)
                {
                }

                // The caption is empty when no mode applies, e.g. a bill other than O with all
                // four amounts at 0.
                htmlTemplate = htmlTemplate.Replace("[CardCredit]", cacStr);

                DataTable userMenu = new DataTable();
                MenuBLL menubll = new MenuBLL();
                bool reprintFlag = false;
                // Loads the session user's menu rows for the BL and S arguments. A row whose
                // CMENU_UNIQUEID is exactly ALLOW_ORIGINAL_BILL_PRINT (binary compare, so
                // case-sensitive) sets reprintFlag.
                userMenu = menubll.GetUserMenuData(Convert.ToString(Session["HoCode"]), Convert.ToString(Session["UserCode"]), Convert.ToString(Session["UserName"]), "BL", "S", "");
                if (userMenu.Rows.Count > 0)
                {
                    // The loop checks every row without breaking early; one match is enough.
                    for (int menuIndex = 0; menuIndex <= userMenu.Rows.Count - 1; menuIndex++)
                    {
                        if (Strings.StrComp(userMenu.Rows[menuIndex]["CMENU_UNIQUEID"].ToString(), "ALLOW_ORIGINAL_BILL_PRINT", CompareMethod.Binary) == 0)
                        {
                            reprintFlag = true;
                        }
                    }
                }
                // The stored print count is raised by one at the end of each render. Once the
                // count is above 1, users without the reprint right get "Duplicate Bill" in
                // [DuplicateBill], and everyone else gets an empty string. Example: count 2
                // without the right prints the caption; count 1 never does.
                int sprintcount = _billBLL.GetPrintCount(billslno);
                if (sprintcount > 1)
                {
                    if (reprintFlag == false)
                    {
                        htmlTemplate = htmlTemplate.Replace("[DuplicateBill]", "Duplicate Bill");
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[DuplicateBill]", "");
                    }
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[DuplicateBill]", "");
                }

                string typeofBill = _templateDt.Rows[0]["BMC_CACR"].ToString();



                if (Strings.StrComp(typeofBill, "O", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Billtype]", "OP CREDIT BILL" + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                }
                else if (Strings.StrComp(typeofBill, "C", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Billtype]", "CASH BILL" + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                }
                else if (Strings.StrComp(typeofBill, "R", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Billtype]", "CREDIT BILL" + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                }
                else if (Strings.StrComp(typeofBill, "M", CompareMethod.Binary) == 0)
                {
                    // For M bills, a non-blank Charity configuration value replaces the default
                    // caption text. The cancelled suffix rule still applies.
                    string CharityConfig = _genFun.GetConfiguration("Charity");
                    if (Strings.StrComp(CharityConfig.Trim(), "", CompareMethod.Text) != 0)
                    {
                        htmlTemplate = htmlTemplate.Replace("[Billtype]", CharityConfig + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[Billtype]", "COMPLIMENTARY BILL" + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                    }
                }
                else if (Strings.StrComp(typeofBill, "I", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Billtype]", "IP CREDIT BILL" + (Information.IsDBNull(_templateDt.Rows[0]["BMC_CANCEL"]) ? "" : Operators.ConditionalCompareObjectEqual(_templateDt.Rows[0]["BMC_CANCEL"], "C", false) ? " (Cancelled)" : ""));
                }

                if (Strings.StrComp(_templateDt.Rows[0]["BMC_IPOP"].ToString(), "I", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[bed]", _templateDt.Rows[0]["BDC_NO"].ToString());
                }
                else
                {
                    // For bills whose BMC_IPOP is not I, the literal " Bed No :" label text is
                    // stripped from the template.
                    htmlTemplate = htmlTemplate.Replace(" Bed No :", "");
                }

                if (Information.IsDBNull(_templateDt.Rows[0]["PKC_DESC"]) == false)
                {
                    // Only < and > are escaped, so angle brackets in the package description
                    // cannot open tags in the generated HTML. A DBNull package clears the
                    // placeholder.
                    htmlTemplate = htmlTemplate.Replace("[Package]", _templateDt.Rows[0]["Pkc_Desc"].ToString().Replace("<", "&lt;").Replace(">", "&gt;"));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[Package]", string.Empty);
                }

                // The customer name prefers Cuc_Name, then B2BCuc_Name. The [Customer] label is
                // printed only when one of them is present, so a bill with neither shows neither
                // label nor value.
                if (Information.IsDBNull(_templateDt.Rows[0]["Cuc_Name"]) == false)
                {
                    if (uppercaseYes)
                    {
                        htmlTemplate = htmlTemplate.Replace("[CustomerName]", Strings.StrConv(_templateDt.Rows[0]["Cuc_Name"].ToString(), VbStrConv.Uppercase, 0));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[CustomerName]", Strings.StrConv(_templateDt.Rows[0]["Cuc_Name"].ToString(), VbStrConv.ProperCase, 0));
                    }

                    htmlTemplate = htmlTemplate.Replace("[Customer]", "Customer");
                }
                else if (Information.IsDBNull(_templateDt.Rows[0]["B2BCuc_Name"]) == false)
                {
                    if (uppercaseYes)
                    {
                        htmlTemplate = htmlTemplate.Replace("[CustomerName]", Strings.StrConv(_templateDt.Rows[0]["B2BCuc_Name"].ToString(), VbStrConv.Uppercase, 0));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[CustomerName]", Strings.StrConv(_templateDt.Rows[0]["B2BCuc_Name"].ToString(), VbStrConv.ProperCase, 0));
                    }

                    htmlTemplate = htmlTemplate.Replace("[Customer]", "Customer");
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[CustomerName]", string.Empty);
                    htmlTemplate = htmlTemplate.Replace("[Customer]", string.Empty);
                }
                if (Conversion.Val(_templateDt.Rows[0]["bmn_token"].ToString()) > 0)
                {


                    // A positive token is printed through Conversion.Val, which drops leading
                    // zeros and any trailing text, e.g. "007" prints as 7. A zero or blank token
                    // removes both the value and its "Token No :" heading.
                    htmlTemplate = htmlTemplate.Replace("[LabToken]", Convert.ToString(Conversion.Val(_templateDt.Rows[0]["bmn_token"].ToString())));
                    htmlTemplate = htmlTemplate.Replace("[LabTokenHead]", "Token No :");
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[LabToken]", string.Empty);

                    htmlTemplate = htmlTemplate.Replace("[LabTokenHead]", string.Empty);
                }

                // Bmc_Empcode decides whether the staff label and employee name appear. IIf turns
                // a DBNull code or name into an empty string before it is used.
                string strEmpCode = Convert.ToString(Interaction.IIf(Information.IsDBNull(_templateDt.Rows[0]["Bmc_Empcode"]), "", _templateDt.Rows[0]["Bmc_Empcode"]));

                if (Strings.StrComp(strEmpCode, "", CompareMethod.Text) != 0)
                {
                    // The fixed label "Employee Name" appears only when an employee code is
                    // present.
                    htmlTemplate = htmlTemplate.Replace("[StaffCredit]", "Employee Name");

                    htmlTemplate = htmlTemplate.Replace("[StaffName]", Convert.ToString(Interaction.IIf(Information.IsDBNull(_templateDt.Rows[0]["EmpName"]), "", _templateDt.Rows[0]["EmpName"])));

                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[StaffCredit]", "");
                    htmlTemplate = htmlTemplate.Replace("[StaffName]", "");
                }



                // The [item List] print table defines which columns appear, their order, titles,
                // and header, item and footer styles. Each field's Id selects the value written in
                // that column's cells.
                _prt = _prtlist.GetPrintTable("[item List]");

                // The item table is assembled in the StringBuilder and later swapped in for the
                // [item List] placeholder as one string.
                dethtmloutput.AppendLine("<table id='tblproList'  cellspacing='0' cellpadding='2' style='" + _prt.TableStyle + "'>");
                dethtmloutput.AppendLine("<thead>");
                dethtmloutput.AppendLine("      <tr style='" + _prt.HeaderRowStyle + "' >");
                // Header cells are written only for visible fields. The same filter is applied to
                // every item and footer row, so the columns stay aligned.
                foreach (PrintField prtrow2 in _prt.Fields)
                {
                    if (prtrow2.Visible == true)
                    {
                        fieldId = prtrow2.Id;
                        if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                        {
                            // Gross and Discount headers carry a [DiscountHead] marker. Once all
                            // lines are summed, the marker becomes class='hideDiscount' when the
                            // bill's total discount is zero or less, so the template's stylesheet
                            // can target those cells.
                            dethtmloutput.AppendLine("        <th [DiscountHead] style='" + prtrow2.HeaderStyle + _prt.HeaderDefaultCellStyle + "'>" + prtrow2.Title + "</th>");
                        }
                        else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("        <th [DiscountHead] style='" + prtrow2.HeaderStyle + _prt.HeaderDefaultCellStyle + "'>" + prtrow2.Title + "</th>");
                        }
                        else
                        {
                            dethtmloutput.AppendLine("        <th style='" + prtrow2.HeaderStyle + _prt.HeaderDefaultCellStyle + "'>" + prtrow2.Title + "</th>");
                        }
                    }
                }
                dethtmloutput.AppendLine("      </tr>");
                dethtmloutput.AppendLine("     </thead>");
                dethtmloutput.AppendLine("     <tbody >");
                // packageOnly becomes true after the first package-branch line, so the package
                // heading row is written once. isPackage becomes true when the Other Procedures
                // block starts, and later package-branch lines then print with full prices.
                bool packageOnly = false;
                bool isPackage = false;
                // Totals are kept as strings and re-parsed on every line. They include every bill
                // line, even lines whose quantity ends up 0 and so get no table row.
                totalGross = "0";
                totalDiscount = "0";
                totalTax = "0";
                totalCess = "0";
                totalNetAmt = "0";
                totalamtAftDisc = 0.0;
                // Select() with no filter returns all rows in table order, which is the order in
                // which lines are printed and numbered.
                foreach (System.Data.DataRow row2 in _templateDt.Select())
                {
                    // A fresh table for each line; it is filled only in refund mode.
                    dtdiscdetails = new System.Data.DataTable();
                    grossamount = 0;
                    balanceQty = 0;
                    refundedQty = 0;
                    rowNetAmt = 0;
                    netamount = 0;
                    // Per-line values are read as text. Disc is applied as a percentage of rate
                    // times quantity. Ded and Co are also applied as percentages (divided by 100),
                    // and only in refund mode.
                    qty = row2["Units"].ToString();
                    discountpercentage = row2["Disc"].ToString();
                    discountAmount = row2["DiscAmt"].ToString();
                    rowNetAmt = Convert.ToDecimal(row2["NetAmt"].ToString());
                    customertax = Convert.ToString(Conversion.Val(row2["taxamt"]));
                    cess = Convert.ToString(Conversion.Val(row2["Bdn_Totcess"]));
                    cgstAmt = Convert.ToDecimal(Conversion.Val(row2["Bdn_Taxsplit1"]));
                    sgstAmt = Convert.ToDecimal(Conversion.Val(row2["Bdn_Taxsplit2"]));
                    dedamt = row2["Ded"].ToString();
                    copdedby = row2["Co"].ToString();

                    // Refund figures default to 0, so outside refund mode the subtractions below
                    // leave the stored discount, tax, cess and split amounts unchanged.
                    refundAmt = 0;
                    refundTax = 0;
                    refundCess = 0;
                    disAmount = 0;
                    calcDiscount = 0;
                    balanceAmt = 0;
                    refundDiscShare = 0;
                    cgstDisAmt = 0;
                    sgstDisAmt = 0;

                    // Refund mode recomputes the line discount from rate, quantity and the
                    // discount percentage. The balance quantity below can then allow for the
                    // discount's share of the refund.
                    if (RefundNewBillPrint)
                    {
                        dedAmount = 0;
                        amtaftdisc = 0;
                        grossAmt = 0;
                        copayAmount = 0;

                        // A blank Disc leaves calcDiscount at 0, so the plain division by rate is
                        // used for the refunded quantity below.
                        if (Strings.StrComp(discountpercentage, "", CompareMethod.Binary) != 0)
                        {
                            // Example: rate 200, quantity 3 and discount 10 give calcDiscount 60,
                            // grossAmt 600 and amtaftdisc 540.
                            calcDiscount = Convert.ToDecimal(row2["Rate"]) * Convert.ToDecimal(qty) * Convert.ToDecimal(discountpercentage) / 100;
                            grossAmt = Convert.ToDecimal(row2["Rate"]) * Convert.ToDecimal(qty);
                            amtaftdisc = grossAmt - calcDiscount;
                            // BMC_COPERBASEDON chooses the deductible base. N and D take it on the
                            // gross, and G takes it on the amount after discount; any other value
                            // leaves the deductible at 0. With Ded 5 and the numbers above, N or D
                            // gives 30 and G gives 27.
                            if (Operators.ConditionalCompareObjectEqual(row2["BMC_COPERBASEDON"], "N", false))
                            {
                                dedAmount = grossAmt * Convert.ToDecimal(dedamt) / 100;
                            }
                            else if (Operators.ConditionalCompareObjectEqual(row2["BMC_COPERBASEDON"], "G", false))
                            {
                                dedAmount = amtaftdisc * Convert.ToDecimal(dedamt) / 100;
                            }
                            else if (Operators.ConditionalCompareObjectEqual(row2["BMC_COPERBASEDON"], "D", false))
                            {
                                dedAmount = grossAmt * Convert.ToDecimal(dedamt) / 100;
                            }

                            afterdisc = grossAmt - dedAmount;

                            // N and D take copay on gross less deductible; other bases take it on
                            // the full gross. For D the discount is then recomputed on what is
                            // left after copay and deductible. Example: gross 600, deductible 30
                            // and Co 20 give copay 114 and calcDiscount (600 - 144) x 10 / 100 =
                            // 45.6.
                            if (Operators.ConditionalCompareObjectEqual(row2["BMC_COPERBASEDON"], "N", false))
                            {
                                copayAmount = afterdisc * Convert.ToDecimal(copdedby) / 100;
                            }
                            else if (Operators.ConditionalCompareObjectEqual(row2["BMC_COPERBASEDON"], "D", false))
                            {
                                calcDiscount = 0;
                                copayAmount = afterdisc * Convert.ToDecimal(copdedby) / 100;
                                calcDiscount = (Convert.ToDecimal(row2["Rate"]) * Convert.ToDecimal(qty) - (copayAmount + dedAmount)) * Convert.ToDecimal(discountpercentage) / 100;
                            }
                            else
                            {
                                copayAmount = Convert.ToDecimal(row2["Rate"]) * Convert.ToDecimal(qty) * Convert.ToDecimal(copdedby) / 100;
                            }
                        }
                        else
                        {
                            calcDiscount = 0;
                        }

                        // Fetches what has already been refunded for this line, keyed by
                        // ProcedureCode and Bmc_Cnt on this bill. When no row comes back,
                        // balanceQty stays 0, so the line ends with quantity 0 and gets no table
                        // row.
                        dtdiscdetails = _billBLL.GetRefundedQuantityRequested(billslno, Convert.ToString(row2["ProcedureCode"]), Convert.ToString(row2["Bmc_Cnt"]), Session["HoCode"].ToString());
                        if (dtdiscdetails.Rows.Count > 0)
                        {
                            // IIf supplies "0" for DBNull before Convert.ToDecimal, so a missing
                            // refund part counts as nothing.
                            refundAmt = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["BDN_REFUNDAMT"]), "0", dtdiscdetails.Rows[0]["BDN_REFUNDAMT"]));
                            refundTax = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["REFUNDTAXAMT"]), "0", dtdiscdetails.Rows[0]["REFUNDTAXAMT"]));
                            disAmount = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["REFUNDDISCOUNTAMT"]), "0", dtdiscdetails.Rows[0]["REFUNDDISCOUNTAMT"]));
                            cgstDisAmt = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["REFUNDSPLIT1"]), "0", dtdiscdetails.Rows[0]["REFUNDSPLIT1"]));
                            sgstDisAmt = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["REFUNDSPLIT2"]), "0", dtdiscdetails.Rows[0]["REFUNDSPLIT2"]));
                            refundCess = Convert.ToDecimal(Interaction.IIf(Information.IsDBNull(dtdiscdetails.Rows[0]["REFUNDCESSAMT"]), "0", dtdiscdetails.Rows[0]["REFUNDCESSAMT"]));
                            if (decimal.Compare(refundAmt, 0) > 0)
                            {
                                // With no discount, the refunded quantity is the refund amount
                                // divided by the rate. Example: rate 200, quantity 3 and refund
                                // 400 give 2 refunded and a balance of 1.
                                if (decimal.Compare(calcDiscount, 0) == 0)
                                {
                                    refundedQty = refundAmt / Convert.ToDecimal(row2["Rate"]);
                                    balanceQty = Convert.ToDecimal(qty) - refundedQty;
                                }
                                else
                                {
                                    if (decimal.Compare(rowNetAmt - refundAmt, 0) > 0)
                                    {
                                        // With a discount, the refund also takes a share of the
                                        // discount in the ratio refundAmt / rowNetAmt, and
                                        // unitprice holds the inverse of that ratio. Example: rate
                                        // 200, quantity 3, discount 60, net 540 and refund 180
                                        // give unitprice 3 and share 20. balanceAmt is then (540 +
                                        // 60) - (180 + 20) = 400, so the balance quantity is 2.
                                        decimal unitprice = rowNetAmt / refundAmt;
                                        refundDiscShare = calcDiscount / unitprice;
                                        balanceAmt = (rowNetAmt + calcDiscount) - (refundAmt + refundDiscShare);
                                    }
                                    else
                                    {
                                        // A refund at or above the stored net leaves balanceAmt at
                                        // or below 0, so the balance quantity stays 0.
                                        balanceAmt = rowNetAmt - refundAmt;
                                    }
                                    if (decimal.Compare(balanceAmt, 0) > 0)
                                    {
                                        // The balance quantity is the remaining amount over the
                                        // rate and can be fractional. Example: 300 / 200 = 1.5,
                                        // which prints as 1.50.
                                        balanceQty = balanceAmt / Convert.ToDecimal(row2["Rate"]);
                                    }
                                }

                            }
                            else
                            {
                                // A refund row with a zero or negative refund amount keeps the
                                // full billed quantity.
                                balanceQty = Convert.ToDecimal(qty);
                            }

                        }

                        // A balance of zero or less gives a printed quantity of 0, which also
                        // keeps the line out of the table.
                        if (decimal.Compare(balanceQty, 0) > 0)
                        {
                            qty = Convert.ToString(balanceQty);
                        }
                        else
                        {
                            qty = Convert.ToString(0);
                        }

                    }
                    // Quantity is always shown with two decimals, e.g. 2 becomes "2.00", with
                    // default regional digit grouping. The arithmetic below re-parses this
                    // formatted text.
                    qty = Strings.FormatNumber(Convert.ToDecimal(qty), 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault);
                    // The discount, tax and cess used for the line and the totals are the stored
                    // figures minus what was refunded of each. Outside refund mode the refunded
                    // values are 0.
                    discountAmount = Convert.ToString(Convert.ToDouble(discountAmount) - Convert.ToDouble(disAmount));
                    customertax = Convert.ToString(Convert.ToDouble(customertax) - Convert.ToDouble(refundTax));
                    cess = Convert.ToString(Convert.ToDouble(cess) - Convert.ToDouble(refundCess));

                    if (RefundNewBillPrint)
                    {
                        if (Conversion.Val(qty) > 0)
                        {
                            // Refund-mode gross is the original units times rate less the refunded
                            // amount and the refunded discount, and only while some quantity
                            // remains. With the earlier example plus a refunded discount of 20,
                            // 600 - (180 + 20) = 400, and net is 400 - (60 - 20) = 360. With no
                            // quantity left, gross stays 0.
                            grossamount = Convert.ToDecimal(Conversion.Val(row2["Units"]) * Conversion.Val(row2["Rate"]) - Convert.ToDouble(decimal.Add(refundAmt, disAmount)));
                        }
                        netamount = Convert.ToDecimal(Convert.ToDouble(grossamount) - Conversion.Val(discountAmount));
                    }
                    else
                    {
                        // Normal prints take gross as the two-decimal quantity times rate, and net
                        // as gross less the stored discount, e.g. 3.00 x 200 - 60 = 540.
                        grossamount = Convert.ToDecimal(qty) * Convert.ToDecimal(row2["Rate"]);
                        netamount = Convert.ToDecimal(Convert.ToDouble(grossamount) - Convert.ToDouble(discountAmount));
                    }

                    // CGST and SGST totals take each line's split amount less its refunded split,
                    // adding through double.
                    cgstotamt = Convert.ToDecimal(Convert.ToDouble(cgstotamt) + Convert.ToDouble(decimal.Subtract(cgstAmt, cgstDisAmt)));
                    sgstotamt = Convert.ToDecimal(Convert.ToDouble(sgstotamt) + Convert.ToDouble(decimal.Subtract(sgstAmt, sgstDisAmt)));
                    // totalNetAmt is accumulated in decimal, while the discount, tax and cess
                    // totals go through double.
                    totalNetAmt = Convert.ToString(decimal.Add(Convert.ToDecimal(totalNetAmt), netamount));
                    // Tax and cess are rounded to decimalCount digits here, before they are added
                    // to totalTax and totalCess, so those totals are sums of the rounded line
                    // values.
                    customertax = Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault);
                    cess = Strings.FormatNumber(cess, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault);
                    totalGross = decimal.Add(Convert.ToDecimal(totalGross), grossamount).ToString();
                    totalDiscount = (Convert.ToDouble(totalDiscount) + Convert.ToDouble(discountAmount)).ToString();
                    totalTax = (Convert.ToDouble(totalTax) + Convert.ToDouble(customertax)).ToString();
                    totalCess = (Convert.ToDouble(totalCess) + Convert.ToDouble(cess)).ToString();
                    // Lines whose quantity ended at 0 are already counted in the totals above but
                    // get no table row.
                    if (Convert.ToDouble(qty) > 0)
                    {

                        // NetAmt of lines that have a scheme code and Insured equal to N adds up
                        // to the non-insured amount printed in [noninsamt]. AndObject evaluates
                        // both conditions.
                        if (Convert.ToBoolean(Operators.AndObject(!Information.IsDBNull(row2["Sc_Code"]), Operators.CompareObjectEqual(row2["Insured"], "N", false))))
                        {
                            totalamtAftDisc = Convert.ToDouble(Operators.AddObject(totalamtAftDisc, row2["NetAmt"]));
                        }
                        // A line outside any package (blank packagecode and DBNull pk_code) gets
                        // its own numbered, fully priced row. Every other line goes to the package
                        // branch below.
                        if (row2["packagecode"].ToString().Trim() == "" & Information.IsDBNull(row2["pk_code"]))
                        {
                            slno = slno + 1;
                            // Item rows use the table's item row style. Each cell joins the
                            // field's own item style with the table's default cell style.
                            dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                            foreach (PrintField prtrow3 in _prt.Fields)
                            {
                                if (prtrow3.Visible == true)
                                {
                                    fieldId = prtrow3.Id;
                                    if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + slno.ToString() + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                    {
                                        // Description is the procedure name with < and > escaped,
                                        // followed by SHORT_CODE in brackets when that column is
                                        // not DBNull.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                    {
                                        // The scheme description falls back to the escaped
                                        // procedure name. It appends the short code and a "CPT :"
                                        // code when those columns are not DBNull.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + (Information.IsDBNull(row2["SCHEME_DESC"]) ? row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") : row2["SCHEME_DESC"].ToString().Replace("<", "&lt;").Replace(">", "&gt;")) + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + (Information.IsDBNull(row2["SCHEME_CPTCODE"]) ? "" : " ( CPT : " + row2["SCHEME_CPTCODE"] + ")") + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + qty + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                    {
                                        // Amounts use decimalCount digits. The last TriState.False
                                        // turns digit grouping off for table cells, while the
                                        // summary placeholders further down use the default
                                        // grouping.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Rate"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                    {
                                        // The Gross cell is marked with [DiscountHead] while the
                                        // running discount total is still zero or less at this
                                        // line. Whether a cell is marked therefore depends on the
                                        // lines written before it.
                                        if (Convert.ToDouble(totalDiscount) <= 0)
                                        {
                                            dethtmloutput.AppendLine("<td  [DiscountHead] style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                    }
                                    else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                    {
                                        if (Convert.ToDouble(totalDiscount) <= 0)
                                        {
                                            // The Discount cell shows the line discount after
                                            // refunds, under the same running-total marking rule
                                            // as Gross.
                                            dethtmloutput.AppendLine("<td   [DiscountHead] style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                    }
                                    else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(netamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                    {
                                        // The Tax column prints the raw tax cell exactly as
                                        // stored, with no number formatting.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                    {
                                        // Cess and the CGST/SGST amount cells print the line's
                                        // stored values. TaxAmt, NetAmount and the footer totals
                                        // are the figures that allow for refunds.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                    {
                                        // The line total is net plus the line's rounded tax; cess
                                        // is not included.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber((Convert.ToDouble(netamount) + Convert.ToDouble(customertax)), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                    {
                                        // CGST% and SGST% both print Bdn_Taxsplitper, the same
                                        // split percentage, with two decimals.
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                    }
                                    else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                    {
                                        dethtmloutput.AppendLine("<td style='" + prtrow3.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                    }
                                }
                            }
                            dethtmloutput.AppendLine("</tr>");



                        }
                        else
                        {
                            // The first package-branch line writes a heading row with the package
                            // description in bold and the package-level figures detlNetamt and
                            // detltotDisAmt. Its Sl# cell is blank and slno does not advance.
                            if (packageOnly == false)
                            {
                                dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                                foreach (PrintField prtrw in _prt.Fields)
                                {
                                    if (prtrw.Visible == true)
                                    {
                                        fieldId = prtrw.Id;
                                        if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                        {
                                            // A DBNull package description gives an empty bold
                                            // heading; otherwise the text is escaped for angle
                                            // brackets.
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'><b>" + (Information.IsDBNull(row2["PKC_DESC"]) ? "" : row2["PKC_DESC"].ToString().Replace("<", "&lt;").Replace(">", "&gt;")) + "</b></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                // AddObject adds the two cells with late-bound
                                                // Visual Basic rules to get the package gross as net
                                                // plus discount. Example: net 900 and discount 100
                                                // show a gross of 1000.
                                                dethtmloutput.AppendLine("<td  [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(Operators.AddObject(row2["detlNetamt"], row2["detltotDisAmt"]), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(Operators.AddObject(row2["detlNetamt"], row2["detltotDisAmt"]), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                dethtmloutput.AppendLine("<td  [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["detltotDisAmt"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["detltotDisAmt"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["detlNetamt"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                        {
                                            // The heading row shows the current line's rounded tax
                                            // under TaxAmt, but its TotalAmt cell stays empty.
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                    }
                                }
                                dethtmloutput.AppendLine("</tr>");
                            }
                            // Lines that have a pk_code but a blank packagecode, arriving after
                            // the first package-branch line, start the Other Procedures block. The
                            // block is a bold separator row followed by this line with full
                            // prices. It runs whatever PackageDtlPrint says, and tblhidden keeps
                            // it to one per bill.
                            if (packageOnly & (tblhidden == false) & row2["packagecode"].ToString().Trim() == "")
                            {
                                // slno restarts here, so the first line after the separator is
                                // numbered 1.
                                slno = 0;
                                dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                                foreach (PrintField prtrw in _prt.Fields)
                                {
                                    if (prtrw.Visible == true)
                                    {
                                        fieldId = prtrw.Id;
                                        if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'><b>Other Procedures</b></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                dethtmloutput.AppendLine("<td [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                dethtmloutput.AppendLine("<td  [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                        {
                                            // The separator row still shows the current line's
                                            // tax, cess and split columns; its money columns stay
                                            // empty.
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                    }
                                }
                                dethtmloutput.AppendLine("</tr>");
                                // The line that triggered the separator takes number 1 and prints
                                // with full prices.
                                slno = slno + 1;
                                dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                                foreach (PrintField prtrw in _prt.Fields)
                                {
                                    if (prtrw.Visible == true)
                                    {
                                        fieldId = prtrw.Id;
                                        if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + slno.ToString() + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + (Information.IsDBNull(row2["SCHEME_DESC"]) ? row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") : row2["SCHEME_DESC"].ToString().Replace("<", "&lt;").Replace(">", "&gt;")) + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + (Information.IsDBNull(row2["SCHEME_CPTCODE"]) ? "" : " ( CPT : " + row2["SCHEME_CPTCODE"] + ")") + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + qty + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Rate"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                dethtmloutput.AppendLine("<td  [DiscountHead]  style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                        {
                                            if (Convert.ToDouble(totalDiscount) <= 0)
                                            {
                                                dethtmloutput.AppendLine("<td  [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                        }
                                        else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(netamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber((Convert.ToDouble(netamount) + Convert.ToDouble(customertax)), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                        }
                                        else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                        {
                                            dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                        }
                                    }
                                }
                                dethtmloutput.AppendLine("</tr>");
                                // Setting isPackage sends later package-branch lines to the fully
                                // priced layout when PackageDtlPrint is 1.
                                tblhidden = true;
                                isPackage = true;
                            }
                            else if (packageDtlPrint == 1)
                            {
                                if (isPackage)
                                {
                                    // Fully priced lines continue the numbering of the Other
                                    // Procedures block.
                                    slno = slno + 1;
                                    dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                                    foreach (PrintField prtrw in _prt.Fields)
                                    {
                                        if (prtrw.Visible == true)
                                        {
                                            fieldId = prtrw.Id;
                                            if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + slno.ToString() + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "' >" + row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + (Information.IsDBNull(row2["SCHEME_DESC"]) ? row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") : row2["SCHEME_DESC"].ToString().Replace("<", "&lt;").Replace(">", "&gt;")) + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + (Information.IsDBNull(row2["SCHEME_CPTCODE"]) ? "" : " ( CPT : " + row2["SCHEME_CPTCODE"] + ")") + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + qty + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Rate"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                            {
                                                if (Convert.ToDouble(totalDiscount) <= 0)
                                                {
                                                    dethtmloutput.AppendLine("<td [DiscountHead]  style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(grossamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                            }
                                            else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                            {
                                                if (Convert.ToDouble(totalDiscount) <= 0)
                                                {
                                                    dethtmloutput.AppendLine("<td [DiscountHead] style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(discountAmount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                            }
                                            else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(netamount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(customertax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber((Convert.ToDouble(netamount) + Convert.ToDouble(customertax)), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                            }
                                            else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                            {
                                                dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                            }
                                        }
                                    }
                                    dethtmloutput.AppendLine("</tr>");
                                }
                                else
                                {
                                    slno = slno + 1;
                                    // With the <!--[PackageOnly]--> marker in the template (found
                                    // past position 0), lines carrying both packagecode and
                                    // pk_code are counted in slno but not written. The visible
                                    // numbers can then skip values.
                                    if (!(htmlTemplate.IndexOf("<!--[PackageOnly]-->") > 0 & (row2["packagecode"].ToString().Trim() != "" & !Information.IsDBNull(row2["pk_code"]))))
                                    {
                                        dethtmloutput.AppendLine("<tr style='" + _prt.ItemRowStyle + "' >");
                                        foreach (PrintField prtrw in _prt.Fields)
                                        {
                                            if (prtrw.Visible == true)
                                            {
                                                fieldId = prtrw.Id;
                                                if (Strings.StrComp(fieldId, "Sl#", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + slno.ToString() + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "Description", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "SchemeDescription", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + (Information.IsDBNull(row2["SCHEME_DESC"]) ? row2["Procedure"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") : row2["SCHEME_DESC"].ToString().Replace("<", "&lt;").Replace(">", "&gt;")) + (Information.IsDBNull(row2["SHORT_CODE"]) ? "" : " (" + row2["SHORT_CODE"] + ")") + (Information.IsDBNull(row2["SCHEME_CPTCODE"]) ? "" : " ( CPT : " + row2["SCHEME_CPTCODE"] + ")") + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "Qty", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + qty + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                                                {
                                                    // Package contents leave unit price, gross,
                                                    // discount, net and total empty, so the money for
                                                    // the package is shown only on its heading row.
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                                                {
                                                    if (Convert.ToDouble(totalDiscount) <= 0)
                                                    {
                                                        dethtmloutput.AppendLine("<td  [DiscountHead]  style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                    }
                                                    else
                                                    {
                                                        dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                    }
                                                }
                                                else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                                                {
                                                    if (Convert.ToDouble(totalDiscount) <= 0)
                                                    {
                                                        dethtmloutput.AppendLine("<td  [DiscountHead]  style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                    }
                                                    else
                                                    {
                                                        dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                    }
                                                }
                                                else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'></td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "Tax", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + row2["tax"] + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Totcess"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(customertax), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber((Convert.ToDouble(netamount) + Conversion.Val(customertax)), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "CGST%", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(cgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "SGST%", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(row2["Bdn_Taxsplitper"], 2, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>");
                                                }
                                                else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                                                {
                                                    dethtmloutput.AppendLine("<td style='" + prtrw.ItemStyle + _prt.ItemDefaultCellStyle + "'>" + Strings.FormatNumber(sgstAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                                                }
                                            }
                                        }
                                        dethtmloutput.AppendLine("</tr>");
                                    }
                                    // From here on packageOnly is true, so no further heading row
                                    // is written for later package-branch lines.
                                    packageOnly = true;
                                }
                            }
                            else
                            {
                                // With PackageDtlPrint not 1, package-branch lines other than the
                                // heading and the first Other Procedures line get no row of their
                                // own. The totals above still include them.
                                packageOnly = true;
                            }
                        }
                    }
                }
                // Footer row: "Total" sits under UnitPrice. Gross, Discount, NetAmount, TaxAmt,
                // Cess, TotalAmt, CGSTAmt and SGSTAmt show the bill-wide sums, and every other
                // visible column gets an empty cell so the row stays aligned.
                dethtmloutput.AppendLine("<tr style='" + _prt.FooterRowStyle + "' >");
                foreach (PrintField prtfoot in _prt.Fields)
                {
                    if (prtfoot.Visible == true)
                    {
                        fieldId = prtfoot.Id;
                        if (Strings.StrComp(fieldId, "UnitPrice", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>Total</td>");
                        }
                        else if (Strings.StrComp(fieldId, "Gross", CompareMethod.Binary) == 0)
                        {
                            if (Convert.ToDouble(totalDiscount) <= 0)
                            {
                                dethtmloutput.AppendLine("<td [DiscountHead]  style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalGross), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                            }
                            else
                            {
                                dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalGross), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                            }
                        }
                        else if (Strings.StrComp(fieldId, "Discount", CompareMethod.Binary) == 0)
                        {
                            if (Convert.ToDouble(totalDiscount) <= 0)
                            {
                                dethtmloutput.AppendLine("<td   [DiscountHead]  style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalDiscount), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                            }
                            else
                            {
                                dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalDiscount), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                            }
                        }
                        else if (Strings.StrComp(fieldId, "NetAmount", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalNetAmt), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else if (Strings.StrComp(fieldId, "TaxAmt", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalTax), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else if (Strings.StrComp(fieldId, "Cess", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalCess), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else if (Strings.StrComp(fieldId, "TotalAmt", CompareMethod.Binary) == 0)
                        {
                            // The footer TotalAmt is total net plus total tax without cess,
                            // matching the per-line TotalAmt rule.
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(Conversion.Val(totalNetAmt) + Conversion.Val(totalTax), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else if (Strings.StrComp(fieldId, "CGSTAmt", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(cgstotamt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else if (Strings.StrComp(fieldId, "SGSTAmt", CompareMethod.Binary) == 0)
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'>" + Strings.FormatNumber(sgstotamt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False) + "</td>");
                        }
                        else
                        {
                            dethtmloutput.AppendLine("<td style='" + prtfoot.FooterStyle + _prt.FooterDefaultCellStyle + "'></td>");
                        }
                    }
                }
                dethtmloutput.AppendLine("</tr>");
                dethtmloutput.AppendLine("        </tbody></table>");
                // The final discount total is known only now, so the markers are swapped here.
                // StringBuilder.Replace rewrites every remaining [DiscountHead] in the header,
                // item and footer rows at once.
                if (Convert.ToDouble(totalDiscount) <= 0)
                {
                    dethtmloutput.Replace("[DiscountHead]", "class='hideDiscount'");
                }
                htmlTemplate = htmlTemplate.Replace("[item List]", dethtmloutput.ToString());
                // [Net Amount] is the sum of the line nets after refunds, rounded to decimalCount
                // digits with default grouping.
                htmlTemplate = htmlTemplate.Replace("[Net Amount]", Strings.FormatNumber(totalNetAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));

                string patientRefund = "0";
                string creditRefund = "0";
                string copayRefund = "0";
                string deductRefund = "0";
                // In refund mode the bill's refundable totals are read once and taken off the
                // stored payable, claim, copay and deductible amounts. Otherwise the four stay "0"
                // and subtract nothing.
                if (RefundNewBillPrint)
                {
                    DataTable refunddt = new DataTable();
                    refunddt = _billBLL.GetRefundDetailsofBill(billslno, Session["HoCode"].ToString());
                    // IsNothing guards against a null table, and only row 0 of the refund details
                    // is read.
                    if (!Information.IsNothing(refunddt) && refunddt.Rows.Count > 0)
                    {
                        patientRefund = Convert.ToString(refunddt.Rows[0]["PATIENTREFUNDABLEAMT"]);
                        creditRefund = Convert.ToString(refunddt.Rows[0]["CREDITREFUNDABLEAMT"]);
                        copayRefund = Convert.ToString(refunddt.Rows[0]["COPAYREFUNDABLEAMT"]);
                        deductRefund = Convert.ToString(refunddt.Rows[0]["DEDUCTREFUNDABLEAMT"]);
                    }
                }

                decimal payableAmt, claimAmt, copayAmt, deductAmt, nonInsuredAmt, grandTotal, pendingAmt;
                // Example: RPN_PTPAYABLE 500 with a patient refund of 50 gives payable 450. That
                // value drives [Payable Amount] and the amount in words.
                payableAmt = Convert.ToDecimal(_templateDt.Rows[0]["RPN_PTPAYABLE"].ToString()) - Convert.ToDecimal(patientRefund);
                claimAmt = Convert.ToDecimal(_templateDt.Rows[0]["BMN_CREDIT"].ToString()) - Convert.ToDecimal(creditRefund);
                copayAmt = Convert.ToDecimal(_templateDt.Rows[0]["RPN_TOTCOPAYMENT"].ToString()) - Convert.ToDecimal(copayRefund);
                deductAmt = Convert.ToDecimal(_templateDt.Rows[0]["BMN_TOTDEDUCT"].ToString()) - Convert.ToDecimal(deductRefund);
                // The double total of uninsured scheme lines becomes the decimal non-insured
                // amount.
                nonInsuredAmt = Convert.ToDecimal(totalamtAftDisc);
                // The grand total is net plus tax plus cess, rounded through FormatNumber and
                // parsed back. Example: 360 + 18.004 + 1.5 = 379.504 becomes 379.50 with
                // decimalCount 2. Unlike the footer TotalAmt, it includes cess.
                decimal sumTotal = Convert.ToDecimal(totalNetAmt) + Convert.ToDecimal(totalTax) + Convert.ToDecimal(totalCess);
                grandTotal = Convert.ToDecimal(Strings.FormatNumber(sumTotal.ToString(), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                // Cash bills (BMC_CACR C) and a non-positive non-insured sum both print 0 for
                // [noninsamt]; the | operator evaluates both tests.
                if (decimal.Compare(nonInsuredAmt, 0) <= 0 | _templateDt.Rows[0]["BMC_CACR"].ToString() == "C")
                {
                    htmlTemplate = htmlTemplate.Replace("[noninsamt]", Strings.FormatNumber(0, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[noninsamt]", Strings.FormatNumber(nonInsuredAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                }
                // [CopDeduct] is copay plus deductible after refunds, e.g. 40 + 10 prints 50.00.
                htmlTemplate = htmlTemplate.Replace("[CopDeduct]", Strings.FormatNumber(copayAmt + deductAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                htmlTemplate = htmlTemplate.Replace("[Claimed Amount]", Strings.FormatNumber(claimAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                // Crrecvd is compared as an object. A value above 0 prints without digit grouping,
                // and anything else prints the literal "0".
                if (Operators.ConditionalCompareObjectGreater(_templateDt.Rows[0]["Crrecvd"], 0, false))
                {
                    htmlTemplate = htmlTemplate.Replace("[Received Amount]", Strings.FormatNumber(_templateDt.Rows[0]["Crrecvd"], Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.False));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[Received Amount]", "0");
                }
                // Summary placeholders format the string totals with default digit grouping,
                // unlike the table cells. [Adavnce Amount] keeps the template's own spelling.
                htmlTemplate = htmlTemplate.Replace("[gross]", Strings.FormatNumber(totalGross, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                htmlTemplate = htmlTemplate.Replace("[discount]", Strings.FormatNumber(totalDiscount, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                htmlTemplate = htmlTemplate.Replace("[Adavnce Amount]", Strings.FormatNumber(Convert.ToDouble(_templateDt.Rows[0]["BMN_ADVAMOUNT"].ToString()), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                htmlTemplate = htmlTemplate.Replace("[Payable Amount]", Strings.FormatNumber(payableAmt.ToString(), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                htmlTemplate = htmlTemplate.Replace("[TotalAmount]", Strings.FormatNumber(grandTotal.ToString(), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                // The print timestamp comes from the server clock as day/month/year with a 12-hour
                // time and an AM/PM designator.
                htmlTemplate = htmlTemplate.Replace("[PrintDate]", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt"));
                if (_templateDt.Rows.Count > 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Outlet]", _templateDt.Rows[0]["OUC_DESC"].ToString());
                }
                else if (!Information.IsNothing(Session["OutletCode"]))
                {
                    htmlTemplate = htmlTemplate.Replace("[Outlet]", Session["OutletCode"].ToString());
                }
                // [UserName] is the session user printing now, while [User] is the bill's own user
                // from Usc_Name.
                htmlTemplate = htmlTemplate.Replace("[UserName]", Session["UserName"].ToString());
                htmlTemplate = htmlTemplate.Replace("[User]", _templateDt.Rows[0]["Usc_Name"].ToString());
                // [Claim Amount] and [Claimed Amount] both carry the refund-adjusted claim.
                htmlTemplate = htmlTemplate.Replace("[Claim Amount]", Strings.FormatNumber(claimAmt.ToString(), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));

                string counterName = "";
                // The counter name comes from the hdoucode field's value through GetOutlet.
                // Requests with Cmodule NS show the session's OutletCode instead. A missing
                // Cmodule compares as empty text, so it uses counterName.
                if (Strings.StrComp(hdoucode.Value, "", CompareMethod.Binary) != 0)
                {
                    counterName = _billBLL.GetOutlet(hdoucode.Value);
                }
                if (Strings.StrComp(Request["Cmodule"], "NS", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Counter]", Convert.ToString(Session["OutletCode"]));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[Counter]", counterName);
                }
                // The amount in words is written only for a positive payable; zero or a negative
                // balance leaves [rupees] empty. NumberToWords receives the currency and coin
                // names read at the start.
                if (decimal.Compare(payableAmt, 0) > 0)
                {
                    string payableWords = _genFun.NumberToWords(payableAmt, Convert.ToInt32(decimalCount), currency, coinnotation, "");
                    htmlTemplate = htmlTemplate.Replace("[rupees]", payableWords + " ");
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[rupees]", "");
                }
                // When the claim is positive, its words and figure fill [Crupees] and
                // [claimedamount], each with a trailing space. Otherwise the literal "Rupees :"
                // and "Crupees :" label texts are removed and [claimedamount] shows zero.
                if (decimal.Compare(claimAmt, 0) > 0)
                {
                    string claimWords = _genFun.NumberToWords(claimAmt, Convert.ToInt32(decimalCount), currency, coinnotation, "");
                    htmlTemplate = htmlTemplate.Replace("[Crupees]", claimWords + " ");
                    htmlTemplate = htmlTemplate.Replace("[claimedamount]", Strings.FormatNumber(claimAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + " ");
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("Rupees :", "");
                    htmlTemplate = htmlTemplate.Replace("Crupees :", "");
                    htmlTemplate = htmlTemplate.Replace("[Crupees]", "");
                    htmlTemplate = htmlTemplate.Replace("[claimedamount]", Strings.FormatNumber(0, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                }

                // Referral block: when both the referring hospital and the referring doctor are
                // DBNull, every label and value is blanked. Otherwise each pair is labelled and
                // filled independently.
                if (Information.IsDBNull(_templateDt.Rows[0]["RHC_DESC"]) & Information.IsDBNull(_templateDt.Rows[0]["refDOC_NAME"]))
                {
                    htmlTemplate = htmlTemplate.Replace("[RefDr]", string.Empty);
                    htmlTemplate = htmlTemplate.Replace("[lblReferenceHos]", string.Empty);
                    htmlTemplate = htmlTemplate.Replace("[RefHosp]", string.Empty);
                    htmlTemplate = htmlTemplate.Replace("[lblReferenceDr]", string.Empty);
                    htmlTemplate = htmlTemplate.Replace("[RefDr]", string.Empty);
                }
                else
                {
                    if (!Information.IsDBNull(_templateDt.Rows[0]["RHC_DESC"]))
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblReferenceHos]", "Ref Hospital");
                        htmlTemplate = htmlTemplate.Replace("[RefHosp]", _templateDt.Rows[0]["RHC_DESC"].ToString());
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblReferenceHos]", "");
                        htmlTemplate = htmlTemplate.Replace("[RefHosp]", "");
                    }
                    if (!Information.IsDBNull(_templateDt.Rows[0]["refDOC_NAME"]))
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblReferenceDr]", "Ref Doctor");
                        htmlTemplate = htmlTemplate.Replace("[RefDr]", _templateDt.Rows[0]["refDOC_NAME"].ToString());
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblReferenceDr]", "");
                        htmlTemplate = htmlTemplate.Replace("[RefDr]", "");
                    }
                }

                // The customer GSTIN is printed only inside the GST block below, and only when it
                // has non-blank text.
                string customerGstin = "";
                if (!Information.IsDBNull(_templateDt.Rows[0]["CUC_GSTIN"]))
                {
                    customerGstin = Convert.ToString(_templateDt.Rows[0]["CUC_GSTIN"]);
                }
                // The hospital GSTIN comes from the hospital row read at the start. A DBNull GSTIN
                // blanks both its label and its value.
                if (Strings.StrComp(gstable, "N", CompareMethod.Binary) != 0)
                {
                    if (gsttablecheck.Rows.Count != 0)
                    {
                        if (!Information.IsDBNull(gsttablecheck.Rows[0]["MHC_GSTIN"]))
                        {
                            htmlTemplate = htmlTemplate.Replace("[lblvatregno]", "VAT Registration Number");
                            htmlTemplate = htmlTemplate.Replace("[vatregno]", gsttablecheck.Rows[0]["MHC_GSTIN"].ToString());
                        }
                        else
                        {
                            htmlTemplate = htmlTemplate.Replace("[lblvatregno]", "");
                            htmlTemplate = htmlTemplate.Replace("[vatregno]", "");
                        }
                    }
                    if (customerGstin.Trim().Length > 0)
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblcusvatregno]", "Customer VAT Registration Number");
                        htmlTemplate = htmlTemplate.Replace("[cusvatregno]", customerGstin);
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[lblcusvatregno]", "");
                        htmlTemplate = htmlTemplate.Replace("[cusvatregno]", "");
                    }
                    // [TotalTax] and [cessamt] show the refund-adjusted sums of the rounded line
                    // figures.
                    htmlTemplate = htmlTemplate.Replace("[TotalTax]", Strings.FormatNumber(totalTax, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    htmlTemplate = htmlTemplate.Replace("[TaxAmountlbl]", "Tax Amount");
                    htmlTemplate = htmlTemplate.Replace("[cessamt]", Strings.FormatNumber(totalCess, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    htmlTemplate = htmlTemplate.Replace("[cess]", "Cess Amount");
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[lblcusvatregno]", "");
                    htmlTemplate = htmlTemplate.Replace("[cusvatregno]", "");
                    htmlTemplate = htmlTemplate.Replace("[lblvatregno]", "");
                    htmlTemplate = htmlTemplate.Replace("[vatregno]", "");
                    htmlTemplate = htmlTemplate.Replace("[TaxAmountlbl]", "");
                    // Non-GST hospitals get empty labels and the literal "0" for the tax and cess
                    // amounts.
                    htmlTemplate = htmlTemplate.Replace("[TotalTax]", "0");
                    htmlTemplate = htmlTemplate.Replace("[cess]", "");
                    htmlTemplate = htmlTemplate.Replace("[cessamt]", "0");
                }
                // CGST/SGST totals print only when gstable is exactly Y. Any other value gives
                // empty labels and "0".
                if (Strings.StrComp(gstable, "Y", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[cgst]", "Cgst Total");
                    htmlTemplate = htmlTemplate.Replace("[cgsttot]", Strings.FormatNumber(cgstotamt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    htmlTemplate = htmlTemplate.Replace("[sgst]", "Sgst Total");
                    htmlTemplate = htmlTemplate.Replace("[sgsttot]", Strings.FormatNumber(sgstotamt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[cgst]", "");
                    htmlTemplate = htmlTemplate.Replace("[cgsttot]", "0");
                    htmlTemplate = htmlTemplate.Replace("[sgst]", "");
                    htmlTemplate = htmlTemplate.Replace("[sgsttot]", "0");
                }

                pendingAmt = 0;
                // Settlement applies only to OP credit bills. Pending is payable less the settled
                // arnamount, floored at 0. Example: payable 500 and settled 300 give 200, while
                // settled 600 gives 0. In refund mode the patient refund is then subtracted, e.g.
                // 200 - 50 = 150.
                if (Strings.StrComp(_templateDt.Rows[0]["BMC_CACR"].ToString(), "O", CompareMethod.Binary) == 0)
                {
                    htmlTemplate = htmlTemplate.Replace("[Settled Amount]", Strings.FormatNumber(Convert.ToDecimal(_templateDt.Rows[0]["arnamount"].ToString()), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    if (Convert.ToDouble(_templateDt.Rows[0]["RPN_PTPAYABLE"].ToString()) < Convert.ToDouble(_templateDt.Rows[0]["arnamount"].ToString()))
                    {
                        pendingAmt = Convert.ToDecimal(Strings.FormatNumber(0, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    }
                    else
                    {
                        pendingAmt = Convert.ToDecimal(Convert.ToDouble(_templateDt.Rows[0]["RPN_PTPAYABLE"].ToString()) - Convert.ToDouble(_templateDt.Rows[0]["arnamount"].ToString()));
                    }
                    if (RefundNewBillPrint)
                    {
                        htmlTemplate = htmlTemplate.Replace("[Pending Amount]", Strings.FormatNumber(pendingAmt - Convert.ToDecimal(patientRefund), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[Pending Amount]", Strings.FormatNumber(pendingAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    }
                }
                else
                {
                    // Bills other than OP credit print the literal "0" for both the settled and
                    // the pending amount.
                    htmlTemplate = htmlTemplate.Replace("[Settled Amount]", "0");
                    htmlTemplate = htmlTemplate.Replace("[Pending Amount]", "0");
                }
                // [Mh_Code] prints the session's hospital code.
                htmlTemplate = htmlTemplate.Replace("[Mh_Code]", Session["HoCode"].ToString());
                if (!Information.IsDBNull(_templateDt.Rows[0]["Bmc_Remarks"]))
                {
                    // Remarks get a "Remarks:" prefix only when the column is not DBNull.
                    htmlTemplate = htmlTemplate.Replace("[Remarks]", "Remarks:" + _templateDt.Rows[0]["Bmc_Remarks"].ToString());
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[Remarks]", string.Empty);
                }

                // The payment-split block runs only when IndexOf finds the <!--[PaymentSplit]-->
                // marker past position 0. Otherwise both split placeholders are cleared.
                if (htmlTemplate.IndexOf("<!--[PaymentSplit]-->") > 0)
                {
                    string paySplit = "";
                    DataTable paydt = new DataTable();
                    string paySplitTable = "";
                    // Mode-wise amounts for the bill; only the first row is read.
                    paydt = _billBLL.GetPaymentModewiseAmount(billslno);
                    if (paydt.Rows.Count > 0)
                    {
                        // Bank, credit and cheque amounts are pooled into one bank figure shown on
                        // one row.
                        double bankAmt = Conversion.Val(paydt.Rows[0]["Bank"].ToString()) + Conversion.Val(paydt.Rows[0]["credit"].ToString()) + Conversion.Val(paydt.Rows[0]["cheque"].ToString());
                        // The split table is built only when a non-cash mode is present (a
                        // positive bank pool, or a card amount that does not round to 0) and there
                        // is something to list. Example: cash only fails and leaves both
                        // placeholders empty. Cash 100 plus card 50 with a Bkc_code lists two
                        // rows, and [PaySplit] becomes "Cash," followed by the BPC_PAYTYPES text.
                        if ((bankAmt > 0 || Math.Round(Conversion.Val(paydt.Rows[0]["card"].ToString())) != 0) && (Conversion.Val(paydt.Rows[0]["cash"].ToString()) > 0 | paydt.Rows[0]["BP_code"].ToString() != "" | (paydt.Rows[0]["Bkc_code"].ToString() != "" & Conversion.Val(paydt.Rows[0]["card"].ToString()) > 0)))
                        {
                            paySplitTable = "<table id='tblpayslitup' cellspacing='0' cellpadding='2'>";
                            // The cash row appears only for a positive cash amount.
                            if (Conversion.Val(paydt.Rows[0]["cash"].ToString()) > 0)
                            {
                                paySplitTable += "<tr>";
                                paySplitTable += "<td>Cash</td>";
                                paySplitTable += "<td>" + Strings.FormatNumber(Conversion.Val(paydt.Rows[0]["cash"].ToString()), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>";
                                paySplitTable += "</tr>";
                                paySplit += "Cash";
                            }
                            if (paydt.Rows[0]["BP_code"].ToString() != "" && bankAmt > 0)
                            {
                                // The bank row is labelled with BKC_DESC, or with BPC_PAYTYPES
                                // when BKC_DESC is blank.
                                string bankDesc = paydt.Rows[0]["BKC_DESC"].ToString() == "" ? paydt.Rows[0]["BPC_PAYTYPES"].ToString() : paydt.Rows[0]["BKC_DESC"].ToString();
                                paySplitTable += "<tr>";
                                paySplitTable += "<td>" + bankDesc + "</td>";
                                paySplitTable += "<td>" + Strings.FormatNumber(bankAmt, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>";
                                paySplitTable += "</tr>";
                                if (paySplit != "")
                                {
                                    paySplit += ",";
                                }
                                paySplit += bankDesc;
                            }
                            // The card row appears when a Bkc_code is set and the card amount is
                            // positive, and it is labelled with BPC_PAYTYPES.
                            if (paydt.Rows[0]["Bkc_code"].ToString() != "" & Conversion.Val(paydt.Rows[0]["card"].ToString()) > 0)
                            {
                                paySplitTable += "<tr>";
                                paySplitTable += "<td>" + paydt.Rows[0]["BPC_PAYTYPES"].ToString() + "</td>";
                                paySplitTable += "<td>" + Strings.FormatNumber(Conversion.Val(paydt.Rows[0]["card"].ToString()), Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) + "</td>";
                                paySplitTable += "</tr>";
                                if (paySplit != "")
                                {
                                    paySplit += ",";
                                }
                                paySplit += paydt.Rows[0]["BPC_PAYTYPES"].ToString();
                            }
                            paySplitTable += "</table>";
                        }
                        // If the conditions above fail, both placeholders receive empty text.
                        htmlTemplate = htmlTemplate.Replace("[PaySplitTable]", paySplitTable);
                        htmlTemplate = htmlTemplate.Replace("[PaySplit]", paySplit);
                    }
                    else
                    {
                        htmlTemplate = htmlTemplate.Replace("[PaySplitTable]", "");
                        htmlTemplate = htmlTemplate.Replace("[PaySplit]", "");
                    }
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace("[PaySplitTable]", "");
                    htmlTemplate = htmlTemplate.Replace("[PaySplit]", "");
                }

                // The finished HTML goes to the PDF generator. Its output is written to the
                // response as an inline PDF named Bill_ plus a day, month, two-digit year and
                // 24-hour time stamp, so the browser shows it in place.
                Cylaza.Mediware.PdfGenerator.PDFGenerator pdfGenerator = new Cylaza.Mediware.PdfGenerator.PDFGenerator();
                pdfGenerator.SourceHtmlString = htmlTemplate;
                string fileName = "Bill_" + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".pdf";
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-disposition", "inline;filename=" + fileName);
                Response.Write(pdfGenerator.GeneratePdfDocument(true));
                // Generator errors are logged together with the whole HTML so the markup can be
                // inspected. They do not stop the steps below.
                if (Strings.StrComp(pdfGenerator.ErrorString, "", CompareMethod.Binary) != 0)
                {
                    _genFun.AddToLogFile("PrintBill ; Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Exception Name: " + pdfGenerator.ErrorString, null, "", "");
                    _genFun.AddToLogFile("PrintBill ; Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Html Content: " + htmlTemplate, null, "", "");
                }
                pdfGenerator.DebugMode = false;
                // The print count is read again and stored plus one after every render that
                // reaches this point, including one with a generator error. The next print's
                // duplicate check reads this count.
                int printCount = _billBLL.GetPrintCount(billslno);
                _billBLL.UpdateBillForPrint(billslno, printCount + 1);
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged with the method name and request URL. The page then carries
            // on with whatever was already written to the response.
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
        }
    }

    /// <summary>
    /// Maps a sex code to a word after trimming and upper-casing, so " f " gives "Female". Any
    /// other code is returned exactly as passed, untrimmed. Callers pass Convert.ToString of the
    /// cell, so DBNull arrives as empty text and comes back the same way.
    /// </summary>
    private string GetGender(string sex)
    {
        switch (Convert.ToString(sex).Trim().ToUpper())
        {
            case "M": return "Male";
            case "F": return "Female";
            default: return sex;
        }
    }

    /// <summary>
    /// Print button handler: prints the bill whose serial number is in the hfbmcslno field, as a
    /// normal print without refund adjustments.
    /// </summary>
    protected void btPrint_ServerClick(object sender, EventArgs e)
    {
        PrintBill(hfbmcslno.Value, false);
    }

    /// <summary>
    /// Prints a refund-balance slip for bill bmcslno and refund rfcslno from RefundBalance.htm
    /// under the session's hospital heading. Header fields come from the first detail row, and the
    /// refund amount is the sum of refundamt over all rows. The item table lists every row with
    /// totals under refundqty, refundamt, balanceqty and balanceamt. Nothing is written when the
    /// lookup returns no rows, and no print count is touched.
    /// </summary>
    private void PrintRefundBalnceItem(string bmcslno, string rfcslno)
    {
        try
        {
            DataTable dt = new BillingBLL().GetRefundBalanceDetails(bmcslno, rfcslno);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // Bill No joins the prefix and the number without a separator. The Compute sum is
                // number-formatted only when it comes back as a decimal. A column that is DBNull
                // on every row sums to DBNull, which prints as empty text.
                string htmlTemplate = ReadTemplate("RefundBalance.htm", "")
                    .Replace("[Patient Id]", row["PT_NO"].ToString())
                    .Replace("[PatientName]", PatientName(row))
                    .Replace("[Bill No]", row["BMC_billnoprefix"].ToString() + row["BM_NO"])
                    .Replace("[Refund No]", row["RF_NO"].ToString())
                    .Replace("[Refund Date]", row["RFD_DATEI"].ToString())
                    .Replace("[Refund Amount]", FormatCell(dt.Compute("SUM(refundamt)", "")));
                // Each visible field Id in the template's [item List] must match a column of dt,
                // or the cell lookup throws and the catch below logs it without a PDF.
                WritePdf(FillPrintTable(htmlTemplate, dt, "refundqty", "refundamt", "balanceqty", "balanceamt"), "RefundBalance_");
            }
        }
        catch (Exception ex)
        {
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
        }
    }

    /// <summary>
    /// Prints voucher pccSlno from PettyCash.htm under the heading of the voucher's own hospital
    /// (MH_CODE), not the session's. The amount appears both as a number and in words using the
    /// configured currency. Nothing is written when the voucher is not found.
    /// </summary>
    private void PrintPettyCash(string pccSlno)
    {
        try
        {
            DataTable dt = new PettyCashBLL().GetPettyCash(pccSlno);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                DataTable currencydt = new OPBillBLL().GetCurrencyAsDt();
                // Without a currency row, the currency and coin names are empty and NumberToWords
                // receives them as they are.
                string currency = currencydt.Rows.Count > 0 ? currencydt.Rows[0]["CURRANCY"] + "" : "";
                string coinnotation = currencydt.Rows.Count > 0 ? currencydt.Rows[0]["COINNOTATION"] + "" : "";
                // The replacements run in order over the text built so far. Convert.ToDecimal
                // throws on a DBNull amount, which the catch logs, and no PDF is written.
                string htmlTemplate = ReadTemplate("PettyCash.htm", row["MH_CODE"].ToString())
                    .Replace("[Voucher No]", row["PCC_NO"].ToString())
                    .Replace("[Voucher Date]", row["PCD_DATEI"].ToString())
                    .Replace("[Paid To]", row["PCC_PAIDTO"].ToString())
                    .Replace("[Account Head]", row["PCC_ACCHEAD"].ToString())
                    .Replace("[Amount]", FormatCell(row["PCN_AMOUNT"]))
                    .Replace("[rupees]", _genFun.NumberToWords(Convert.ToDecimal(row["PCN_AMOUNT"]), Convert.ToInt32(decimalCount), currency, coinnotation, ""))
                    .Replace("[Narration]", row["PCC_NARRATION"].ToString())
                    .Replace("[User]", row["USC_NAME"].ToString());
                WritePdf(htmlTemplate, "PettyCash_");
            }
        }
        catch (Exception ex)
        {
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
        }
    }

    /// <summary>
    /// Prints the investigation orders of patient ptNo at hospital mhCode for orderDate from
    /// InvestigationOrders.htm. type and consltDr are passed unchanged to GetInvestigationOrders.
    /// Header fields come from the first order row, and every row becomes a line of the item table.
    /// No footer is written because no total columns are given.
    /// </summary>
    private void LoadInvestigationDetails(string ptNo, string mhCode, DateTime orderDate, string type, string consltDr)
    {
        try
        {
            DataTable dt = new InvestigationBLL().GetInvestigationOrders(ptNo, mhCode, orderDate, type, consltDr);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // Age here is always years ("N Y") from PTN_YEARAGE, unlike PrintBill's year,
                // month or day choice. The order date prints as day/month/year from the parameter,
                // not from the data.
                string htmlTemplate = ReadTemplate("InvestigationOrders.htm", mhCode)
                    .Replace("[Patient Id]", ptNo)
                    .Replace("[PatientName]", PatientName(row))
                    .Replace("[Age]", row["PTN_YEARAGE"] + " Y / " + GetGender(Convert.ToString(row["PTC_SEX"])))
                    .Replace("[Order Date]", orderDate.ToString("dd/MM/yyyy"))
                    .Replace("[doctor]", Strings.StrConv(row["DOC_NAME"].ToString(), VbStrConv.ProperCase, 0));
                // No totals are passed, so FillPrintTable writes no footer row.
                WritePdf(FillPrintTable(htmlTemplate, dt), "InvestigationOrders_");
            }
        }
        catch (Exception ex)
        {
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
        }
    }

    /// <summary>
    /// Uses the same name rule as PrintBill's proper-case branch: dots are removed from the alias,
    /// ". " is added, then each word is capitalised. An alias "Mrs" with an all-caps name prints as
    /// "Mrs. " followed by the name in initial capitals.
    /// </summary>
    private string PatientName(DataRow row)
    {
        return Strings.StrConv(row["SAC_ALIAS"].ToString().Replace(".", "") + ". " + row["PTC_NAME"], VbStrConv.ProperCase, 0);
    }

    /// <summary>A template of Html/, read as PrintBill reads its own, under the heading of hospital mhCode ("" for the session's).</summary>
    private string ReadTemplate(string fileName, string mhCode)
    {
        // A missing file makes OpenText throw, and the caller's catch logs it. Decoding happens
        // before the heading is filled, so text added by HospitalInformation is not decoded.
        StreamReader reader = new FileInfo(Server.MapPath("~") + "\\Html\\" + fileName).OpenText();
        string htmlTemplate = Server.HtmlDecode(reader.ReadToEnd());
        reader.Close();
        _genFun.HospitalInformation(ref htmlTemplate, mhCode);
        return htmlTemplate;
    }

    /// <summary>
    /// Only decimal values get number formatting, with decimalCount digits and default grouping.
    /// Every other value, including ints, doubles, dates and DBNull, is turned into text and
    /// HTML-encoded. Example: 1234.5m with decimalCount 2 gives "1,234.50" under a grouping locale,
    /// an int 3 gives "3", and DBNull gives "".
    /// </summary>
    private string FormatCell(object value)
    {
        return value is decimal ? Strings.FormatNumber(value, Convert.ToInt32(decimalCount), TriState.UseDefault, TriState.UseDefault, TriState.UseDefault) : HttpUtility.HtmlEncode(Convert.ToString(value));
    }

    /// <summary>Puts in place of [item List] the template's print table of that name, a row for each row of dt: a field's Id
    /// names its column ("Sl#" the row's number); the footer sums the columns totalColumns names.</summary>
    private string FillPrintTable(string htmlTemplate, DataTable dt, params string[] totalColumns)
    {
        // Reads the print tables from the finished template on every call and takes the [item
        // List] entry.
        PrintTable prt = _genFun.GetPrintTable(htmlTemplate).GetPrintTable("[item List]");
        // Visible fields are collected once, so the header, every row and the footer use the same
        // column list in the same order.
        var fields = prt.Fields.Where(f => f.Visible).ToList();
        var output = new StringBuilder("<table cellspacing='0' cellpadding='2' style='" + prt.TableStyle + "'><thead><tr style='" + prt.HeaderRowStyle + "'>");
        fields.ForEach(f => output.Append("<th style='" + f.HeaderStyle + prt.HeaderDefaultCellStyle + "'>" + f.Title + "</th>"));
        output.Append("</tr></thead><tbody>");
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            output.Append("<tr style='" + prt.ItemRowStyle + "'>");
            // Sl# numbers the rows from 1. Any other Id is read as a column name of dt, so an Id
            // that is not a column throws ArgumentException.
            fields.ForEach(f => output.Append("<td style='" + f.ItemStyle + prt.ItemDefaultCellStyle + "'>" + (f.Id == "Sl#" ? (i + 1).ToString() : FormatCell(dt.Rows[i][f.Id])) + "</td>"));
            output.Append("</tr>");
        }
        // The footer row is written only when totals are requested. Each listed column is summed
        // with DataTable.Compute, and "Total" goes in the first visible column unless that column
        // is itself summed. Example: fields Sl#, Description and refundamt, with refundamt
        // totalled, print "Total", an empty cell and the sum.
        if (totalColumns.Length > 0)
        {
            output.Append("<tr style='" + prt.FooterRowStyle + "'>");
            // Compute throws for a totals name that is not a column of dt or whose column cannot
            // be summed.
            fields.ForEach(f => output.Append("<td style='" + f.FooterStyle + prt.FooterDefaultCellStyle + "'>" + (totalColumns.Contains(f.Id) ? FormatCell(dt.Compute("SUM(" + f.Id + ")", "")) : f == fields[0] ? "Total" : "") + "</td>"));
            output.Append("</tr>");
        }
        // The closing tags are appended before the whole table replaces every [item List] in the
        // template.
        return htmlTemplate.Replace("[item List]", output.Append("</tbody></table>").ToString());
    }

    /// <summary>
    /// Renders htmlTemplate to PDF and writes it to the response inline, naming the file filePrefix
    /// plus a day, month, two-digit year and 24-hour time stamp. Generator errors are logged under
    /// filePrefix without the HTML. It neither ends the response nor updates any count.
    /// </summary>
    private void WritePdf(string htmlTemplate, string filePrefix)
    {
        Cylaza.Mediware.PdfGenerator.PDFGenerator pdfGenerator = new Cylaza.Mediware.PdfGenerator.PDFGenerator();
        pdfGenerator.SourceHtmlString = htmlTemplate;
        Response.ContentType = "application/pdf";
        Response.AddHeader("content-disposition", "inline;filename=" + filePrefix + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".pdf");
        Response.Write(pdfGenerator.GeneratePdfDocument(true));
        // ErrorString is checked only after the generator output has been written, so a logged
        // error still follows whatever was written.
        if (pdfGenerator.ErrorString != "")
        {
            _genFun.AddToLogFile("Method Name : " + filePrefix + ", Exception Name: " + pdfGenerator.ErrorString, null, "", "");
        }
    }
}
