using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PAInquiry.Tests
{
    /// <summary>
    /// Gives each test a fresh copy of the bundled database in a home folder of its own, the way
    /// Program puts it there with copyDB, and reaches the forms' private handlers and controls.
    /// </summary>
    internal static class TestHome
    {
        public static Database FreshDatabase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "painquiry-tests"));
            Database db = new Database();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, db.dbName), Path.Combine(db.dbhomeDir, db.dbName), true);
            return db;
        }

        public static void Click(Form form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls[name];
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>Counts the files under the path that this process holds open (Linux /proc).</summary>
        public static int OpenHandles(string path)
        {
            int count = 0;
            byte[] target = new byte[4096];
            foreach (string fd in Directory.GetFiles("/proc/self/fd"))
            {
                int length = readlink(fd, target, target.Length);
                if (length > 0 && Encoding.UTF8.GetString(target, 0, length).StartsWith(path)) count++;
            }
            return count;
        }

        /// <summary>Runs the action and closes the MessageBox that it opens, as a person would.</summary>
        public static void ClosingMessageBox(Action action)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open.Modal)
                    {
                        open.Close();
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
        }
    }
}
