/*
 * Runs SQL against a local MySQL database named consul and exposes it as SOAP web methods. Every
 * method except MSG creates a new connection, runs one command, and closes that connection in its
 * finally block. The read methods clear the tables of the shared dataSet field, fill it and return
 * it. The write methods call ExecuteNonQuery and return 0 or nothing. Every caught exception is
 * rethrown as a plain Exception that carries only the message, so callers never see the original
 * exception type or stack trace.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using Devart.Data.MySql;
using System.Windows.Forms;
namespace SertService
{
    [WebService(Namespace = "SertService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Soap : System.Web.Services.WebService
    {
        /// <summary>
        /// Each database call assigns this field, and its finally block closes the connection that
        /// the call created.
        /// </summary>
        public MySqlConnection connection;
        public MySqlDataAdapter dataAdapter;
        /// <summary>
        /// This one instance is reused by every read call on the same Soap object, so what is
        /// returned is the same object each time.
        /// </summary>
        public DataSet dataSet = new DataSet();

        [WebMethod]
        public DataSet FetchData(string Query)
        {
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;charset=cp1251;database=consul");
                // The adapter starts with empty command text, which is set on the next line; Fill
                // opens and closes the closed connection by itself, so no Open call is needed
                // here.
                dataAdapter = new MySqlDataAdapter("", connection);
                dataAdapter.SelectCommand.CommandText = Query;
                // Without this step, Fill would add to or merge with tables left over from an
                // earlier call on this instance.
                dataSet.Tables.Clear();
                dataAdapter.Fill(dataSet);
            }
            catch (Exception e)
            {
               // Only the message text is kept; the inner exception and its type are dropped.
               throw new Exception(e.Message);
            }
            finally
            {
                // Close runs whether Fill succeeded or threw.
                if (connection != null)
                    connection.Close();
            }
            return dataSet;
        }

        [WebMethod]
        public string MSG()
        {
            // Returns a fixed string and never touches the database.
            return "Keldi";
        }
        [WebMethod]
        public DataSet GetConsulByLogin(string user, string password)
        {
            try
            {
                // The :login and :password placeholders are bound below, and the password is
                // compared exactly as the caller sent it.
                string strSql = "select FName,SName,MName,Identifier,ProxyLocID from consuls where Login =:login and Password =:password";
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;charset=cp1251;Port=3306;database=consul");
                dataAdapter = new MySqlDataAdapter("", connection);
                dataAdapter.SelectCommand.CommandText = strSql;
                var loginParameter = dataAdapter.SelectCommand.CreateParameter();
                loginParameter.ParameterName = "login";
                // A null argument becomes an empty string, so a null login only matches rows whose
                // Login is empty.
                loginParameter.Value = user ?? "";
                dataAdapter.SelectCommand.Parameters.Add(loginParameter);
                var passwordParameter = dataAdapter.SelectCommand.CreateParameter();
                passwordParameter.ParameterName = "password";
                passwordParameter.Value = password ?? "";
                dataAdapter.SelectCommand.Parameters.Add(passwordParameter);
                dataSet.Tables.Clear();
                dataAdapter.Fill(dataSet);
            }
            catch (Exception e)
            {
                // The message box is shown only when the process runs interactively; either way,
                // the error is then rethrown.
                if (Environment.UserInteractive)
                    MessageBox.Show("Нет доступа");
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
            return dataSet;
        }
        /// <summary>
        /// Works the same way as FetchData, including reuse of the shared dataSet.
        /// </summary>
        [WebMethod]
        public DataSet GetElchixonaNomi(string Query)
        {
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;charset=cp1251;database=consul");
                dataAdapter = new MySqlDataAdapter("", connection);
                dataAdapter.SelectCommand.CommandText = Query;
                dataSet.Tables.Clear();
                dataAdapter.Fill(dataSet);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
            return dataSet;
        }

        /// <summary>
        /// Runs the caller's statement; on success it returns 0, and on failure it throws.
        /// </summary>
        [WebMethod]
        public int WriteMsg(string Query)
        {
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;charset=cp1251;database=consul");

                var sqlCommand = connection.CreateCommand();
                sqlCommand.CommandText = Query;
                // Open is called here because ExecuteNonQuery does not open the connection by
                // itself, unlike Fill.
                connection.Open();
                // The affected-row count is discarded.
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
            return 0;
        }

        /// <summary>
        /// Same behaviour as WriteMsg: the statement runs and 0 is returned.
        /// </summary>
        [WebMethod]
        public int UpdateRes(string Query)
        {
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;charset=cp1251;database=consul");

                var sqlCommand = connection.CreateCommand();
                sqlCommand.CommandText = Query;
                connection.Open();
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
            return 0;
        }

        [WebMethod]
        public int UpdateJpg(string key, string barcode, byte[] photo)
        {
            string Query;
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;database=consul");
                // Example: key "1" yields "UPDATE anketa SET status =2,Region_mvd=900,photo=:photo
                // WHERE barcode=:barcode"; any other key leaves out the photo column, but the
                // photo parameter is still added.
                Query = "UPDATE anketa SET status =2,Region_mvd=900";
                var sqlCommand = connection.CreateCommand();
                if (key == "1")
                    Query += ",photo=:photo";
                Query = Query + " WHERE barcode=:barcode";
                var barcodeParameter = sqlCommand.CreateParameter();
                barcodeParameter.ParameterName = "barcode";
                // A null barcode, or a null photo in photo.Length below, throws here and is
                // rethrown as a plain Exception.
                barcodeParameter.Value = barcode.ToString();
                sqlCommand.Parameters.Add(barcodeParameter);
                // The parameter is typed LongBlob and sized to the array length.
                sqlCommand.Parameters.Add("photo", MySqlType.LongBlob, photo.Length).Value = photo;
                sqlCommand.CommandText = Query;
                connection.Open();
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
            return 0;
        }

        [WebMethod]
        public void UpdateKU(string query,string barcode, byte[] photo)
        {
            try
            {
                connection = new MySqlConnection("User Id=root;password=<db-password>;server=localhost;database=consul");
                var sqlCommand = connection.CreateCommand();
                // The caller's query must be an UPDATE with a SET list and no WHERE; for example,
                // "UPDATE anketa SET status=3" becomes "UPDATE anketa SET status=3,photo=:photo
                // WHERE barcode=:barcode".
                query += ",photo=:photo";
                query = query + " WHERE barcode=:barcode";
                var barcodeParameter = sqlCommand.CreateParameter();
                barcodeParameter.ParameterName = "barcode";
                barcodeParameter.Value = barcode.ToString();
                sqlCommand.Parameters.Add(barcodeParameter);
                sqlCommand.Parameters.Add("photo", MySqlType.LongBlob, photo.Length).Value = photo;
                sqlCommand.CommandText = query;
                connection.Open();
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Turns each byte into the char with the same code, so 0x41 becomes 'A' and bytes above
        /// 0x7F map to U+0080 through U+00FF; the output has the same length as the input.
        /// </summary>
        private static string ByteArrayToString(byte[] b)
        {
            int size = b.Length;
            char[] c = new char[size];
            for (int i = 0; i < size; i++)
            {
                c[i] = (char)b[i];
            }
            return new string(c);
        }
    }
}
