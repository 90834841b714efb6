-- The tests' own rows, made as the main application would make them.
INSERT INTO hospital VALUES (2, 'Rupees', 'Paise');
INSERT INTO multihospital VALUES ('H1', 'Cylaza General Hospital', 'MG Road, Kochi', '0484 2400000', 'Y', '32ABCDE1234F1Z5'),
  ('H2', 'Cylaza Clinic', 'Beach Road, Kollam', '0474 2700000', 'N', NULL);
INSERT INTO users VALUES ('U1', 'Billing User'), ('U2', 'Portal User');
INSERT INTO portal_settings VALUES ('H1', 'U2');
INSERT INTO outlet VALUES ('OU1', 'Main Pharmacy'), ('OU2', 'Counter Two');
INSERT INTO doctor VALUES ('D1', 'DR ARUN KUMAR', 'MBBS, MD', 'GENERAL MEDICINE'), ('D2', 'DR MEERA NAIR', 'MS', 'SURGERY');
INSERT INTO patient_type VALUES ('GEN', 'GENERAL');
INSERT INTO package VALUES ('PK1', 'Cardiac Checkup Package');
INSERT INTO patient VALUES ('P1001', 'Mr.', 'JOHN MATHEW', 'M', '1980-05-01', 'ABCDE1234F');
INSERT INTO bill_mast (bm_slno, mh_code, bm_no, bmc_billnoprefix, bmd_date, pt_no, sac_alias, ptc_name, ptn_yearage, ptc_sex,
  ptp_code, bmc_loadd1, bmc_mobileno, doc_code, bmc_cacr, bmn_cash, rpn_ptpayable, usc_code, ou_code) VALUES
  (1, 'H1', 'B0001', 'OP/', '2026-12-01 10:30', 'P1001', 'Mr.', 'JOHN MATHEW', 46, 'M', 'GEN', 'MG Road', '9847000001', 'D1', 'C', 1550, 1550, 'U1', 'OU1'),
  (2, 'H1', 'B0002', 'OP/', '2026-12-02 11:00', 'P1001', 'Mr.', 'JOHN MATHEW', 46, 'M', 'GEN', 'MG Road', '9847000001', 'D2', 'C', 450, 450, 'U1', 'OU1'),
  (3, 'H1', 'B0003', 'OP/', '2026-12-03 09:15', 'P1001', 'Mr.', 'JOHN MATHEW', 46, 'M', 'GEN', 'MG Road', '9847000001', 'D1', 'C', 1200, 1200, 'U1', 'OU1');
INSERT INTO bill_detl (bm_slno, bmc_cnt, procedurecode, procedure, units, rate, disc, discamt, netamt, packagecode, pk_code, detlnetamt) VALUES
  (1, 1, 'L001', 'Complete Blood Count', 2, 250, 10, 50, 450, '', NULL, 0),
  (1, 2, 'X001', 'X-Ray Chest', 1, 600, 0, 0, 600, '', NULL, 0),
  (1, 3, 'C001', 'ECG', 1, 300, 0, 0, 300, 'PK1', 'PK1', 500),
  (1, 4, 'C002', 'Echo Screening', 1, 200, 0, 0, 200, 'PK1', 'PK1', 500),
  (2, 1, 'S001', 'Consultation', 1, 300, 0, 0, 300, '', NULL, 0),
  (2, 2, 'S002', 'Dressing', 2, 75, 0, 0, 150, '', NULL, 0),
  (3, 1, 'L003', 'Blood Sugar', 4, 100, 0, 0, 400, '', NULL, 0),
  (3, 2, 'L004', 'Urine Routine', 2, 150, 0, 0, 300, '', NULL, 0),
  (3, 3, 'R001', 'Ultrasound', 1, 500, 0, 0, 500, '', NULL, 0);
INSERT INTO bill_payment (bm_slno, cash) VALUES (1, 1550), (2, 450), (3, 1200);
INSERT INTO refund VALUES (1, 1, 'H1', 'RF0001', '2026-12-04 12:00', 225, 0, 0, 0),
  (2, 3, 'H1', 'RF0002', '2026-12-05 12:00', 600, 0, 0, 0);
INSERT INTO refund_detl (rf_slno, bmc_cnt, procedurecode, rdn_qty, bdn_refundamt, refunddiscountamt) VALUES
  (1, 1, 'L001', 1, 225, 25), (2, 1, 'L003', 1, 100, 0), (2, 3, 'R001', 1, 500, 0);
INSERT INTO petty_cash VALUES (1, 'H1', 'PC0001', '2026-12-06', 'City Stationers', 'Office Stationery', 1250.50, 'Printer paper and toner', 'U1'),
  (2, 'H1', 'PC0002', '2026-12-07', 'Kerala Taxi Service', 'Travel', 780, 'Cab for blood sample pickup', 'U1');
INSERT INTO investigation_order (pt_no, mh_code, iod_orderdate, ioc_type, doc_code, ioc_code, ioc_desc) VALUES
  ('P1001', 'H1', '2026-12-08', 'LAB', 'D1', 'L001', 'Complete Blood Count'),
  ('P1001', 'H1', '2026-12-08', 'LAB', 'D1', 'L005', 'Liver Function Test'),
  ('P1001', 'H1', '2026-12-08', 'RAD', 'D1', 'R002', 'CT Brain'),
  ('P1001', 'H1', '2026-12-08', 'LAB', 'D2', 'L006', 'Thyroid Profile'),
  ('P1001', 'H1', '2026-12-09', 'LAB', 'D1', 'L007', 'Serum Creatinine');
