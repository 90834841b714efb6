-- Schema of the tables the print page reads (PostgreSQL). The main application writes the rows.
SET client_min_messages = warning;
DROP TABLE IF EXISTS hospital, multihospital, users, user_menu, portal_settings, outlet, doctor, customer, package,
  scheme, refhospital, employee, patient_type, patient, bill_mast, bill_detl, bill_payment, refund, refund_detl,
  petty_cash, investigation_order CASCADE;
CREATE TABLE hospital (hsn_decimal int NOT NULL DEFAULT 2, currancy varchar(20), coinnotation varchar(20));
CREATE TABLE multihospital (mh_code varchar(10) PRIMARY KEY, mhc_name varchar(100), mhc_address varchar(200),
  mhc_phone varchar(50), mhc_gst char(1) DEFAULT 'N', mhc_gstin varchar(30));
CREATE TABLE users (usc_code varchar(20) PRIMARY KEY, usc_name varchar(100));
CREATE TABLE user_menu (mh_code varchar(10), usc_code varchar(20), cmenu_module varchar(10), cmenu_type char(1),
  cmenu_uniqueid varchar(60));
CREATE TABLE portal_settings (mh_code varchar(10) PRIMARY KEY, psc_defportaluscode varchar(20) REFERENCES users);
CREATE TABLE outlet (ou_code varchar(10) PRIMARY KEY, ouc_desc varchar(100));
CREATE TABLE doctor (doc_code varchar(10) PRIMARY KEY, doc_name varchar(100), doc_qual varchar(100), dpc_desc varchar(100));
CREATE TABLE customer (cu_code varchar(10) PRIMARY KEY, cuc_name varchar(100), cuc_gstin varchar(30));
CREATE TABLE package (pk_code varchar(10) PRIMARY KEY, pkc_desc varchar(100));
CREATE TABLE scheme (sc_code varchar(10) PRIMARY KEY, scc_desc varchar(100));
CREATE TABLE refhospital (rh_code varchar(10) PRIMARY KEY, rhc_desc varchar(100));
CREATE TABLE employee (emp_code varchar(10) PRIMARY KEY, empname varchar(100));
CREATE TABLE patient_type (ptp_code varchar(10) PRIMARY KEY, ptc_desc varchar(100));
CREATE TABLE patient (pt_no varchar(20) PRIMARY KEY, sac_alias varchar(10), ptc_name varchar(100), ptc_sex char(1),
  ptd_dob date, ptc_pancard varchar(20));
CREATE TABLE bill_mast (bm_slno int PRIMARY KEY, mh_code varchar(10), bm_no varchar(20), bmc_billnoprefix varchar(10),
  bmd_date timestamp NOT NULL DEFAULT now(), pt_no varchar(20), sac_alias varchar(10), ptc_name varchar(100),
  ptn_yearage int DEFAULT 0, ptn_monthage int DEFAULT 0, ptn_dayage int DEFAULT 0, ptc_sex char(1),
  ptp_code varchar(10) REFERENCES patient_type, bmc_loadd1 varchar(100) DEFAULT '', bmc_loadd2 varchar(100) DEFAULT '',
  bmc_mobileno varchar(20) DEFAULT '', doc_code varchar(10) REFERENCES doctor, refdoc_code varchar(10) REFERENCES doctor,
  rh_code varchar(10) REFERENCES refhospital, sc_code varchar(10) REFERENCES scheme, cu_code varchar(10) REFERENCES customer,
  b2bcu_code varchar(10) REFERENCES customer, bmc_empcode varchar(10) REFERENCES employee,
  bdc_no varchar(10) DEFAULT '', nsc_desc varchar(50) DEFAULT '', bmc_cacr char(1) DEFAULT 'C', bmc_cancel char(1),
  bmc_ipop char(1) DEFAULT 'O', bmc_coperbasedon char(1) DEFAULT 'N', bmn_cash numeric(14,3) DEFAULT 0,
  bmn_card numeric(14,3) DEFAULT 0, bmn_cheque numeric(14,3) DEFAULT 0, bmn_credit numeric(14,3) DEFAULT 0,
  bmn_token int DEFAULT 0, bmn_totdeduct numeric(14,3) DEFAULT 0, bmn_advamount numeric(14,3) DEFAULT 0,
  rpn_ptpayable numeric(14,3) DEFAULT 0, rpn_totcopayment numeric(14,3) DEFAULT 0, arnamount numeric(14,3) DEFAULT 0,
  crrecvd numeric(14,3) DEFAULT 0, bmc_remarks varchar(200), usc_code varchar(20) REFERENCES users,
  ou_code varchar(10) REFERENCES outlet, bmn_printcount int NOT NULL DEFAULT 0);
CREATE TABLE bill_detl (bm_slno int REFERENCES bill_mast, bmc_cnt int, procedurecode varchar(20), procedure varchar(200),
  short_code varchar(20), scheme_desc varchar(200), scheme_cptcode varchar(20), units numeric(10,2) DEFAULT 1,
  rate numeric(14,3) DEFAULT 0, disc numeric(6,2) DEFAULT 0, discamt numeric(14,3) DEFAULT 0, netamt numeric(14,3) DEFAULT 0,
  tax varchar(10) DEFAULT '', taxamt numeric(14,3) DEFAULT 0, bdn_totcess numeric(14,3) DEFAULT 0,
  bdn_taxsplitper numeric(6,2) DEFAULT 0, bdn_taxsplit1 numeric(14,3) DEFAULT 0, bdn_taxsplit2 numeric(14,3) DEFAULT 0,
  ded numeric(6,2) DEFAULT 0, co numeric(6,2) DEFAULT 0, insured char(1) DEFAULT 'N', packagecode varchar(10) DEFAULT '',
  pk_code varchar(10) REFERENCES package, detlnetamt numeric(14,3) DEFAULT 0, detltotdisamt numeric(14,3) DEFAULT 0,
  PRIMARY KEY (bm_slno, bmc_cnt));
CREATE TABLE bill_payment (bm_slno int REFERENCES bill_mast, cash numeric(14,3) DEFAULT 0, card numeric(14,3) DEFAULT 0,
  cheque numeric(14,3) DEFAULT 0, credit numeric(14,3) DEFAULT 0, bank numeric(14,3) DEFAULT 0, bp_code varchar(10) DEFAULT '',
  bpc_paytypes varchar(50) DEFAULT '', bkc_code varchar(10) DEFAULT '', bkc_desc varchar(100) DEFAULT '');
CREATE TABLE refund (rf_slno int PRIMARY KEY, bm_slno int REFERENCES bill_mast, mh_code varchar(10), rf_no varchar(20),
  rfd_date timestamp NOT NULL DEFAULT now(), patientrefundableamt numeric(14,3) DEFAULT 0,
  creditrefundableamt numeric(14,3) DEFAULT 0, copayrefundableamt numeric(14,3) DEFAULT 0,
  deductrefundableamt numeric(14,3) DEFAULT 0);
CREATE TABLE refund_detl (rf_slno int REFERENCES refund, bmc_cnt int, procedurecode varchar(20), rdn_qty numeric(10,2) DEFAULT 0,
  bdn_refundamt numeric(14,3) DEFAULT 0, refundtaxamt numeric(14,3) DEFAULT 0, refunddiscountamt numeric(14,3) DEFAULT 0,
  refundsplit1 numeric(14,3) DEFAULT 0, refundsplit2 numeric(14,3) DEFAULT 0, refundcessamt numeric(14,3) DEFAULT 0);
CREATE TABLE petty_cash (pcc_slno int PRIMARY KEY, mh_code varchar(10), pcc_no varchar(20), pcd_date timestamp NOT NULL DEFAULT now(),
  pcc_paidto varchar(100), pcc_acchead varchar(100), pcn_amount numeric(14,3) DEFAULT 0, pcc_narration varchar(300),
  usc_code varchar(20) REFERENCES users);
CREATE TABLE investigation_order (io_slno serial PRIMARY KEY, pt_no varchar(20) REFERENCES patient, mh_code varchar(10),
  iod_orderdate date NOT NULL, ioc_type varchar(10), doc_code varchar(10) REFERENCES doctor, ioc_code varchar(20),
  ioc_desc varchar(200), ion_qty numeric(10,2) DEFAULT 1, ioc_remarks varchar(200) DEFAULT '');
