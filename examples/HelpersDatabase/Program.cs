using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Helpers.Database;

namespace Examples.HelpersDatabase
{
    /// <summary>
    /// Makes a table and a set-returning function, adds rows with parameters, and prints what
    /// ExecuteProcedure returns for the minimum quantity given on the command line.
    /// Arguments: the connection string, then the minimum quantity.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string connectionString = args[0];
            HelperDatabase.ExecuteNonQuery("DROP TABLE IF EXISTS example_stock CASCADE; CREATE TABLE example_stock (item text, qty int)", connectionString);
            HelperDatabase.ExecuteNonQuery("CREATE FUNCTION example_stock_from(minqty int) RETURNS SETOF example_stock AS $$ SELECT * FROM example_stock WHERE qty >= minqty ORDER BY qty $$ LANGUAGE sql", connectionString);
            foreach (var row in new[] { ("bolt", 3), ("nut", 12), ("washer", 40) })
            {
                HelperDatabase.ExecuteNonQuery("INSERT INTO example_stock VALUES (@item, @qty)",
                    new List<SqlParameter> { new SqlParameter("@item", row.Item1), new SqlParameter("@qty", row.Item2) }, connectionString);
            }

            DataSet stock = HelperDatabase.ExecuteProcedure("example_stock_from",
                new List<SqlParameter> { new SqlParameter("@minqty", int.Parse(args[1])) }, connectionString);
            foreach (DataRow row in stock.Tables[0].Rows)
            {
                Console.WriteLine(row["item"] + " " + row["qty"]);
            }
        }
    }
}
