using System;
using System.Configuration;
using System.Data;
using Npgsql;

namespace Cylaza.Mediware.CAS.Domain
{
    /// <summary>Runs the BLLs' SQL on the CAS database (connection string "CAS" in Web.config); values go as @p0, @p1...</summary>
    internal static class Db
    {
        private static NpgsqlCommand Command(string sql, object[] args)
        {
            var cmd = new NpgsqlCommand(sql, new NpgsqlConnection(ConfigurationManager.ConnectionStrings["CAS"].ConnectionString));
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            using (cmd.Connection)
            {
                var dt = new DataTable();
                new NpgsqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        public static int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        public static object Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
