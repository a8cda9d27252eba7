using System;
using System.Data;

namespace BellaNo
{
    public class BaseDAL
    {
        public bool InsertOrUpdateDefault(string cmd)
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute(cmd, CommandType.Text);
                    DB.Commit();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
