/*
 * Wraps one SQLite file in open-per-call helpers. Each database operation builds a fresh
 * connection with SetConnection, opens it, runs a command kept in sql_cmd, and closes through
 * CloseConnection in a finally block. Failures are not thrown: each public call clears dbError
 * first, stores the failure message there and returns a sentinel (false, -1, null or 0). copyDB is
 * the one method that lets exceptions escape. An import calls InsertNewPatient once per record and
 * then InitializeDB, whose row is what Exists later counts.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;

namespace PAInquiry
{
    public class Database
    {
        private const int PID = 0;
        private const int FNAME = 1;
        private const int LNAME = 2;
        private const int MI = 3;
        private const int DOB = 4;
        private const int TOB = 5;
        private const int REPORTTYPE = 6;
        private const int CONFIDENTIAL = 7;

        #region PROPERTIES
        public SQLiteConnection sql_con { get; set; }
        public SQLiteCommand sql_cmd { get; set; }
        public SQLiteDataAdapter sql_db { get; set; }

        public String companyName { get; set; }
        public String productName { get; set; }
        public String dbName { get; set; }
        /// <summary>
        /// Last failure message; every public operation clears it first, so read it right after the
        /// call that failed.
        /// </summary>
        public String dbError { get; set; }
        public String dbhomeDir {get; set; }
        #endregion
        public Database()
        {
            
            SetDefaults();
          

        }
        public bool Exists()
        {
            dbError = "";
            try
            {
                String newdbname = String.Format("{0}\\{1}", this.dbhomeDir, this.dbName);
                if (!File.Exists(newdbname)) throw new Exception("Database File not found");
                // check if table exists
                String test = "select count(*) from initialized";
                // ExecuteScalar also returns 0 when the query fails, so a missing initialized
                // table counts as uninitialized too; the throw then replaces dbError with this
                // exception's message.
                if (this.ExecuteScalar(test) == 0)
                    throw new Exception("");
                                
            }
            catch (Exception ex)
            {
                this.dbError = ex.Message;
                return (false);
            }
            return(true);
        }

        public void copyDB()
        {
            dbError = "";
            try
            {
              
                // GetDirectoryName of the startup folder yields its parent, so the template
                // database is taken from one level above the executable's folder; an existing copy
                // in the home directory is overwritten.
                string path = Path.GetDirectoryName(Application.StartupPath);
                string sourcePath = String.Format("{0}\\{1}", path, dbName);
                string destFile = String.Format("{0}\\{1}", dbhomeDir, dbName);

                System.IO.File.Copy(sourcePath, destFile, true);
               
                
            }
            catch
            {
                // Unlike the other members, failures reach the caller as exceptions, and dbError
                // stays cleared.
                throw;
            }
        }

        private void SetConnection()
        {
            string dbhomeExport = String.Format("{0}\\{1}", this.dbhomeDir, this.dbName);
            string sql_con_str = String.Format("Data Source={0}; Version=3;", dbhomeExport);
            // The connection is only created here; callers open it, and each call replaces the
            // previous connection object.
            sql_con = new SQLiteConnection(sql_con_str);
        }

        private void CloseConnection()
        {
            // The command's statements are disposed first: until then the library keeps the file
            // open, and an unfinished transaction's lock held, even after Close.
            if (sql_cmd != null) sql_cmd.Dispose();
            if (sql_con != null) sql_con.Close();
        }

        public bool InitializeDB(int records)
        {
            dbError = "";
            string stamp;

            try
            {
                SetConnection();

               
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                // The record count is formatted into the SQL as a quoted literal, while the local
                // timestamp goes through a parameter as "yyyy-MM-dd HH:mm:ss" text.
                sql_cmd.CommandText = String.Format("insert into initialized (numrec,created) values ('{0}',@created)", records );
                stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                sql_cmd.Parameters.Add("@created", System.Data.DbType.DateTime).Value = stamp;
                sql_cmd.ExecuteNonQuery();            }
            catch (System.Exception ex)
            {
                dbError = ex.Message;
                return false;
            }
            finally
            {
                CloseConnection();
            }
            return true;
    
        }
      
       

        public int InsertNewPatient(byte[] pdf, int pdfstart, int pdflen, string[] patient, string[,] draw, int count)
        {
            dbError = "";
            try
            {

                // Copies only the document bytes out of the record body; a start or length outside
                // the array makes BlockCopy throw, which ends as -1.
                byte[] arraydata = new byte[pdflen];
                Buffer.BlockCopy(pdf, pdfstart, arraydata, 0, pdflen);   
                this.SetConnection();
                sql_con.Open();
                SQLiteTransaction transaction = sql_con.BeginTransaction();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "insert into export (reptype,pid,lname,fname,mi,dob,pdf) values (@reptype,@pid,@lname,@fname,@mi,@dob,@pdfFile)";
                sql_cmd.Parameters.Add("@reptype", System.Data.DbType.String).Value = patient[REPORTTYPE];
                sql_cmd.Parameters.Add("@pdfFile", System.Data.DbType.Binary).Value = arraydata;
                // Patient text fields are the fixed-width slices from the archive and are stored
                // with whatever padding they carry.
                sql_cmd.Parameters.Add("@pid", System.Data.DbType.String).Value = patient[PID];
                sql_cmd.Parameters.Add("@lname", System.Data.DbType.String).Value = patient[LNAME];
                sql_cmd.Parameters.Add("@fname", System.Data.DbType.String).Value = patient[FNAME];
                sql_cmd.Parameters.Add("@mi", System.Data.DbType.String).Value = patient[MI];
                // The date of birth is parsed by the current culture's rules and rewritten as
                // yyyy-MM-dd; text that does not parse fails the whole report.
                DateTime dateConvert = Convert.ToDateTime(patient[DOB]);
                string dob = dateConvert.ToString("yyyy-MM-dd");
                sql_cmd.Parameters.Add("@dob", System.Data.DbType.DateTime).Value = dob;
                sql_cmd.ExecuteNonQuery();
                // Key of the export row just inserted on this connection; each draw row stores it
                // in link.
                long pkid = sql_con.LastInsertRowId;
                for (int i = 0; i< count;i++)
                {
                    // Each draw joins its 10-character date and 8-character time and is stored as
                    // "yyyy-MM-dd HH:mm:ss". The command object is reused: its parameters stay
                    // attached, but this statement names none of them.
                    DateTime dateConvert1 = Convert.ToDateTime(String.Format("{0} {1}", draw[i,0], draw[i,1]));
                    string stamp = dateConvert1.ToString("yyyy-MM-dd HH:mm:ss");
                    sql_cmd.CommandText = String.Format("insert into drawdt (link, draw) values ({0},'{1}')", pkid, stamp);
                    sql_cmd.ExecuteNonQuery();
                }

                // Reached only on success; on an exception the close in finally rolls back the
                // report and any of its draws.
                transaction.Commit();
                // The key is narrowed to int; -1 is reserved for failure.
                return ((int)pkid);
            }
            catch (Exception ex)
            {

                dbError = ex.Message;
                return(-1);
            }
            finally
            {
                CloseConnection();
            }
        }
   
        /// <summary>
        /// Replaces the stored document of the export row whose pk matches key; a key that matches
        /// no row is not reported, and failures only set dbError.
        /// </summary>
        public void WriteBlob(byte[] buffer, int key)
        {
            dbError = "";
            try
            {
                this.SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "update export set pdf=@pdfFile where pk=@pk";
                sql_cmd.Parameters.Add("@pk", System.Data.DbType.Int32).Value = key;

                sql_cmd.Parameters.Add("@pdfFile", System.Data.DbType.Binary, 20).Value = buffer;
                sql_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                dbError = ex.Message;
            }
            finally
            {
                CloseConnection();
            }
        }

        public byte[] ReadPDF(int key)
        {
            dbError = "";
            try
            {
                string query = String.Format("select pdf from export where pk={0}", key);
                byte[] array = null;
                this.SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = query;
                using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
                {
                    // If several rows match, the last one read is kept; with none the result stays
                    // null, the same value returned on failure, so only dbError tells the two
                    // apart.
                    while (reader.Read())
                    {
                        array = GetBytes(reader);
                    }

                }

                return (array);
            }
            catch (Exception ex)
            {
                dbError = ex.Message;
                return (null);
            }
            finally
            {
                CloseConnection();
            }
        }
     
        /// <summary>
        /// Streams column 0 of the current row in 2 KiB pieces until GetBytes returns 0; a
        /// 5000-byte document arrives as 2048, 2048 and 904 bytes at offsets 0, 2048 and 4096.
        /// </summary>
        private byte[] GetBytes(SQLiteDataReader reader)
        {

            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            using (MemoryStream stream = new MemoryStream())
            {

                while ((bytesRead = reader.GetBytes(0, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)bytesRead);
                    fieldOffset += bytesRead;
                }
                
                
                return stream.ToArray();
            }
        }
        #region DATABASE
        /// <summary>
        /// Runs any statement that returns no rows; failures show only through dbError.
        /// </summary>
        public void ExecuteQuery(string txtQuery)
        {
            dbError = "";
            try
            {
                this.SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = txtQuery;
                sql_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                dbError = ex.Message;
            }
            finally
            {
                CloseConnection();
            }
        }
        /// <summary>
        /// Returns the query's rows, or null on failure; the adapter is disposed in finally before
        /// the connection closes.
        /// </summary>
        public DataTable LoadData(string txtQuery)
        {
            DataTable data = new DataTable();
            dbError = "";
            try
            {
                this.SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = txtQuery;
                sql_db = new SQLiteDataAdapter(txtQuery, sql_con);
                sql_db.Fill(data);
                return (data);
            }
            catch (Exception ex)
            {
                dbError = ex.Message;
                return (null);
            }
            finally
            {
                if (sql_db != null) sql_db.Dispose();
                CloseConnection();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as an int. Zero is ambiguous: it also comes
        /// back when there is no row, on any error, and for a NULL result, since DBNull fails the
        /// conversion and lands in the catch.
        /// </summary>
        public int ExecuteScalar(string query)
        {
            dbError = "";
            try
            {
                this.SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = query;
                object value = sql_cmd.ExecuteScalar();
                if (value != null)
                {
                    return Convert.ToInt32(value);
                }

                return 0;
            }
            catch (Exception ex)
            {
                dbError = ex.Message;
                return 0;
            }
            finally
            {
                CloseConnection();
            }
        }

        #endregion


        /// <summary>
        /// Sets the company, product and database file names, then asks the key-file manager for
        /// the home directory that every connection path here is built on.
        /// </summary>
        private void SetDefaults()
        {
            this.companyName = "TorsaLor";
            this.productName = "PAInquiry";
            this.dbName = "painquery.db3";
            Allies.Security.KeyfileManager mgr = new Allies.Security.KeyfileManager();
            mgr.companyName = this.companyName;
            mgr.productName = this.productName;
            this.dbhomeDir = mgr.getHomeDir();
        }
    }
}
