using System.Configuration;
using System.Data;
using BellaNo;

namespace Mironex.Tests
{
    /// <summary>
    /// Points BellaNo at the SQL Server stand-in that tests/run starts, and reads rows back from it.
    /// </summary>
    public static class Banco
    {
        /// <summary>
        /// Throws NullReferenceException if the config has no DbMironex entry. The value goes into
        /// a static field that every SqlServerDb here relies on.
        /// </summary>
        public static void Conectar()
        {
            SqlServerDb.DbMironex = ConfigurationManager.ConnectionStrings["DbMironex"].ConnectionString;
        }

        public static DataTable Select(string sql)
        {
            // Runs on every call so the static setting is in place even if no test constructor has
            // run.
            Conectar();
            using (SqlServerDb db = new SqlServerDb())
            {
                return db.Select(sql);
            }
        }

        public static object Scalar(string sql)
        {
            Conectar();
            using (SqlServerDb db = new SqlServerDb())
            {
                return db.ExecuteScalar(sql);
            }
        }
    }
}
