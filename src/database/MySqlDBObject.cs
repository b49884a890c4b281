/*
 * Records article processing state in the processing_list table, opening a new connection per
 * statement from the connection string in app settings. saveProcessingList inserts a row for a new
 * article number, or updates an existing row only when the incoming modified date is newer. The
 * other two methods set process_flag to 2 for a delete or 1 for an update. Article number and jid
 * are passed as parameters, while dates are embedded as STR_TO_DATE expressions from
 * getSQLDateTime. The sqlComd and sqlDR fields are shared by every method of an instance.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using log4net;

namespace ProcessSitecoreNLM.database
{
    class MySqlDBObject
    {

        private static ILog log = LogManager.GetLogger(typeof(MySqlDBObject));

        private MySqlCommand sqlComd;
        private MySqlDataReader sqlDR;
        private string connectionString;

        public MySqlDBObject()
        {
            connectionString = getConfigValue(constants.Constants.CONN_STRING);
        }

        private MySqlConnection getConnection()
        {
            MySqlConnection sqlConn;
            sqlConn = new MySqlConnection(connectionString);
            sqlConn.Open();
            return sqlConn;
        }

        public bool saveProcessingList(string articleID, string jid, DateTime publishDate,
                        DateTime createdDate, DateTime modifiedDate, 
                        DateTime issueDate, string articleTitle, string update)
        {
            // An "ecorrected" pub-type means process_flag 1 and complete_flag 0: flagUpdate
            // splices them into the UPDATE text, and status supplies the last two INSERT values.
            // Otherwise an update leaves the flags alone and an insert writes 0,0.
            string flagUpdate = " ";
            string status = "0,0";

            if (update != null && update.Equals("ecorrected"))
            {
                flagUpdate = ",process_flag=1, complete_flag=0";
                status = "1,0";
            }

            string selectStatement = "select * from processing_list where article_number=@articleNumber";
            MySqlConnection conn = getConnection();
            int result = 0;
            sqlComd = new MySqlCommand(selectStatement, conn);
            sqlComd.Parameters.AddWithValue("@articleNumber", articleID);
            // This reader stays open on conn while the insert or update runs, which is why each of
            // those statements opens its own second connection.
            sqlDR = sqlComd.ExecuteReader();
            if (sqlDR.HasRows)
            {
                
                // article_title is reset to an empty string. The trailing modified_date condition
                // leaves a row unchanged when its stored date is equal or later; for example,
                // stored 10:00 and incoming 09:00 update nothing and result stays 0.
                string updateStatement = "update processing_list set"                                                                                  +
                                                " article_title = ''"    
                                                + ", created_date=" +  getSQLDateTime(createdDate) 
                                                + ", modified_date=" + getSQLDateTime(modifiedDate)
                                                +flagUpdate 
                                                + ", publish_date=" + getSQLDateTime(publishDate) 
                                                + ", issue_date=" + getSQLDateTime(issueDate) 
                                                + ", last_transmission_date=NOW()" 
                                                + " where article_number=@articleNumber" + 
                                                " and  modified_date<" + getSQLDateTime(modifiedDate);

                log.Info("updateStatement :"+updateStatement);
                MySqlConnection connSql = getConnection();
                MySqlCommand sqlComUpdate = new MySqlCommand(updateStatement, connSql);
                sqlComUpdate.Parameters.AddWithValue("@articleNumber", articleID);
                result = sqlComUpdate.ExecuteNonQuery();
                sqlComUpdate.Dispose();
                connSql.Close();
            }
            else
            {
                // No column list is given, so the values fill the table's columns in order:
                // article number, jid, empty title, created, modified, publish, issue, the current
                // time, and the two flag values.
                string insertStatement = "insert into processing_list values(@articleNumber," +
                                           "@jid,''" + "," + getSQLDateTime(createdDate) + "," + getSQLDateTime(modifiedDate) + "," +
                                          getSQLDateTime(publishDate) + "," + getSQLDateTime(issueDate) + ", NOW()" + ", " + status+ ")";
                log.Info("Insert :" + insertStatement);
                MySqlConnection connSql = getConnection();
                MySqlCommand sqlComUpdate = new MySqlCommand(insertStatement, connSql);
                sqlComUpdate.Parameters.AddWithValue("@articleNumber", articleID);
                sqlComUpdate.Parameters.AddWithValue("@jid", jid);
                result = sqlComUpdate.ExecuteNonQuery();
                sqlComUpdate.Dispose();
                connSql.Close();
            }
            sqlDR.Close();
            sqlComd.Dispose();
            conn.Close();
            log.Info(" result for insert : "+result);
            // Returns true when the insert or update touched at least one row. False also covers
            // an update skipped because the stored date was not older.
            if (result > 0)
                return true;
            else
                return false;
            
        }


        /// <summary>
        /// Returns the number of rows affected, or -1 after logging an error. getConnection is
        /// called before the try, so a failure to open the connection propagates to the caller
        /// instead.
        /// </summary>
        public int updateProcessDelete(string articleNumber)
        {
            MySqlConnection sqlConn = getConnection();
            int retVal = 0;
            try
            {
                string updateStatement = "update processing_list set process_flag=2, "
                                        + "complete_flag=0 where article_number=@articleNumber";
                log.Info("Update :" + updateStatement);
                sqlComd = new MySqlCommand(updateStatement, sqlConn);
                sqlComd.Parameters.AddWithValue("@articleNumber", articleNumber);
                retVal = sqlComd.ExecuteNonQuery();
                sqlComd.Dispose();
                sqlConn.Close();
            }catch(Exception e)
            {
                log.Info(e.Message);
                retVal = -1;
            }
            finally
            {
                if (sqlComd != null) sqlComd.Dispose();
                if (sqlConn != null) sqlConn.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Same shape as updateProcessDelete, but only process_flag is set (to 1) and complete_flag
        /// is left as it was.
        /// </summary>
        public int updateProcessUpdate(string articleNumber)
        {
            MySqlConnection sqlConn = getConnection();
            int retVal = 0;
            try
            {
                string updateStatement = "update processing_list set process_flag=1 where article_number=@articleNumber";
                log.Info("Update :" + updateStatement);
                sqlComd = new MySqlCommand(updateStatement, sqlConn);
                sqlComd.Parameters.AddWithValue("@articleNumber", articleNumber);
                retVal = sqlComd.ExecuteNonQuery();
                sqlComd.Dispose();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                retVal = -1;
            }
            finally
            {
                if (sqlComd != null) sqlComd.Dispose();
                if (sqlConn != null) sqlConn.Close();
            }
            return retVal;
        }

        private string getSQLDateTime(DateTime date)
        {
            // Produces STR_TO_DATE('yyyy-MM-dd HH:mm:ss', '%Y-%m-%d %T'), where %T matches the
            // 24-hour time. For example, 2:05:09 in the afternoon is written as 14:05:09.
            string sys_datetime = date.ToString("yyyy-MM-dd HH:mm:ss");
            string result = "STR_TO_DATE('" + sys_datetime + "', '%Y-%m-%d %T')";
            return result;
        }

        private string getSQLString(string val)
        {
            if (val != null)
            {
                if (val.Length > 500)
                {
                    val = val.Substring(0, 499);
                }
                val = val.Replace("'", "-");
                val = val.Replace("’", "-");
                return val;
            }
            else return val;
        }

        private string getConfigValue(string configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}
