/*
 * Renders a printable billing document chosen by the ReqType query value: a bill, a refund
 * balance, petty cash or investigation orders. Each load first reads the hospital's decimal
 * setting and the session outlet code into hidden fields. On the first request only, Page_Load
 * routes to the matching print method and records the bill serial in hfbmcslno. The two API
 * request types print only after checking a hash against the Session query value and finding the
 * bill. For those requests, the page then fills the session with the portal user taken from portal
 * settings.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using Cylaza.Mediware.CAS.Domain;
using Cylaza.Mediware.CAS.Core;
using System.IO;
using System.Net.Security;
public partial class Billing_PrintBill : System.Web.UI.Page
{
    /// <summary>
    /// Shared helper for date parsing, hashing and log writing in every branch below.
    /// </summary>
    GenFunction _genFun = new GenFunction();
    /// <summary>
    /// Refreshed on every load from the first hospital record, so it always reflects the current
    /// setting rather than a cached one.
    /// </summary>
    decimal decimalCount = 0.0M;
    public Billing_PrintBill()
    {
        // Subscribing here makes Page_Load run on Load even without relying on handler naming.
        this.Load += new EventHandler(Page_Load);
    }
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        // Attached after base.OnInit so the button's server click is wired before postback events
        // are raised.
        btPrint.ServerClick += new EventHandler(btPrint_ServerClick);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            var hs = new HospitalDto();
            var hsBll = new HospitalBLL();
            var criteria = new Criteria();
            // ElementAtOrDefault returns null when no hospital row exists; the next line then
            // throws and the catch below logs it, so nothing is printed.
            hs = hsBll.Retrieve(criteria).ElementAtOrDefault(0);
            decimalCount = Convert.ToDecimal(hs.HospitalDecimal);
            // Default outlet code from the session; the M_CA_PrintBill branch overwrites it with
            // the query value.
            hdoucode.Value = Convert.ToString(Session["OutletCode"]);
            // Printing happens only on the initial request; postbacks skip all routing.
            if (!IsPostBack)
            {
                var caseType = Request["ReqType"];
                if (caseType == "BL_PrintBill")
                {
                    // Only the exact value "Y" requests the reprint form; a missing or other value
                    // prints normally.
                    if (Request["ReprintNew"] != null && Request["ReprintNew"] == "Y")
                    {
                        PrintBill(Request["Bill_SLNO"], true);
                    }
                    else PrintBill(Request["Bill_SLNO"], false);
                    // Keeps the printed bill serial on the client; the refund branches clear it
                    // instead.
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "OP_PrintRefundDetl")
                {
                    PrintRefundBalnceItem(Request["bmcslno"], Request["rfcslno"]);
                    hfbmcslno.Value = "";
                }
                else if (caseType == "C_NS_PrintBill")
                {
                    PrintBill(Request["Bill_SLNO"], false);
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "M_LR_PrintBill")
                {
                    PrintBill(Request["Bill_SLNO"], false);
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "M_NS_PrintBill")
                {
                    PrintBill(Request["Bill_SLNO"], false);
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "M_CA_PrintBill")
                {
                    // This case takes the outlet code from the query string instead of the
                    // session.
                    hdoucode.Value = Request["oucode"];
                    PrintBill(Request["Bill_SLNO"], false);
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "BL_PettyCash")
                {
                    PrintPettyCash(Request["pccSlno"]);
                }
                else if (caseType == "INVESTIGATIONORDERS")
                {
                    DateTime dtOrderDate = new DateTime();
                    // The order date must be in day/month/year form.
                    _genFun.ConvertToDate(Request["OrderDate"], ref dtOrderDate, "dd/MM/yyyy");
                    LoadInvestigationDetails(Request["PT_NO"], Request["mhCode"], dtOrderDate, Request["type"], Request["ConsltDr"]);
                }
                else if (caseType == "BL_PrintBillAPI")
                {
                    // Both tests must pass, and && skips the billing lookup when the hash differs.
                    // A missing Bill_SLNO, oucode or Session query value makes ToString throw,
                    // which the catch below logs.
                    if (_genFun.GetHMACSHA256(Request["Bill_SLNO"].ToString() + Request["oucode"].ToString(), "ElAPISession", true) == Request["Session"].ToString() && new BillingBLL().BL_BilledDetails(Request["Bill_SLNO"], Request["HoCode"]).Rows.Count > 0)
                    {
                        DataTable dt = new PortalUserBLL().GetPortalSettings(Request["HoCode"]);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Copies the first portal-settings row into the session; appending ""
                            // turns a DBNull column into an empty string.
                            Session["HoCode"] = Request["HoCode"];
                            Session["UserName"] = dt.Rows[0]["USC_NAME"] + "";
                            Session["UserCode"] = dt.Rows[0]["PSC_DEFPORTALUSCODE"] + "";
                        }
                        else
                        {
                            // Returns without writing any response text, unlike the mismatch
                            // branch below.
                            _genFun.AddToLogFile("Method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + ", BL_PrintBillAPI: Portal User is not configured in portal settings", null, "", "");
                            return;
                        }
                    }
                    else
                    {
                        this.Response.Write("Authentication failed");
                        _genFun.AddToLogFile("Method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + ", BL_PrintBillAPI: Authentication failed. Invalid Session ", null, "", "");
                        return;
                    }
                    // Same reprint choice as BL_PrintBill, made only after the session has been
                    // populated.
                    if (Request["ReprintNew"] != null && Request["ReprintNew"] == "Y")
                    {
                        PrintBill(Request["Bill_SLNO"], true);
                    }
                    else PrintBill(Request["Bill_SLNO"], false);
                    hfbmcslno.Value = Request["Bill_SLNO"];
                }
                else if (caseType == "OP_PrintRefundDetlAPI")
                {
                    // Same gate as BL_PrintBillAPI, but the hash covers bmcslno plus rfcslno
                    // rather than the outlet code.
                    if (_genFun.GetHMACSHA256(Request["bmcslno"].ToString() + Request["rfcslno"].ToString(), "ElAPISession", true) == Request["Session"].ToString() && new BillingBLL().BL_BilledDetails(Request["bmcslno"], Request["HoCode"]).Rows.Count > 0)
                    {
                        DataTable dt = new PortalUserBLL().GetPortalSettings(Request["HoCode"]);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            Session["HoCode"] = Request["HoCode"];
                            Session["UserName"] = dt.Rows[0]["USC_NAME"] + "";
                            Session["UserCode"] = dt.Rows[0]["PSC_DEFPORTALUSCODE"] + "";
                        }
                        else
                        {
                            _genFun.AddToLogFile("Method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + ", OP_PrintRefundDetlAPI: Portal User is not configured in portal settings", null, "", "");
                            return;
                        }
                    }
                    else
                    {
                        this.Response.Write("Authentication failed");
                        _genFun.AddToLogFile("Method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + ", OP_PrintRefundDetlAPI: Authentication failed. Invalid Session ", null, "", "");
                        return;
                    }
                    PrintRefundBalnceItem(Request["bmcslno"], Request["rfcslno"]);
                    hfbmcslno.Value = "";
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure ends here, including missing query values and an absent hospital row.
            // The log records the message, the exception and the raw URL, and the page renders
            // whatever was set before the failure.
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, string.Empty, string.Empty);
        }
    }
}
