/*
 * Builds archive files from hand-made records and feeds them through the CopyDBForm import handler
 * into a fresh database copy. It then checks the report rows, draw dates and PDF blobs that land
 * there. xUnit makes a new instance per test, so each test gets its own database, form and
 * temporary archive from the field initializers. A full import must end at form.state 2 with the
 * database marked initialized, and a broken record must end at state 4 with nothing initialized.
 * Every test also checks that no handle to the database file stays open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PAInquiry.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Two PDF bodies with different bytes, including zero and high bytes, so each record's
        /// blob can be told apart after the round trip.
        /// </summary>
        private static readonly byte[] PdfOne = { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x10, 0x41 };
        private static readonly byte[] PdfTwo = { 0x25, 0x50, 0x44, 0x46, 0x7F, 0x80, 0x42 };

        private readonly Database db = TestHome.FreshDatabase();
        private readonly CopyDBForm form = new CopyDBForm();
        private readonly string archive = Path.GetTempFileName();
        private string DatabaseFile { get { return Path.Combine(db.dbhomeDir, db.dbName); } }

        /// <summary>
        /// One archive record: STX, a six-digit length that counts the whole record, the fixed
        /// fields, the draw dates (date and time), the PDF bytes, ETX.
        /// </summary>
        private static byte[] Record(string pid, string dob, char flag, string[] draws, byte[] pdf, byte etx = 0x03)
        {
            // Fixed widths: 20 for pid and 30 each for last and first name, then a one-letter
            // initial. Date of birth is followed by a fixed time, then the flag, an 'N' and a
            // two-digit draw count.
            StringBuilder fields = new StringBuilder();
            fields.Append(pid.PadRight(20)).Append("Smith".PadRight(30)).Append("Anna".PadRight(30)).Append('B');
            fields.Append(dob).Append("08:15:00").Append(flag).Append('N').Append(draws.Length.ToString("00"));
            // Each draw is a 10-character date run straight into an 8-character time, as in
            // 2020-03-0108:30:00.
            foreach (string draw in draws) fields.Append(draw);

            List<byte> body = new List<byte>(Encoding.ASCII.GetBytes(fields.ToString()));
            body.AddRange(pdf);
            List<byte> record = new List<byte> { 0x02 };
            // The length counts STX, its own six digits and ETX as well as the body, hence body
            // plus 8, so a 100-byte body gives 000108.
            record.AddRange(Encoding.ASCII.GetBytes((body.Count + 8).ToString("000000")));
            record.AddRange(body);
            // Passing an etx other than 0x03 builds a record with a bad terminator.
            record.Add(etx);
            return record.ToArray();
        }

        /// <summary>
        /// Writes the records back to back into the temp archive, then drives the form as a user
        /// would: shows it, enters the path, makes Save visible and calls Save_Click directly.
        /// </summary>
        private void Import(params byte[][] records)
        {
            using (FileStream fs = File.Create(archive))
            {
                foreach (byte[] record in records) fs.Write(record, 0, record.Length);
            }
            form.Show();
            TestHome.Find(form, "tb_dbfile").Text = archive;
            TestHome.Find(form, "btn_Save").Visible = true;
            TestHome.Click(form, "Save_Click");
        }

        [Fact]
        public void ImportStoresReportsDrawDatesAndPdfsThenReturns()
        {
            Button import = (Button)TestHome.Find(form, "btn_Save");
            // A 1 ms timer clicks Import again while the first import runs; the counts below show
            // that no second set of rows is added.
            Timer again = new Timer { Interval = 1 };
            again.Tick += delegate { again.Stop(); import.PerformClick(); };  // a second click while it runs
            again.Start();
            // The first record has flag '0' and two draws, and the second has flag '1' and one
            // draw; the expected reptype values S and C follow from these flags.
            TestHome.ClosingMessageBox(() => Import(Record("P1001", "1960-01-15", '0', new[] { "2020-03-0108:30:00", "2020-03-0209:45:00" }, PdfOne),
                                                    Record("P1002", "1975-07-04", '1', new[] { "2021-11-3023:05:00" }, PdfTwo)));

            Assert.Equal(2, form.state);
            Assert.Equal("Import of Archive Reports Complete! 2 reports imported.", TestHome.Find(form, "lbl_finished").Text);
            Assert.Equal(2, db.ExecuteScalar("select numrec from initialized"));
            Assert.True(db.Exists(), db.dbError);

            DataTable rows = db.LoadData("select pk, reptype, pid, lname, fname, mi, dob from export order by pk");
            Assert.Equal(2, rows.Rows.Count);
            DataRow first = rows.Rows[0];
            // Fixed-width text comes back padded, so it is trimmed before comparing.
            Assert.Equal(new object[] { "S", "P1001", "Smith", "Anna", "B" },
                         new object[] { first["reptype"], first["pid"].ToString().Trim(), first["lname"].ToString().Trim(), first["fname"].ToString().Trim(), first["mi"] });
            Assert.Equal(new DateTime(1960, 1, 15), Convert.ToDateTime(first["dob"]));
            Assert.Equal("C", rows.Rows[1]["reptype"]);

            int pk1 = Convert.ToInt32(first["pk"]), pk2 = Convert.ToInt32(rows.Rows[1]["pk"]);
            // Three draw rows in all: two linked to the first report's pk and one to the second,
            // stored with a space between date and time.
            Assert.Equal(3, db.ExecuteScalar("select count(*) from drawdt"));
            Assert.Equal(2, db.ExecuteScalar("select count(*) from drawdt where link=" + pk1));
            Assert.Equal(1, db.ExecuteScalar("select count(*) from drawdt where link=" + pk2 + " and draw like '2021-11-30 23:05:00%'"));
            Assert.Equal(PdfOne, db.ReadPDF(pk1));
            Assert.Equal(PdfTwo, db.ReadPDF(pk2));
            byte[] replaced = { 0x25, 0x50, 0x44, 0x46, 0x33 };
            // Rewriting one blob must change only that row, which the recheck of pk1 confirms.
            db.WriteBlob(replaced, pk2);
            Assert.Equal(replaced, db.ReadPDF(pk2));
            Assert.Equal(PdfOne, db.ReadPDF(pk1));
            Assert.Equal(0, TestHome.OpenHandles(DatabaseFile));

            ((Button)TestHome.Find(form, "btn_Done")).PerformClick();
            Assert.True(form.IsDisposed);
        }

        /// <summary>
        /// Each case spoils the second record one way: a wrong terminator byte, an impossible birth
        /// date, or an impossible last draw date.
        /// </summary>
        [Theory]
        [InlineData("1960-01-15", "2020-03-0208:30:00", (byte)0x58)]
        [InlineData("1960-99-99", "2020-03-0208:30:00", (byte)0x03)]
        [InlineData("1960-01-15", "2020-99-0208:30:00", (byte)0x03)]
        public void BrokenRecordStopsTheImportUninitialized(string dob, string lastDraw, byte etx)
        {
            byte[] good = Record("P1001", "1960-01-15", '0', new[] { "2020-03-0108:30:00" }, PdfOne);
            byte[] broken = Record("P1002", dob, '0', new[] { "2020-03-0108:30:00", lastDraw }, PdfTwo, etx);
            TestHome.ClosingMessageBox(() => Import(good, broken));

            // State 4 marks a stopped import. The single drawdt row is the good record's, so even
            // the broken record's valid first draw is not kept.
            Assert.Equal(4, form.state);
            Assert.Equal(0, db.ExecuteScalar("select count(*) from initialized"));
            Assert.Equal(0, db.ExecuteScalar("select count(*) from export where pid like 'P1002%'"));
            Assert.Equal(1, db.ExecuteScalar("select count(*) from drawdt"));
            Assert.Equal(0, TestHome.OpenHandles(DatabaseFile));
            Assert.False(db.Exists());
            form.Close();
        }

        [Fact]
        public void FailingStatementsReleaseTheDatabaseFile()
        {
            File.WriteAllBytes(DatabaseFile, new byte[0]);  // a database file without the tables

            // With a tableless file every call fails, reporting through dbError, a null result or
            // false, and none may leave the file open.
            Assert.False(db.Exists());
            db.ExecuteQuery("delete from export");
            Assert.NotEqual("", db.dbError);
            Assert.Null(db.LoadData("select pk from export"));
            Assert.Null(db.ReadPDF(1));
            db.WriteBlob(PdfOne, 1);
            Assert.NotEqual("", db.dbError);
            Assert.False(db.InitializeDB(1));
            Assert.Equal(0, TestHome.OpenHandles(DatabaseFile));
        }
    }
}
