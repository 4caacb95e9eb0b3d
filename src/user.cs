/*
 * Looks up, creates and updates rows of the user table. Each method opens a new Database, builds
 * SQL text with every string passed through Quote, and reports the outcome as a bool plus a
 * message in userError.
 */
using System;
using System.Data;
using System.Data.SQLite;


namespace PAInquiry 
{
    public class user
    {
        public user()
        {
            setDefaults();
        }

        public Int32 userID { get; set; }
        public string userName { get; set; }
        public string userPassword { get; set; }
        public string userType { get; set; }
        public string userError { get; set; }                

        /// <summary>
        /// Matches on both login and password. A null table means a database error, and zero rows
        /// means no match. Otherwise the first row's columns are copied into the properties.
        /// userError is not cleared on success.
        /// </summary>
        public bool readUser(string name, string password)
        {
            Database db = new Database();
            string query = string.Format("select upk,ulogin, upass, utype from user where ulogin='{0}' and upass='{1}'", Quote(name), Quote(password));
            DataTable dataExists = db.LoadData(query);

            if (dataExists == null)
            {
                userError = db.dbError;
                return false;
            }

            if (dataExists.Rows.Count == 0)
            {
                userError = "Invalid User name or Password";
                return false;
            }

            userID = Convert.ToInt32(dataExists.Rows[0]["upk"]);
            userName = dataExists.Rows[0]["ulogin"].ToString();
            userPassword = dataExists.Rows[0]["upass"].ToString();
            userType = dataExists.Rows[0]["utype"].ToString();

            return true;
        }

        public bool writeUser(string name, string password, string type)
        {
            Database db = new Database();
            // The count query runs once so that a database error can be reported before the
            // duplicate check runs it again.
            string query = string.Format("select count(*) from user where ulogin='{0}'", Quote(name));
            db.ExecuteScalar(query);

            if (db.dbError != string.Empty)
            {
                userError = db.dbError;
                return false;
            }

            if (db.ExecuteScalar(query) > 0)
            {
                // Uses the raw name, not the quoted one, so the message shows what the caller
                // passed in.
                userError = string.Format("User {0} already exists", name);
                return false;
            }

            query = string.Format("insert into user (ulogin,upass,utype) values('{0}','{1}','{2}')", Quote(name), Quote(password), Quote(type));
            db.ExecuteQuery(query);

            if (db.dbError != string.Empty)
            {
                userError = db.dbError;
                return false;
            }

            return true;
        }

        public bool updateUser(string name, string password, string type, int key)
        {

            Database db = new Database();
            // key is an int, so it goes into the text unquoted; every other value is quoted.
            string query = string.Format("update user set ulogin='{0}', upass='{1}', utype='{2}' where upk={3}",
                                            Quote(name),
                                            Quote(password),
                                            Quote(type),
                                            key);

            db.ExecuteQuery(query);

            if (db.dbError != string.Empty)
            {
                userError = db.dbError;
                return false;
            }

            return true;

        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal, for example
        /// O'Neil becomes O''Neil. A null input passes through unchanged.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Called by the constructor, so a new user has ID 0 and empty strings rather than nulls.
        /// </summary>
        private void setDefaults()
        {
            userID = 0;
            userName = "";
            userPassword = "";
            userType = "";
            userError = "";
        }
    }
}
