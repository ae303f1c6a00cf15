using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UCExport.Tests
{
    /// <summary>
    /// Runs FormMain as Program does, on one UI thread with a message loop shared by all tests, and
    /// closes each message box it shows from a WinForms timer, keeping the box's text.
    /// </summary>
    sealed class FormHost : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly Control uiThread = StartUiThread();
        static FormHost current;
        public readonly List<string> Messages = new List<string>();

        public FormMain Form { get; private set; }

        public FormHost(bool tenantName = false)
        {
            typeof(FormMain).Assembly.GetType("UCExport.Program").GetProperty("IsTenantNameEnabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, tenantName);
            current = this;
            Form = (FormMain)uiThread.Invoke(new Func<FormMain>(delegate ()
            {
                FormMain form = new FormMain();
                form.Show();
                return form;
            }));
        }

        static Control StartUiThread()
        {
            Control control = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(delegate ()
            {
                control = new Control();
                control.CreateControl();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is FormMain)).ToList())
                    {
                        current.Messages.Add(box.GetType().GetField("msgbox_text", Private)?.GetValue(box) as string ?? box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        public T Control<T>(string name)
        {
            return (T)typeof(FormMain).GetField(name, Private).GetValue(Form);
        }

        /// <summary>
        /// Runs an action on the UI thread, as a user's typing and clicking would.
        /// </summary>
        public T Ui<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Calls a private method of the form on the UI thread: a click handler, or one without
        /// arguments.
        /// </summary>
        public void Call(string method)
        {
            MethodInfo info = typeof(FormMain).GetMethod(method, Private);
            Ui(() => info.Invoke(Form, info.GetParameters().Length == 0 ? null : new object[] { Form, EventArgs.Empty }));
        }

        /// <summary>
        /// Fills the login fields for the SQL Server stand-in.
        /// </summary>
        public void Login(StandIn server, string password)
        {
            Ui(delegate
            {
                Control<ComboBox>("comboBoxInstance").Text = $"127.0.0.1,{server.Server.Port}";
                Control<CheckBox>("checkBoxWindowsAuth").Checked = false;
                Control<TextBox>("textBoxUser").Text = StandIn.User;
                Control<TextBox>("textBoxPassword").Text = password;
            });
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException($"timed out waiting for {what}");
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Ui(Form.Close);
        }

        public static string LogText()
        {
            string log = Path.Combine(Path.GetTempPath(), "UCExport.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>
        /// Runs SQL on an Access file of the stand-in (a SQLite file) and returns its rows.
        /// </summary>
        public static List<object[]> Query(string file, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection conn = new SqliteConnection($"Data Source={file}"))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                conn.Open();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }

    /// <summary>
    /// The SQL Server stand-in on a free port, with its own data folder seeded from UCServer.sql.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "sa", Password = "Test-Pass1";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ucexport-tests-" + Guid.NewGuid().ToString("N"));
        public readonly SqlServer.TdsServer Server;

        public StandIn()
        {
            Directory.CreateDirectory(Folder);
            Server = new SqlServer.TdsServer(Path.Combine(Folder, "data"), User, Password, 0);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
