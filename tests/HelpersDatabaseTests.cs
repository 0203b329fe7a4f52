/*
 * Runs HelperDatabase calls against a separate SqlServerStandIn process, which the StandIn fixture
 * starts once for the test class and kills when it is disposed. The fixture picks a free loopback
 * port and waits for the process to start listening. It then drops and rebuilds test_items, its
 * two SQL functions and four rows, so every run starts from the same data. All tests share that
 * database; one test's UPDATE changes gear's qty, and the counts checked in the other tests hold
 * whether it runs before or after them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Helpers.Database;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port, on the PostgreSQL server that
    /// POSTGRES_CONNECTION names, and makes the schema through ExecuteNonQuery.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly string ConnectionString;

        public StandIn()
        {
            // Port 0 makes the system choose a free port; the listener is stopped at once so the
            // child process can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // When POSTGRES_CONNECTION is unset, this local default is passed on to the process.
            string postgres = Environment.GetEnvironmentVariable("POSTGRES_CONNECTION") ?? "Host=localhost;Username=standin;Password=standin;Database=standin";
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "SqlServerStandIn.dll") + "\" " + port + " \"" + postgres + "\"") { RedirectStandardOutput = true };
            process = Process.Start(info);
            // Program.Main writes its "Listening on" line only after listener.Start, so this read
            // blocks until the port accepts connections.
            process.StandardOutput.ReadLine();
            ConnectionString = "Server=127.0.0.1," + port + ";User ID=test;Password=test;Database=stock";

            // PostgreSQL runs these statements, so they use its dialect: CASCADE also drops the
            // functions that return test_items rows, and CREATE OR REPLACE lets them be rebuilt.
            HelperDatabase.ExecuteNonQuery("DROP TABLE IF EXISTS test_items CASCADE; CREATE TABLE test_items (item varchar(20), qty int, price float8, active bool)", ConnectionString);
            HelperDatabase.ExecuteNonQuery("CREATE OR REPLACE FUNCTION test_items_from(minqty int) RETURNS SETOF test_items AS $$ SELECT * FROM test_items WHERE qty >= minqty ORDER BY qty $$ LANGUAGE sql", ConnectionString);
            HelperDatabase.ExecuteNonQuery("CREATE OR REPLACE FUNCTION test_items_count(minqty int) RETURNS int AS $$ SELECT count(*)::int FROM test_items WHERE qty >= minqty $$ LANGUAGE sql", ConnectionString);
            // nut's price is DBNull.Value, so it is stored as NULL; gear starts with qty 0.
            foreach (var row in new (string, int, object, bool)[] { ("bolt", 3, 0.5, true), ("nut", 12, DBNull.Value, false), ("washer", 40, 0.25, true), ("gear", 0, 9.0, true) })
            {
                HelperDatabase.ExecuteNonQuery("INSERT INTO test_items VALUES (@item, @qty, @price, @active)", Parameters(("@item", row.Item1), ("@qty", row.Item2), ("@price", row.Item3), ("@active", row.Item4)), ConnectionString);
            }
        }

        public static List<SqlParameter> Parameters(params (string, object)[] values)
        {
            return values.Select(value => new SqlParameter(value.Item1, value.Item2)).ToList();
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class HelpersDatabaseTests : IClassFixture<StandIn>
    {
        private readonly string connectionString;

        public HelpersDatabaseTests(StandIn standIn)
        {
            connectionString = standIn.ConnectionString;
        }

        private static string[] Rows(DataSet dataSet)
        {
            // A NULL value prints as an empty string, so the nut row reads "nut 12  False", with
            // two spaces.
            return dataSet.Tables[0].Rows.Cast<DataRow>().Select(row => string.Join(" ", row.ItemArray)).ToArray();
        }

        [Fact]
        public void ExecuteProcedureReturnsTheRowsItsParameterSelects()
        {
            DataSet stock = HelperDatabase.ExecuteProcedure("test_items_from", StandIn.Parameters(("@minqty", 10)), connectionString);
            // With minqty 10, nut (12) and washer (40) are kept in qty order; bolt (3) and gear (0
            // or 7) fall below.
            Assert.Equal(new[] { "nut 12  False", "washer 40 0.25 True" }, Rows(stock));
            // int, float8 and bool are in FixedTypes and keep their types; varchar is not, so it
            // arrives as nvarchar text.
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(double), typeof(bool) }, stock.Tables[0].Columns.Cast<DataColumn>().Select(column => column.DataType));
        }

        [Fact]
        public void ACallersConnectionStaysOpenAndUsableAfterARejectedStatement()
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // PostgreSQL's failure comes back as a class 16 ERROR token, which SqlClient
                // raises as a SqlException carrying PostgreSQL's message.
                SqlException rejected = Assert.Throws<SqlException>(() => HelperDatabase.ExecuteNonQuery("SELECT * FROM test_missing WHERE qty = @qty", StandIn.Parameters(("@qty", 1)), connection));
                Assert.Contains("test_missing", rejected.Message);

                // Every qty is at least 0, so all four rows come back.
                Assert.Equal(4, HelperDatabase.ExecuteProcedure("test_items_from", StandIn.Parameters(("@minqty", 0)), connection).Tables[0].Rows.Count);
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void AFailedCallOnItsOwnConnectionGivesTheConnectionBack()
        {
            // With a pool of one connection and a 3-second timeout, the final call can succeed
            // only if both failed calls released their connection.
            string onePooled = connectionString + ";Max Pool Size=1;Connect Timeout=3";
            Assert.Throws<SqlException>(() => HelperDatabase.ExecuteProcedure("test_missing", onePooled));
            Assert.Throws<SqlException>(() => HelperDatabase.ExecuteNonQuery("SELECT * FROM test_missing", onePooled));
            Assert.Equal(0, HelperDatabase.ExecuteNonQuery("SELECT 1", onePooled));
        }

        [Fact]
        public void ExecuteNonProcedureGivesTheFunctionsInteger()
        {
            // The function's integer comes back as the RPC return status; two rows, nut and
            // washer, have qty of at least 10.
            Assert.Equal(2, HelperDatabase.ExecuteNonProcedure("test_items_count", StandIn.Parameters(("@minqty", 10)), connectionString));
        }

        [Fact]
        public void ExecuteNonQueryWithParametersChangesRowsAndGivesZero()
        {
            Assert.Equal(0, HelperDatabase.ExecuteNonQuery("UPDATE test_items SET qty = @qty WHERE item = @item", StandIn.Parameters(("@qty", 7), ("@item", "gear")), connectionString));
            // Once gear's qty is 7, the rows with qty of at least 5 are nut, washer and gear,
            // which makes 3.
            Assert.Equal(3, HelperDatabase.ExecuteNonProcedure("test_items_count", StandIn.Parameters(("@minqty", 5)), connectionString));
        }
    }
}
