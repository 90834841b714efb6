using System;
using System.Data;

namespace Cylaza.Mediware.CAS.Domain
{
    public class PettyCashBLL
    {
        public DataTable GetPettyCash(string pccSlno)
        {
            return Db.Query(@"SELECT p.*, to_char(p.pcd_date, 'DD/MM/YYYY') AS pcd_datei, u.usc_name
FROM petty_cash p LEFT JOIN users u ON u.usc_code = p.usc_code WHERE p.pcc_slno = @p0::int", pccSlno);
        }
    }

    public class InvestigationBLL
    {
        /// <summary>The investigations ordered for the patient in the hospital on the date, of the type, by the doctor,
        /// each row with the patient's columns and the doctor's name.</summary>
        public DataTable GetInvestigationOrders(string ptNo, string mhCode, DateTime orderDate, string type, string consltDr)
        {
            return Db.Query(@"SELECT o.*, p.sac_alias, p.ptc_name, p.ptc_sex, date_part('year', age(o.iod_orderdate, p.ptd_dob)) AS ptn_yearage,
  d.doc_name
FROM investigation_order o JOIN patient p ON p.pt_no = o.pt_no LEFT JOIN doctor d ON d.doc_code = o.doc_code
WHERE o.pt_no = @p0 AND o.mh_code = @p1 AND o.iod_orderdate = @p2::date AND o.ioc_type = @p3 AND o.doc_code = @p4
ORDER BY o.io_slno", ptNo, mhCode, orderDate.Date, type, consltDr);
        }
    }
}
