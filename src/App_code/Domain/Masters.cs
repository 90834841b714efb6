/*
 * Lookups on master tables, each method a single query through Db. The two Retrieve methods append
 * the WHERE clause built by Criteria to their SELECT. ToWhereClause adds each value to args as it
 * names it @pN, so the numbers match only if args is read after that call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cylaza.Mediware.CAS.Core;

namespace Cylaza.Mediware.CAS.Domain
{
    public class HospitalDto
    {
        public int HospitalDecimal { get; set; }
    }

    public class HospitalBLL
    {
        public List<HospitalDto> Retrieve(Criteria criteria)
        {
            var args = new List<object>();
            // C# evaluates the SQL argument first, so args is filled before ToArray runs. An empty
            // Criteria adds no WHERE clause and reads every hospital.
            DataTable dt = Db.Query("SELECT hsn_decimal FROM hospital" + criteria.ToWhereClause(args), args.ToArray());
            // The unboxing cast needs an int in the column. A NULL or another numeric type throws
            // InvalidCastException.
            return dt.Rows.Cast<DataRow>().Select(r => new HospitalDto { HospitalDecimal = (int)r["hsn_decimal"] }).ToList();
        }
    }

    public class MultiHospitalBLL
    {
        public DataTable RetrieveAsDt(Criteria criteria)
        {
            var args = new List<object>();
            return Db.Query("SELECT * FROM multihospital" + criteria.ToWhereClause(args), args.ToArray());
        }
    }

    public class OPBillBLL
    {
        public DataTable GetCurrencyAsDt()
        {
            return Db.Query("SELECT currancy, coinnotation FROM hospital");
        }
    }

    public class MenuBLL
    {
        /// <summary>The menu rights of a user in a hospital, for a module and a menu type.</summary>
        public DataTable GetUserMenuData(string hoCode, string userCode, string userName, string module, string menuType, string menuId)
        {
            return Db.Query("SELECT cmenu_uniqueid FROM user_menu WHERE mh_code = @p0 AND usc_code = @p1 AND cmenu_module = @p2 AND cmenu_type = @p3",
                hoCode, userCode, module, menuType);
        }
    }

    public class PortalUserBLL
    {
        public DataTable GetPortalSettings(string hoCode)
        {
            return Db.Query("SELECT u.usc_name, p.psc_defportaluscode FROM portal_settings p JOIN users u ON u.usc_code = p.psc_defportaluscode WHERE p.mh_code = @p0", hoCode);
        }
    }

    public class RegistrationBLL
    {
        public string GetPANCardDetails(string ptNo)
        {
            // Returns "" for an unknown patient or a NULL PAN.
            return Db.Scalar("SELECT ptc_pancard FROM patient WHERE pt_no = @p0", ptNo) + "";
        }
    }
}
