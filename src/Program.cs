using System;
using System.Windows.Forms;

namespace PAInquiry
{
    public static class Program
    {
        /// <summary>
        /// Shows the Registration form first; only a registered product goes on, and when the local
        /// database is not set up yet it is copied in place and the archive is imported.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Database db = new Database();
            Registration reg = CreateRegistration(db);
            Application.Run(reg);
            if (!reg.success) return;

            if (!db.Exists())
            {
                db.copyDB();
                Application.Run(new CopyDBForm());
            }
        }

        public static Registration CreateRegistration(Database db)
        {
            Registration reg = new Registration();
            reg.company = db.companyName;
            reg.productName = db.productName;
            reg.registrationHeader = "Welcome to Patient Archive Inquiry Registration";
            return reg;
        }
    }
}
