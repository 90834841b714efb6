// Stand-in for the main application's sign-in (not in this repository): a session that lacks HoCode gets the
// appSettings HoCode, UserCode, UserName and OutletCode, as the sign-in would set them. Registered in Web.config.
using System.Configuration;
using System.Web;

public class SignInStandInModule : IHttpModule
{
    public void Init(HttpApplication application)
    {
        application.PostAcquireRequestState += (sender, e) =>
        {
            var session = HttpContext.Current.Session;
            if (session != null && session["HoCode"] == null)
            {
                foreach (string key in new[] { "HoCode", "UserCode", "UserName", "OutletCode" })
                {
                    session[key] = ConfigurationManager.AppSettings[key];
                }
            }
        };
    }

    public void Dispose()
    {
    }
}
