-- A procedure for the stored procedure helper's own test: a named result set of typed rows and an
-- unnamed one. A blank name gives rows whose Name is NULL.
CREATE FUNCTION TC_Test_Rows(p_NAME text, p_COUNT integer, p_AMOUNT numeric) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE named refcursor := 'named'; unnamed refcursor := 'unnamed';
BEGIN
    IF p_COUNT < 0 THEN RAISE EXCEPTION 'count % is negative', p_COUNT; END IF;
    OPEN named FOR SELECT 'ROWS' AS "DatasetTableName", n AS "Number", p_AMOUNT * n AS "Amount", NULLIF(p_NAME, '') || n AS "Name",
        timestamp '2026-12-01' + n * interval '1 day' AS "Day" FROM generate_series(1, p_COUNT) n;
    RETURN NEXT named;
    OPEN unnamed FOR SELECT p_NAME AS "Name";
    RETURN NEXT unnamed;
END $$;
