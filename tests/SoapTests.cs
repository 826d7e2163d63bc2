/*
 * Exercises the Soap web methods against a live database: the tests seed rows with their own
 * MySqlConnector connection, call the methods in process, then read the rows back to check what
 * was written. Sql is the single database helper, Anketa builds known rows through it, and Row
 * reads them back. One test instead posts a SOAP envelope to the running host.
 */
using System;
using System.Data;
using System.Net;
using MySqlConnector;
using Xunit;

namespace SertService
{
    // Runs each web method against the real MariaDB and the started service, as .ci/run sets them up; each test makes its own rows.
    public class SoapTests
    {
        private static object Sql(string query, string key)
        {
            using (var connection = new MySqlConnection("server=localhost;user id=root;password=<db-password>;database=consul"))
            {
                connection.Open();
                var command = new MySqlCommand(query, connection);
                command.Parameters.AddWithValue("@key", key);
                return command.ExecuteScalar();
            }
        }

        // Makes fresh rows with status 1, Region_mvd 1 and photo 0x0102.
        private static void Anketa(params string[] barcodes)
        {
            foreach (string barcode in barcodes)
            {
                // Deleting first means reruns start from exactly the values inserted below.
                Sql("DELETE FROM anketa WHERE barcode=@key", barcode);
                Sql("INSERT INTO anketa (barcode,status,Region_mvd,photo) VALUES (@key,1,1,x'0102')", barcode);
            }
        }

        // "status Region_mvd photo-in-hex" of one row.
        private static object Row(string barcode)
        {
            // The seeded row reads "1 1 0102". CONCAT_WS skips NULL values, so a NULL photo would
            // drop the third field instead of leaving a gap.
            return Sql("SELECT CONCAT_WS(' ',status,Region_mvd,HEX(photo)) FROM anketa WHERE barcode=@key", barcode);
        }

        [Fact]
        public void FetchDataReturnsRowsAndThrowsServerMessage()
        {
            Anketa("t-fetch-1", "t-fetch-2");
            DataSet rows = new Soap().FetchData("SELECT barcode FROM anketa WHERE barcode LIKE 't-fetch-%' ORDER BY barcode");
            Assert.Equal(2, rows.Tables[0].Rows.Count);
            // ORDER BY makes index 1 the t-fetch-2 row.
            Assert.Equal("t-fetch-2", rows.Tables[0].Rows[1][0]);
            // ThrowsAny accepts any exception type; only the message must carry the server's text
            // naming the table.
            Exception e = Assert.ThrowsAny<Exception>(() => new Soap().FetchData("SELECT * FROM no_such_table"));
            Assert.Contains("no_such_table", e.Message);
        }

        [Fact]
        public void MsgAnswersKeldi()
        {
            Assert.Equal("Keldi", new Soap().MSG());
        }

        [Fact]
        public void GetConsulByLoginMatchesLoginAndPassword()
        {
            Sql("DELETE FROM consuls WHERE Login=@key", "t-consul");
            Sql("INSERT INTO consuls VALUES (@key,'secret','Ali','Valiev','Karimovich','ID7',42)", "t-consul");
            DataRow row = new Soap().GetConsulByLogin("t-consul", "secret").Tables[0].Rows[0];
            // Equal compares element by element, so the row must hold exactly these five columns
            // in this order, with 42 read as an int.
            Assert.Equal(new object[] { "Ali", "Valiev", "Karimovich", "ID7", 42 }, row.ItemArray);
            // A wrong password must still give a table, just with no rows.
            Assert.Empty(new Soap().GetConsulByLogin("t-consul", "wrong").Tables[0].Rows);
        }

        [Fact]
        public void HostAnswersSoapCallOfSoapAsmx()
        {
            Sql("DELETE FROM consuls WHERE Login=@key", "t-host");
            Sql("INSERT INTO consuls VALUES (@key,'pw','Olim','Saidov','Botirovich','ID8',7)", "t-host");
            var client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            // The action is the "SertService" namespace plus the method name, quoted, matching the
            // body element's namespace.
            client.Headers["SOAPAction"] = "\"SertService/GetConsulByLogin\"";
            string answer = client.UploadString("http://127.0.0.1:8080/Soap.asmx", "<Envelope xmlns=\"http://schemas.xmlsoap.org/soap/envelope/\"><Body>"
                + "<GetConsulByLogin xmlns=\"SertService\"><user>t-host</user><password>pw</password></GetConsulByLogin></Body></Envelope>");
            // ID8 is the sixth column of the inserted row.
            Assert.Contains("<Identifier>ID8</Identifier>", answer);
        }

        [Fact]
        public void GetElchixonaNomiReturnsRows()
        {
            Anketa("t-elchi");
            DataSet rows = new Soap().GetElchixonaNomi("SELECT status FROM anketa WHERE barcode='t-elchi'");
            // The status must come back boxed as an int to equal 1.
            Assert.Equal(1, rows.Tables[0].Rows[0][0]);
        }

        [Fact]
        public void WriteMsgAndUpdateResRunTheirStatements()
        {
            Anketa("t-write");
            // Both calls are expected to return 0 even though one row changes, so the result is
            // not an affected-row count.
            Assert.Equal(0, new Soap().WriteMsg("UPDATE anketa SET status=5 WHERE barcode='t-write'"));
            Assert.Equal(0, new Soap().UpdateRes("UPDATE anketa SET Region_mvd=6 WHERE barcode='t-write'"));
            Assert.Equal("5 6 0102", Row("t-write"));
        }

        [Fact]
        public void UpdateJpgSetsPhotoOnlyForKeyOne()
        {
            Anketa("t-jpg-1", "t-jpg-2", "t-jpg-other");
            // Key "1" must set status 2, Region_mvd 900 and the photo 090807. Key "0" sets only
            // status and region, so the photo stays 0102.
            Assert.Equal(0, new Soap().UpdateJpg("1", "t-jpg-1", new byte[] { 9, 8, 7 }));
            Assert.Equal(0, new Soap().UpdateJpg("0", "t-jpg-2", new byte[] { 9, 8, 7 }));
            Assert.Equal("2 900 090807", Row("t-jpg-1"));
            Assert.Equal("2 900 0102", Row("t-jpg-2"));
            // The untouched row shows the update is limited to the given barcode.
            Assert.Equal("1 1 0102", Row("t-jpg-other"));
        }

        [Fact]
        public void UpdateKURunsQueryWithPhotoForBarcode()
        {
            Anketa("t-ku", "t-ku-other");
            // The query has no WHERE, yet only t-ku must change, so the method itself must limit
            // it to the barcode and set the photo AB.
            new Soap().UpdateKU("UPDATE anketa SET status=3", "t-ku", new byte[] { 0xAB });
            Assert.Equal("3 1 AB", Row("t-ku"));
            Assert.Equal("1 1 0102", Row("t-ku-other"));
        }

        [Fact]
        public void EncryptGivesUnpaddedUpperHexMd5()
        {
            // MD5 of "abc" is 90 01 50 98…; each byte is written without its leading zero, so 0x01
            // becomes "1", giving 31 characters here.
            Assert.Equal("90150983CD24FB0D6963F7D28E17F72", new Encryption().Encrypt("abc"));
        }
    }
}
