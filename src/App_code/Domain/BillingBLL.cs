/*
 * Reads a bill, its patient, its payments and its refunds for printing, and stores the bill's
 * print count. Each method sends one PostgreSQL statement through Db. Values are passed in the
 * order of their @pN names, so @p0 is the first value after the SQL. Serial numbers arrive as
 * strings and are cast with ::int in the SQL, so a non-numeric one fails in the database.
 * GetPrintCount and UpdateBillForPrint work as a pair: the caller reads the count and then writes
 * back the value to be stored.
 */
using System;
using System.Data;

namespace Cylaza.Mediware.CAS.Domain
{
    public class BillingBLL
    {
        /// <summary>A row per item of the bill, each carrying the bill's own columns; mhCode "" reads any hospital's bill.</summary>
        public DataTable BL_BilledDetails(string billSlno, string mhCode)
        {
            // The inner join on bill_detl gives no rows for a bill without items. Each LEFT JOIN
            // keeps the row, with null lookup columns, when a code has no match. doctor and
            // customer are joined twice, so the referring doctor and the B2B customer come back as
            // refdoc_name and b2bcuc_name. An empty mhCode makes the first half of the OR true, so
            // a bill of any hospital matches.
            return Db.Query(@"SELECT b.*, d.*, to_char(b.bmd_date, 'DD/MM/YYYY HH24:MI') AS bmd_datei, t.ptc_desc, doc.doc_name,
  doc.doc_qual, doc.dpc_desc, ref.doc_name AS refdoc_name, rh.rhc_desc, s.scc_desc, c.cuc_name, c.cuc_gstin,
  b2b.cuc_name AS b2bcuc_name, p.pkc_desc, e.empname, u.usc_name, o.ouc_desc
FROM bill_mast b JOIN bill_detl d ON d.bm_slno = b.bm_slno
LEFT JOIN patient_type t ON t.ptp_code = b.ptp_code LEFT JOIN doctor doc ON doc.doc_code = b.doc_code
LEFT JOIN doctor ref ON ref.doc_code = b.refdoc_code LEFT JOIN refhospital rh ON rh.rh_code = b.rh_code
LEFT JOIN scheme s ON s.sc_code = b.sc_code LEFT JOIN customer c ON c.cu_code = b.cu_code
LEFT JOIN customer b2b ON b2b.cu_code = b.b2bcu_code LEFT JOIN package p ON p.pk_code = d.pk_code
LEFT JOIN employee e ON e.emp_code = b.bmc_empcode LEFT JOIN users u ON u.usc_code = b.usc_code
LEFT JOIN outlet o ON o.ou_code = b.ou_code
WHERE b.bm_slno = @p0::int AND (@p1 = '' OR b.mh_code = @p1) ORDER BY d.bmc_cnt", billSlno, mhCode);
        }

        /// <summary>The registered patient; the other arguments are options of the main application's screens.</summary>
        public DataTable BL_Patientinfo(string ptNo, string ipNo, bool isIp, string mhCode)
        {
            // An unknown patient number gives an empty table, not null.
            return Db.Query("SELECT * FROM patient WHERE pt_no = @p0", ptNo);
        }

        public DataTable GetPaymentModewiseAmount(string billSlno)
        {
            return Db.Query("SELECT * FROM bill_payment WHERE bm_slno = @p0::int", billSlno);
        }

        public int GetPrintCount(string billSlno)
        {
            // For a missing bill, Scalar returns null and Convert.ToInt32 turns it into 0. A NULL
            // bmn_printcount comes back as DBNull, which Convert.ToInt32 rejects with an
            // InvalidCastException.
            return Convert.ToInt32(Db.Scalar("SELECT bmn_printcount FROM bill_mast WHERE bm_slno = @p0::int", billSlno));
        }

        public void UpdateBillForPrint(string billSlno, int printCount)
        {
            // The count is stored as given, so the caller passes the already increased value. An
            // unknown bill updates no row and raises nothing.
            Db.Execute("UPDATE bill_mast SET bmn_printcount = @p1 WHERE bm_slno = @p0::int", billSlno, printCount);
        }

        public string GetOutlet(string ouCode)
        {
            // Appending "" turns both a missing row (null) and a NULL column (DBNull) into an
            // empty string.
            return Db.Scalar("SELECT ouc_desc FROM outlet WHERE ou_code = @p0", ouCode) + "";
        }

        /// <summary>What the hospital's refunds took back of one item of the bill.</summary>
        public DataTable GetRefundedQuantityRequested(string billSlno, string procedureCode, string bmcCnt, string hoCode)
        {
            // With SUM and no GROUP BY, the table always has exactly one row. When no refund
            // matches, every column in that row is DBNull rather than 0.
            return Db.Query(@"SELECT SUM(d.bdn_refundamt) AS bdn_refundamt, SUM(d.refundtaxamt) AS refundtaxamt,
  SUM(d.refunddiscountamt) AS refunddiscountamt, SUM(d.refundsplit1) AS refundsplit1, SUM(d.refundsplit2) AS refundsplit2,
  SUM(d.refundcessamt) AS refundcessamt
FROM refund r JOIN refund_detl d ON d.rf_slno = r.rf_slno
WHERE r.bm_slno = @p0::int AND d.procedurecode = @p1 AND d.bmc_cnt = @p2::int AND r.mh_code = @p3", billSlno, procedureCode, bmcCnt, hoCode);
        }

        public DataTable GetRefundDetailsofBill(string billSlno, string hoCode)
        {
            // COALESCE makes each sum 0 when the bill has no refund in that hospital, so the
            // single row never holds DBNull.
            return Db.Query(@"SELECT COALESCE(SUM(patientrefundableamt), 0) AS patientrefundableamt,
  COALESCE(SUM(creditrefundableamt), 0) AS creditrefundableamt, COALESCE(SUM(copayrefundableamt), 0) AS copayrefundableamt,
  COALESCE(SUM(deductrefundableamt), 0) AS deductrefundableamt
FROM refund WHERE bm_slno = @p0::int AND mh_code = @p1", billSlno, hoCode);
        }

        /// <summary>A row per item of the bill: billed, refunded by refund rfSlno, and the balance left after it
        /// (refunds of lower number count as earlier), with the bill's and the refund's heading columns.</summary>
        public DataTable GetRefundBalanceDetails(string billSlno, string rfSlno)
        {
            // For each item, refund_detl rows are joined from every refund of the bill up to and
            // including rfSlno. The FILTER sums keep only rfSlno's own rows, while the balances
            // subtract all of them. For an item of 5 units refunded 2 earlier and 1 by rfSlno,
            // refundqty is 1 and balanceqty is 5 - 3 = 2. A refund that does not belong to this
            // bill gives no rows.
            return Db.Query(@"SELECT b.bm_no, b.bmc_billnoprefix, b.pt_no, b.sac_alias, b.ptc_name, r.rf_no,
  to_char(r.rfd_date, 'DD/MM/YYYY HH24:MI') AS rfd_datei, d.procedure, d.units, d.rate, d.netamt,
  COALESCE(SUM(x.rdn_qty) FILTER (WHERE x.rf_slno = r.rf_slno), 0) AS refundqty,
  COALESCE(SUM(x.bdn_refundamt) FILTER (WHERE x.rf_slno = r.rf_slno), 0) AS refundamt,
  d.units - COALESCE(SUM(x.rdn_qty), 0) AS balanceqty, d.netamt - COALESCE(SUM(x.bdn_refundamt), 0) AS balanceamt
FROM refund r JOIN bill_mast b ON b.bm_slno = r.bm_slno JOIN bill_detl d ON d.bm_slno = b.bm_slno
LEFT JOIN refund_detl x ON x.bmc_cnt = d.bmc_cnt AND x.procedurecode = d.procedurecode
  AND x.rf_slno IN (SELECT rf_slno FROM refund WHERE bm_slno = b.bm_slno AND rf_slno <= r.rf_slno)
WHERE r.bm_slno = @p0::int AND r.rf_slno = @p1::int
GROUP BY b.bm_slno, r.rf_slno, d.bm_slno, d.bmc_cnt ORDER BY d.bmc_cnt", billSlno, rfSlno);
        }
    }
}
