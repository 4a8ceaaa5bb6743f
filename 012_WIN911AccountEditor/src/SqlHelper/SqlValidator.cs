using System;
using System.Data.SqlClient;

namespace WIN_911_Account_Editor.SqlHelper
{
    /// <summary>
    /// Checks a login's rights in a SQL Server instance, connecting with Windows authentication.
    /// </summary>
    public class SqlValidator
    {
        private const string RolesQuery =
            "SELECT IS_SRVROLEMEMBER('sysadmin', @login), IS_SRVROLEMEMBER('dbcreator', @login), " +
            "IS_ROLEMEMBER('db_datareader', @login), IS_ROLEMEMBER('db_datawriter', @login)";

        /// <summary>
        /// True when the login is sysadmin or dbcreator, or both db_datareader and db_datawriter;
        /// otherwise errMsg says why not. Only the first userNameLength and sqlInstanceLength
        /// characters are used; reserved is not read.
        /// </summary>
        public bool ValidateDatabase(string userName, int userNameLength, string sqlInstance, int sqlInstanceLength, int reserved, out string errMsg)
        {
            var login = userName.Substring(0, userNameLength);
            var connectionString = new SqlConnectionStringBuilder
            {
                DataSource = sqlInstance.Substring(0, sqlInstanceLength),
                IntegratedSecurity = true
            }.ConnectionString;

            try
            {
                using (var connection = new SqlConnection(connectionString))
                using (var command = new SqlCommand(RolesQuery, connection))
                {
                    command.Parameters.AddWithValue("@login", login);
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();
                        bool IsMember(int role) => !reader.IsDBNull(role) && reader.GetInt32(role) == 1;

                        if (IsMember(0) || IsMember(1) || (IsMember(2) && IsMember(3)))
                        {
                            errMsg = string.Empty;
                            return true;
                        }
                    }
                }

                errMsg = $"The login '{login}' is neither 'sysadmin' nor 'dbcreator', nor both 'db_datareader' and 'db_datawriter'.";
                return false;
            }
            catch (Exception ex)
            {
                errMsg = $"Unable to check the login '{login}' in SQL Server instance '{sqlInstance}': {ex.Message}";
                return false;
            }
        }
    }
}
