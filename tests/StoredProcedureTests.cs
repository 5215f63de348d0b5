/*
 * Runs a stored procedure through the plug-in helper against a test database and checks how the
 * results come back. xUnit builds one Database fixture from a SQL script and shares it across the
 * tests in this class, and the constructor points the helper at that database. The tests check
 * that arguments bind by position, how result tables are named, how rows map to models including
 * nulls, the helper's argument-count error, and that server errors reach the caller as
 * SqlException.
 */
using System.Data;
using System.Data.SqlClient;
using Obdalia.Int.Platform.BSPDynamicsGP;
using Xunit;

namespace DynamicsGP.Tests
{
    /// <summary>
    /// The plug-in's stored procedure helper against the GP server stand-in.
    /// </summary>
    public class StoredProcedureTests : IClassFixture<StoredProcedureTests.Database>
    {
        public class Database : GPDatabase { public Database() : base("storedprocedure.sql") { } }

        public class Row
        {
            public int Number { get; set; }
            public decimal Amount { get; set; }
            public string Name { get; set; }
            public DateTime Day { get; set; }
        }

        private readonly DynamicsGPHelper.StoredProcedure _procedure;

        public StoredProcedureTests(Database db)
        {
            // The port comes from GPSERVER_PORT, or 14330 if it is unset, and the catalog is the
            // fixture's database name.
            _procedure = new DynamicsGPHelper.StoredProcedure($"Data Source=127.0.0.1,{Environment.GetEnvironmentVariable("GPSERVER_PORT") ?? "14330"};Initial Catalog={db.Name};User ID=sa;Password=secret;;MultipleActiveResultSets=True;", "TC_Test_Rows");
        }

        [Fact]
        public void ParametersAreBoundByPositionAndResultSetsNamedAndMappedAsTheyCome()
        {
            // The three values bind in order, and the test expects the first result set to be
            // named ROWS and the second to keep the default name Table1.
            DataSet ds = _procedure.ExecuteDataSet("A", 2, 1.5m);

            Assert.Equal(new[] { "ROWS", "Table1" }, ds.Tables.Cast<DataTable>().Select(table => table.TableName));
            List<Row> rows = new DynamicsGPHelper.ModelHandler<Row>().FillModel(ds.Tables["ROWS"]);
            // With "A", 2, 1.5m the test expects Numbers 1 and 2, Amounts 1.5 and 3.0 (Number
            // times 1.5), and Names A1 and A2.
            Assert.Equal(new[] { (1, 1.5m, "A1", new DateTime(2026, 12, 2)), (2, 3.0m, "A2", new DateTime(2026, 12, 3)) },
                rows.Select(row => (row.Number, row.Amount, row.Name, row.Day)));
        }

        public class Count
        {
            public int? Value { get; set; }
        }

        [Fact]
        public void ModelHandlerMapsDatabaseNullsNullableTypesAndASetWithoutTables()
        {
            // With an empty name and a count of 1, the test expects one row whose Name column is
            // DBNull.
            DataTable table = _procedure.ExecuteDataTable("", 1, 1m);
            var rows = new DynamicsGPHelper.ModelHandler<Row>();
            Assert.Null(rows.FillModel(table).Single().Name);
            Assert.Null(rows.FillModel(table.Rows[0]).Name);
            // A DataSet with no tables is expected to map to null, not to an empty list.
            Assert.Null(rows.FillModel(new DataSet()));

            var counts = new DynamicsGPHelper.ModelHandler<Count>();
            // A Count whose Value is null should be written to the DataSet and read back as null.
            DataSet ds = counts.FillDataSet(new List<Count> { new Count { Value = 3 }, new Count() });
            Assert.Equal(new int?[] { 3, null }, counts.FillModel(ds).Select(count => count.Value));
        }

        [Fact]
        public void WrongNumberOfValuesGivesTheHelpersOwnError()
        {
            // Two values for a call that took three are expected to fail in the helper with
            // ArgumentException.
            ArgumentException exception = Assert.ThrowsAny<ArgumentException>(() => _procedure.ExecuteDataSet("A", 2));
            Assert.Contains("does not match number of values", exception.Message);
        }

        [Fact]
        public void DatabaseErrorReachesTheCallerAsSqlException()
        {
            // A negative count is expected to make the procedure raise an error, which the caller
            // receives as SqlException with the server's message.
            SqlException exception = Assert.Throws<SqlException>(() => _procedure.ExecuteDataTable("A", -1, 1m));
            Assert.Contains("count -1 is negative", exception.Message);
        }
    }
}
