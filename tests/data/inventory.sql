-- Inventory report and catalog: A100 (sales inventory) and K200 (kit) at EAST and WEST, Z300 (inactive) at EAST only.
-- Each item also has its all-sites row (RCRDTYPE 1), which the report must not count again.
INSERT INTO IV40700 (LOCNCODE, LOCNDSCR) VALUES ('EAST', 'East warehouse'), ('WEST', 'West warehouse');
INSERT INTO IV40400 (ITMCLSCD) VALUES ('PARTS'), ('KITS');
INSERT INTO IV40201 VALUES ('EACH', 'Each');
INSERT INTO IV00101 (ITEMNMBR, ITEMDESC, ITEMTYPE, ITMCLSCD, UOMSCHDL, INACTIVE, ITMTRKOP) VALUES
    ('A100', 'Widget', 1, 'PARTS', 'EACH', 0, 3), ('K200', 'Widget kit', 3, 'KITS', 'EACH', 0, 1), ('Z300', 'Old widget', 1, 'PARTS', 'EACH', 1, 1);
INSERT INTO IV00102 (ITEMNMBR, LOCNCODE, RCRDTYPE, QTYONHND, ATYALLOC, QTYONORD) VALUES
    ('A100', '', 1, 15, 3, 5), ('A100', 'EAST', 2, 10, 2, 5), ('A100', 'WEST', 2, 5, 1, 0),
    ('K200', '', 1, 7, 0, 0), ('K200', 'EAST', 2, 4, 0, 0), ('K200', 'WEST', 2, 3, 0, 0),
    ('Z300', '', 1, 1, 0, 0), ('Z300', 'EAST', 2, 1, 0, 0);
INSERT INTO IV00105 VALUES ('A100', 'USD', 12.5), ('A100', 'EUR', 11), ('K200', 'USD', 40), ('Z300', 'USD', 2);
