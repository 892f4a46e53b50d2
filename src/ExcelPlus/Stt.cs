/*
 * Keeps one process-wide SQLite connection and command in static fields, plus a shared
 * StringBuilder in which most methods assemble SQL text. DataBaseFile must be set and ConnectDB
 * must succeed before any query method, because each one writes cmd.CommandText and runs it on
 * that single command. Every call overwrites the shared builder and command text, so calls must
 * not overlap. Failures in the lookup methods are turned into fallback values, while the delete
 * and row-id methods let exceptions reach the caller.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ExcelPlus
{
    public class Stt
    {
        #region 字段
        /// <summary>
        /// Shared by every caller; ConnectDB replaces the connection each time it runs.
        /// </summary>
        static private SQLiteConnection sqlConnection;
        static private SQLiteCommand sqlCommand;
        static private SQLiteDataReader sqlReader;
        static private SQLiteTransaction sqlTransaction;
        static private StringBuilder stringBuilder;
        
        #endregion

        /// <summary>
        /// Creates the builder up front so the SQL-building methods can clear and append to it
        /// without a null check.
        /// </summary>
        static Stt()
        {
            stringBuilder = new StringBuilder();
        }

        #region 属性
        static public StringBuilder StringBuilder
        {
            get { return stringBuilder; }
            set { stringBuilder = value; }
        }

        /// <summary>
        /// Empties the builder but keeps its allocated capacity, so repeated queries reuse the same
        /// buffer.
        /// </summary>
        static public void ClearStringBuider()
        {
            stringBuilder.Remove(0, stringBuilder.Length);
        }

        /// <summary>
        /// Stays null until ConnectDB opens the connection, so any query method called earlier
        /// throws NullReferenceException.
        /// </summary>
        static public SQLiteCommand cmd
        {
            get { return sqlCommand; }
            set { sqlCommand = value; }
        }

        static public SQLiteDataReader reader
        {
            get { return sqlReader; }
            set { sqlReader = value; }
        }

        static public SQLiteTransaction trans
        {
            get { return sqlTransaction; }
            set { sqlTransaction = value; }
        }

        /// <summary>
        /// Read-only here; only ConnectDB assigns the underlying field.
        /// </summary>
        static public SQLiteConnection conn
        {
            get { return sqlConnection; }
        }

        private static string dataBaseFile;
        static public string DataBaseFile
        {
            get { return dataBaseFile; }
            set { dataBaseFile = value; }
        }
        #endregion

        #region 方法
        static public void DeleteTable(string tbName)
        {
            // "if exists" means dropping a table that is not there is not an error.
            cmd.CommandText = "drop table if exists " + tbName;
            cmd.ExecuteNonQuery();
        }

        static public void ClearTable(string tbName)
        {
            ClearStringBuider();
            stringBuilder.Append("delete from ");
            stringBuilder.Append(tbName);
            cmd.CommandText = stringBuilder.ToString();
            cmd.ExecuteNonQuery();
        }

        static public int GetLastInsertRowId()
        {
            cmd.CommandText = "select last_insert_rowid()";
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        static public int GetMaxRowId(string tbName)
        {
            ClearStringBuider();
            StringBuilder.Append("select max(rowid) from ");
            StringBuilder.Append(tbName);
            cmd.CommandText = StringBuilder.ToString();
            object obj = cmd.ExecuteScalar();
            int result;

            if (obj == DBNull.Value)
            {
                result = 0;
            }
            else
            {
                result = Convert.ToInt32(obj);
            }
            return result;
        }

        static public int GetMaxRowIdWhere(string tbName)
        {

            ClearStringBuider();
            StringBuilder.Append("select max(rowid) from ");
            StringBuilder.Append(tbName + " where djlx = 0");
            cmd.CommandText = StringBuilder.ToString();
            object obj = cmd.ExecuteScalar();
            int result;

            if (obj == DBNull.Value)
            {
                result = 0;
            }
            else
            {
                result = Convert.ToInt32(obj);
            }
            return result;
        }

        static public bool ConnectDB()
        {
            sqlConnection = new SQLiteConnection();
            SQLiteConnectionStringBuilder aBuilder = new SQLiteConnectionStringBuilder();
            aBuilder.DataSource = dataBaseFile;
            aBuilder.Password = "DB_PASSWORD_PLACEHOLDER";
            sqlConnection.ConnectionString = aBuilder.ToString();
            try
            {
                conn.Open();
                // This one command object is shared by every other method.
                sqlCommand = new SQLiteCommand(conn);
                return true;
            }
            catch
            {
                return false;
            }
        }

        static public void DeleteFromTable(string tbName, int id)
        {
            ClearStringBuider();
            stringBuilder.Append("delete from ");
            stringBuilder.Append(tbName);
            stringBuilder.Append(" where id = ");
            stringBuilder.Append(id);
            cmd.CommandText = stringBuilder.ToString();
            cmd.ExecuteNonQuery();
        }

        static public void DeleteByHid(string tbName, int hid)
        {
            ClearStringBuider();
            stringBuilder.Append("delete from ");
            stringBuilder.Append(tbName);
            stringBuilder.Append(" where hid = ");
            stringBuilder.Append(hid);
            cmd.CommandText = stringBuilder.ToString();
            cmd.ExecuteNonQuery();
        }

        static public string GetStringFieldById(string tbName, string fieldName, int id)
        {
            StringBuilder.Remove(0, StringBuilder.Length);
            StringBuilder.Append("select ");
            StringBuilder.Append(fieldName);
            StringBuilder.Append(" from ");
            StringBuilder.Append(tbName);
            StringBuilder.Append(" where id=");
            StringBuilder.Append(id);
            cmd.CommandText = StringBuilder.ToString();
            try
            {
                return Convert.ToString(cmd.ExecuteScalar());
            }
            catch
            {
                return null;
            }

        }

        static public int GetInt32FieldById(string tbName, string fieldName, int id)
        {
            StringBuilder.Remove(0, StringBuilder.Length);
            StringBuilder.Append("select ");
            StringBuilder.Append(fieldName);
            StringBuilder.Append(" from ");
            StringBuilder.Append(tbName);
            StringBuilder.Append(" where id=");
            StringBuilder.Append(id);
            cmd.CommandText = StringBuilder.ToString();
            try
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch
            {
                return 0;
            }

        }

        #endregion
    }
}
