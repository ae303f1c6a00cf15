/*
 * Checks the main export form end to end: FormHost opens a form, controls are set by name, and
 * handlers or private methods run by name through host.Call. Each test then checks the form's
 * messages, its controls, the log, and the files it wrote. The Access files are built and read
 * back as SQLite databases, through CreateSqlite and FormHost.Query. Login errors are caused by
 * calling host.Login with a wrong password against the shared StandIn server. Export and backup
 * finish later than the call that starts them, so those tests poll with FormHost.WaitFor before
 * asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

namespace UCExport.Tests
{
    /// <summary>
    /// xUnit builds one StandIn for the whole class and passes it to each test's constructor, so
    /// every test shares its folder, user and password.
    /// </summary>
    public class FormMainTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Provides the folder for temporary files and the login that host.Login uses.
        /// </summary>
        readonly StandIn server;

        public FormMainTests(StandIn server)
        {
            this.server = server;
        }

        /// <summary>
        /// Builds a unique path in the server folder from a 32-digit hex Guid but does not create
        /// the file, so a second call gives a path that surely does not exist yet.
        /// </summary>
        string TempFile(string extension)
        {
            return Path.Combine(server.Folder, Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// Runs the whole SQL batch in one command against the given file; the paths come from
        /// TempFile and do not exist yet, so opening the connection is what creates them.
        /// </summary>
        static void CreateSqlite(string file, string sql)
        {
            using (SqliteConnection conn = new SqliteConnection($"Data Source={file}"))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void Start_TakesTitleAndInstanceFromResourcesAndSettings_AndOnlyLogsAMissingSettingsFile()
        {
            // The form reads settings from this shared machine-wide path, so the test must put
            // back any file that was already there.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UCServer");
            string settings = Path.Combine(folder, "settings.xml");
            // Null marks that there was no settings file before; in that case the finally block
            // leaves none behind.
            string saved = File.Exists(settings) ? File.ReadAllText(settings) : null;
            try
            {
                Directory.CreateDirectory(folder);
                // The C# escape writes a single backslash, so the instance is DBHOST\UC.
                File.WriteAllText(settings, "<Settings><DbInstance>DBHOST\\UC</DbInstance></Settings>");
                using (FormHost host = new FormHost())
                {
                    Assert.Equal("UC Export", host.Ui(() => host.Form.Text));
                    Assert.Equal("DBHOST\\UC", host.Ui(() => host.Control<ComboBox>("comboBoxInstance").Text));
                    // With an instance loaded from settings, the list-databases button starts
                    // enabled.
                    Assert.True(host.Ui(() => host.Control<Button>("buttonListDb").Enabled));
                }

                File.Delete(settings);
                // Only log text added after this point is searched, so older entries for the same
                // message cannot make the test pass.
                int logged = FormHost.LogText().Length;
                using (FormHost host = new FormHost())
                {
                    Assert.Equal("UC Export", host.Ui(() => host.Form.Text));
                    // Without the file, the instance stays empty and startup still completes.
                    Assert.Equal("", host.Ui(() => host.Control<ComboBox>("comboBoxInstance").Text));
                }
                Assert.Contains("Exception loading settings.xml", FormHost.LogText().Substring(logged));
            }
            finally
            {
                if (saved != null)
                {
                    File.WriteAllText(settings, saved);
                }
            }
        }

        [Fact]
        public void LoginFields_FollowWindowsAuthentication_AndAreQuotedInTheConnectionString()
        {
            using (FormHost host = new FormHost())
            {
                // SqlConnString is a non-public instance property, so it is read through
                // reflection.
                PropertyInfo connString = typeof(FormMain).GetProperty("SqlConnString", BindingFlags.NonPublic | BindingFlags.Instance);
                host.Ui(() => host.Control<ComboBox>("comboBoxInstance").Text = "PC01\\SQL");
                // A new form gives Integrated Security=True, so Windows authentication starts
                // checked, and each value is wrapped in single quotes.
                Assert.Equal("Data Source='PC01\\SQL';Initial Catalog='UCServer';Integrated Security=True", connString.GetValue(host.Form));

                host.Ui(delegate
                {
                    host.Control<CheckBox>("checkBoxWindowsAuth").Checked = false;
                    host.Control<TextBox>("textBoxUser").Text = "O'Brien";
                    host.Control<TextBox>("textBoxPassword").Text = "it's";
                });
                // Clearing Windows authentication enables the user and password boxes.
                Assert.True(host.Ui(() => host.Control<TextBox>("textBoxUser").Enabled && host.Control<TextBox>("textBoxPassword").Enabled));
                // Each embedded quote is doubled, as in O'Brien becoming 'O''Brien', so the value
                // cannot end the quoted string early.
                Assert.Equal("Data Source='PC01\\SQL';Initial Catalog='UCServer';User Id='O''Brien';Password='it''s'", connString.GetValue(host.Form));
            }
        }

        [Fact]
        public void ListTables_ListsOnlyUserTables_AndNothingForAMissingFile()
        {
            string file = TempFile(".accdb");
            // The view ContactNames must not be listed; only tables are.
            CreateSqlite(file, "CREATE TABLE Contacts (Id INTEGER); CREATE VIEW ContactNames AS SELECT Id FROM Contacts;");
            using (FormHost host = new FormHost())
            {
                ComboBox tables = host.Control<ComboBox>("comboBoxTable");
                host.Ui(() => host.Control<TextBox>("textBoxExport").Text = file);
                host.Call("buttonListTables_Click");
                Assert.Equal(new[] { "Contacts" }, host.Ui(() => tables.Items.Cast<string>().ToArray()));

                // This path was never created, so the list empties and no message is shown.
                host.Ui(() => host.Control<TextBox>("textBoxExport").Text = TempFile(".accdb"));
                host.Call("buttonListTables_Click");
                Assert.Empty(host.Ui(() => tables.Items.Cast<string>().ToArray()));
                Assert.Empty(host.Messages);
            }
        }

        [Fact]
        public void CreateAccessDatabase_RecreatesOnlyTheChosenTable_UnlessOverwriteIsChecked()
        {
            string file = TempFile(".mdb");
            CreateSqlite(file, "CREATE TABLE Keep (Id INTEGER); CREATE TABLE Export (Old TEXT); INSERT INTO Export VALUES ('x');");
            using (FormHost host = new FormHost())
            {
                host.Ui(delegate
                {
                    host.Control<TextBox>("textBoxExport").Text = file;
                    host.Control<CheckBox>("checkBoxOverwriteMdb").Checked = false;
                    // The chosen name is lower case while the file holds Export, so the check
                    // below shows that the same-named table is replaced case-insensitively rather
                    // than added next to it.
                    host.Control<ComboBox>("comboBoxTable").Text = "export";
                });
                host.Call("CreateAccessDatabase");
                // Binary ordering puts Keep before export because upper case sorts first, and
                // seeing export means the table was recreated under the chosen name.
                Assert.Equal(new[] { "Keep", "export" }, FormHost.Query(file, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => (string)row[0]));
                // The new table has exactly these twelve columns, in this order.
                Assert.Equal(new[] { "Type", "Contact", "Company", "Phone1", "Phone2", "Phone3", "Street", "Town", "PostalCode", "Website", "Email", "Notes" }, FormHost.Query(file, "SELECT name FROM pragma_table_info('export')").Select(row => (string)row[0]));

                host.Ui(() => host.Control<CheckBox>("checkBoxOverwriteMdb").Checked = true);
                host.Call("CreateAccessDatabase");
                // With overwrite checked the whole file is rebuilt, so Keep is gone.
                Assert.Equal(new[] { "export" }, FormHost.Query(file, "SELECT name FROM sqlite_master WHERE type = 'table'").Select(row => (string)row[0]));
            }
        }

        [Fact]
        public void ListDatabases_ListsTheServersDatabases_AndShowsLoginErrors()
        {
            using (FormHost host = new FormHost())
            {
                ComboBox databases = host.Control<ComboBox>("comboBoxDatabase");
                host.Login(server, StandIn.Password);
                host.Call("buttonListDb_Click");
                Assert.Equal(new[] { "UCServer" }, host.Ui(() => databases.Items.Cast<string>().ToArray()));

                host.Login(server, "wrong");
                int logged = FormHost.LogText().Length;
                host.Call("buttonListDb_Click");
                // Assert.Single also checks that exactly one message was shown.
                Assert.StartsWith($"Could not list databases. Error: Login failed for user '{StandIn.User}'.", Assert.Single(host.Messages));
                Assert.Contains("Exception listing databases while opening sql connection", FormHost.LogText().Substring(logged));

                host.Ui(delegate
                {
                    databases.Items.Add("Kept");
                    // With the instance emptied, the next click leaves the list as it is, so Kept
                    // is still there.
                    host.Control<ComboBox>("comboBoxInstance").Text = "";
                });
                host.Call("buttonListDb_Click");
                Assert.Equal(new[] { "Kept" }, host.Ui(() => databases.Items.Cast<string>().ToArray()));
            }
        }

        /// <summary>
        /// Exports the stand-in's companies to a new Access file and returns the table's rows.
        /// </summary>
        object[][] Export(bool tenantName)
        {
            // The file does not exist yet, so the export must create it.
            string file = TempFile(".accdb");
            using (FormHost host = new FormHost(tenantName))
            {
                host.Login(server, StandIn.Password);
                host.Ui(delegate
                {
                    host.Control<TextBox>("textBoxExport").Text = file;
                    host.Control<ComboBox>("comboBoxTable").Text = "Contacts";
                });
                // The handler returns before the export is done, so the rows are polled for first.
                host.Call("buttonExport_Click");
                // SQLite returns count(*) as a 64-bit integer, so the boxed result only equals 1L
                // and 3L; comparing it with an int would never match.
                FormHost.WaitFor(() => File.Exists(file) && FormHost.Query(file, "SELECT count(*) FROM sqlite_master WHERE name = 'Contacts'")[0][0].Equals(1L) && FormHost.Query(file, "SELECT count(*) FROM Contacts")[0][0].Equals(3L), "the exported rows");
                // The rows can appear before the completion message, so the test waits a second
                // time for the message.
                FormHost.WaitFor(() => host.Messages.Count > 0, "the end of the export");
                Assert.Equal("Export complete", host.Messages[0]);
                // The progress maximum is the number of companies, here 3.
                Assert.Equal(3, host.Ui(() => host.Control<ProgressBar>("progressBarExport").Maximum));
            }
            // Ordering by rowid returns the rows in the order the export inserted them.
            return FormHost.Query(file, "SELECT * FROM Contacts ORDER BY rowid").ToArray();
        }

        [Fact]
        public void Export_WritesOneRowPerCompany_FromItsSettings_AndGivesBackItsControlsAfterAnError()
        {
            // The StandIn data has three companies, and one row is expected for each, in this
            // order.
            object[][] rows = Export(false);
            Assert.Equal(3, rows.Length);
            Assert.Equal(new object[] { "Wholesaler", "Ann O'Brien", "O'Brien & Sons", "0113 496 0001", "0113 496 0002", "07700 900001", "1 Mill Lane", "Leeds", "LS1 4AB", "obrien.example", "ann@obrien.example", "Deliveries on Mondays." }, rows[0]);
            // Type is cut to 10 characters and the others to 255; missing elements are empty and
            // Notes is whole.
            Assert.Equal(new object[] { "Manufactur", "Raj Patel", new string('P', 255), "", "", "", "", "Derby", "", "", "" }, rows[1].Take(11));
            // Notes keeps all 5000 characters.
            Assert.Equal(new string('n', 5000), rows[1][11]);
            // Elements that are missing come out as empty strings, not nulls.
            Assert.Equal(new object[] { "Customer", "Li Wei", "", "020 7946 0000", "", "", "", "", "", "", "", "" }, rows[2]);

            // A failed export shows its error and gives the user back the export controls.
            using (FormHost host = new FormHost())
            {
                host.Login(server, "wrong");
                host.Ui(delegate
                {
                    host.Control<TextBox>("textBoxExport").Text = TempFile(".accdb");
                    host.Control<ComboBox>("comboBoxTable").Text = "Contacts";
                });
                host.Call("buttonExport_Click");
                FormHost.WaitFor(() => host.Messages.Count > 0, "the export error");
                Assert.StartsWith($"Error while exporting contacts: Login failed for user '{StandIn.User}'.", host.Messages[0]);
                // All six export controls must be enabled again after the failure.
                Assert.True(host.Ui(() => new[] { "buttonExportBrowse", "checkBoxOverwriteMdb", "textBoxExport", "buttonListTables", "comboBoxTable", "buttonExport" }.All(name => host.Control<Control>(name).Enabled)));
            }
        }

        [Fact]
        public void Export_WithTenantNames_FallsBackToTheShortName_AndIsEmptyWithoutATenant()
        {
            object[][] rows = Export(true);
            // With tenant names on, a thirteenth column holds the tenant name, the short name when
            // the name is absent, or an empty string when the company has no tenant.
            Assert.Equal(new object[] { "North Branch", "SB", "" }, rows.Select(row => row[12]));
        }

        [Fact]
        public void Backup_ReplacesOrGrowsTheFile_AndShowsErrors()
        {
            string file = TempFile(".bak");
            // A fresh backup is expected to be exactly the size of the server's UCServer.db.
            long size = new FileInfo(Path.Combine(server.Folder, "data", "UCServer.db")).Length;
            using (FormHost host = new FormHost())
            {
                host.Login(server, StandIn.Password);
                host.Ui(() => host.Control<TextBox>("textBoxBackup").Text = file);
                // A new file, then the same file again without overwrite, then with it.
                foreach (Tuple<bool, long> step in new[] { Tuple.Create(false, size), Tuple.Create(false, 2 * size), Tuple.Create(true, size) })
                {
                    // Item1 sets overwrite and Item2 is the expected length: size for a new file,
                    // 2 * size when the second backup is added without overwrite, and size again
                    // when overwrite replaces the file.
                    host.Ui(() => host.Control<CheckBox>("checkBoxOverwriteBackup").Checked = step.Item1);
                    host.Call("buttonBackup_Click");
                    FormHost.WaitFor(() => host.Messages.Count > 0, "the backup");
                    Assert.Equal("Backup complete", host.Messages[0]);
                    // Clearing the messages makes the next WaitFor wait for a new message rather
                    // than the old one.
                    host.Messages.Clear();
                    Assert.Equal(step.Item2, new FileInfo(file).Length);
                }

                // A failed backup makes the button usable again and, with overwrite checked, keeps
                // the existing file.
                host.Login(server, "wrong");
                host.Call("buttonBackup_Click");
                FormHost.WaitFor(() => host.Messages.Count > 0, "the login error");
                Assert.StartsWith($"Error while creating backup: Login failed for user '{StandIn.User}'.", host.Messages[0]);
                // Overwrite is still checked from the last step, yet the file keeps its length of
                // size.
                Assert.Equal(size, new FileInfo(file).Length);
                Assert.True(host.Ui(() => host.Control<Button>("buttonBackup").Enabled));
                // The progress bar returns to Continuous style.
                Assert.Equal(ProgressBarStyle.Continuous, host.Ui(() => host.Control<ProgressBar>("progressBarBackup").Style));
                host.Messages.Clear();

                host.Login(server, StandIn.Password);
                // The missing folder does not exist, so the backup fails on the path.
                host.Ui(() => host.Control<TextBox>("textBoxBackup").Text = Path.Combine(server.Folder, "missing", "UCServer.bak"));
                host.Call("buttonBackup_Click");
                FormHost.WaitFor(() => host.Messages.Count > 0, "the backup error");
                Assert.StartsWith("Error while creating backup: Could not find a part of the path", host.Messages[0]);
            }
        }
    }
}
