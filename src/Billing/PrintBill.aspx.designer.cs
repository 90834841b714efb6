public partial class Billing_PrintBill
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spTitle;
    protected global::System.Web.UI.WebControls.HiddenField hdoucode;
    protected global::System.Web.UI.WebControls.HiddenField hfbmcslno;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btPrint;
}
