/*
 * A single Windows Forms window that reads company contact data from a SQL Server database into a
 * table of a Microsoft Access file, and backs that database up to a file. SqlConnString and
 * AccessConnString build connection strings from the current control values each time they are
 * read. An export runs in order: CreateAccessDatabase prepares the file and the table on the UI
 * thread, then a worker thread reads each company's XML settings, inserts one Access row per
 * company and advances the progress bar through BeginInvoke. Server enumeration, export and backup
 * run on their own threads and update controls only through Invoke or BeginInvoke; listing
 * databases and tables runs on the UI thread. Most steps record a short step text in a local
 * variable, so a caught exception is logged together with the stage it happened in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace UCExport
{
    /// <summary>
    /// The form holds the connection settings and runs every job itself; the Enabled flags set by
    /// the TextChanged handlers and by the export and backup code decide which jobs can be started.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Builds a SQL Server connection string from the instance, database and login controls on
        /// every read. Each value is put in single quotes with any single quote doubled, so a user
        /// a'b is written User Id='a''b', which the connection string parser reads back as a'b. The
        /// controls are read through Invoke because the export and backup threads read this
        /// property; on the UI thread Invoke runs the delegate directly.
        /// </summary>
        string SqlConnString
        {
            get
            {
                // step serves only to name the stage in the log entry written when an exception
                // occurs; the caller then gets null instead of a string.
                string step = "quoting instance";

                try
                {
                    string instance = (comboBoxInstance.Invoke(new Func<string>(() => { return comboBoxInstance.Text; })) as string).Replace("'", "''");
                    step = "quoting database";
                    string database = (comboBoxDatabase.Invoke(new Func<string>(() => { return comboBoxDatabase.Text; })) as string).Replace("'", "''");
                    step = "checking authentication";
                    // With Windows authentication checked, the user and password boxes are ignored
                    // and the connection uses the current Windows account.
                    if ((bool)checkBoxWindowsAuth.Invoke(new Func<bool>(() => { return checkBoxWindowsAuth.Checked; })))
                    {
                        step = "Windows authenticatedly";
                        return $"Data Source='{instance}';Initial Catalog='{database}';Integrated Security=True";
                    }
                    else
                    {
                        step = "quoting user";
                        string user = (textBoxUser.Invoke(new Func<string>(() => { return textBoxUser.Text; })) as string).Replace("'", "''");
                        step = "quoting password";
                        string password = (textBoxPassword.Invoke(new Func<string>(() => { return textBoxPassword.Text; })) as string).Replace("'", "''");
                        step = "SQL authenticatedly";
                        return $"Data Source='{instance}';Initial Catalog='{database}';User Id='{user}';Password='{password}'";
                    }
                }
                catch (Exception ex)
                {
                    Program.Log($"Exception {step} building SqlConnString: {ex.ToString()}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates the controls, preselects the instance from a settings file and starts a thread
        /// that adds the SQL Server instances it finds to the instance drop-down. The constructor
        /// and that thread share the captured line variable, so whichever log entry is written
        /// names the last step either one reached.
        /// </summary>
        public FormMain()
        {
            string line = "initializing form";
            try
            {
                InitializeComponent();
                line = "loading settings.xml";
                // The instance is preselected from Settings/DbInstance in settings.xml under
                // CommonApplicationData\UCServer. A missing file or element is only logged, and the
                // server enumeration still starts.
                try
                {
                    XDocument uceXml = XDocument.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UCServer", "settings.xml"));
                    line = "selecting Settings\\DbInstance";
                    comboBoxInstance.Text = uceXml.Element("Settings").Element("DbInstance").Value;
                }
                catch (Exception ex)
                {
                    Program.Log($"Exception {line}:{ex.ToString()}");
                }
                // The array is declared outside the thread so the thread delegate and the later
                // BeginInvoke delegate capture the same variable.
                string[] sqlservers = new string[0];
                line = "starting server enum thread";
                new Thread(new ThreadStart(delegate
                {
                    try
                    {
                        sqlservers = new string[0];
                        line = "getting instance data source rows";
                        // GetDataSources returns one row per instance found, with the server name
                        // in column 0 and the instance name in column 1; a default instance has an
                        // empty instance name.
                        foreach (DataRow row in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                        {
                            line = "lengthening array";
                            // The array grows by one element per row, so the drop-down keeps the
                            // order of the enumeration.
                            Array.Resize(ref sqlservers, sqlservers.Length + 1);
                            line = "setting array value";
                            sqlservers[sqlservers.Length - 1] = $"{Convert.ToString(row[0])}\\{Convert.ToString(row[1])}";
                            line = "checking end";
                            // A default instance gives text such as HOST\ with nothing after the
                            // separator, which is cut back to HOST; a named instance stays as
                            // HOST\SQLEXPRESS.
                            if (sqlservers[sqlservers.Length - 1].EndsWith("\\"))
                            {
                                line = "removing end";
                                sqlservers[sqlservers.Length - 1] = sqlservers[sqlservers.Length - 1].Substring(0, sqlservers[sqlservers.Length - 1].Length - 1);
                            }
                        }
                        line = "checking if ready";
                        // BeginInvoke needs the window handle to exist. Enumeration can finish
                        // before or after the form is shown, so the thread waits until the form
                        // has been created (or disposed) and only then adds the list.
                        while (!Created && !IsDisposed)
                        {
                            Thread.Sleep(100);
                        }
                        // If the form was disposed before it was ever created, the collected names
                        // are simply dropped.
                        if (Created)
                        {
                            line = "invoking add servers to combo";
                            BeginInvoke(new MethodInvoker(delegate
                            {
                                line = "adding servers to combo";
                                comboBoxInstance.Items.AddRange(sqlservers);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.Log($"Exception enumerating servers while {line}: {ex.ToString()}");
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                Program.Log($"Exception {line}:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Lets the user pick the Access file path. OK or Yes writes the path into the export box,
        /// and its TextChanged handler then enables the table List button; cancelling leaves the
        /// box as it was.
        /// </summary>
        private void buttonExportBrowse_Click(object sender, EventArgs e)
        {
            string line = "creating filter";
            try
            {
                // The filter is set on every click because the backup browse button uses the same
                // dialog and sets its own filter.
                saveFileDialog1.Filter = "Microsoft Access databases (*.accdb;*.mdb)|*.accdb;*.mdb|All files (*.*)|*.*";
                line = "showing dialog";
                DialogResult result = saveFileDialog1.ShowDialog();
                line = "testing result";
                if (result == DialogResult.OK || result == DialogResult.Yes)
                {
                    line = "setting filename";
                    textBoxExport.Text = saveFileDialog1.FileName;
                }
            }
            catch (Exception ex)
            {
                Program.Log($"Exception browsing for export file while {line}: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Picks the OLE DB provider from the file suffix: a name ending in .mdb in any letter
        /// case, such as C:\Out.MDB, uses Jet 4.0, and any other name, .accdb included, uses ACE
        /// 12.0. The path goes between double quotes. The text box is read directly, and each read
        /// in this form happens on the UI thread; the export thread uses a value taken before it
        /// starts.
        /// </summary>
        string AccessConnString
        {
            get
            {
                string step = "building accdb string";
                try
                {
                    string accessConnString = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"{textBoxExport.Text}\";";
                    step = "testing filetype";
                    if (textBoxExport.Text.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
                    {
                        step = "building mdb string";
                        accessConnString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"{textBoxExport.Text}\";";
                    }
                    step = "returning";
                    return accessConnString;
                }
                catch (Exception ex)
                {
                    Program.Log($"Exception {step}: {ex.ToString()}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Prepares the destination file. When the file is missing, ADOX creates it. When it exists
        /// and Overwrite existing database is checked, it is deleted and created again; with the
        /// box cleared, the existing file is kept. The method then drops any user table whose name
        /// matches the chosen one, ignoring case, and creates the table with the export columns.
        /// Every exception is logged here and not rethrown, so buttonExport_Click still starts the
        /// export after a failure in this step.
        /// </summary>
        void CreateAccessDatabase()
        {
            string step = "creating Catalog";
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                step = "testing existance";
                if (File.Exists(textBoxExport.Text))
                {
                    step = "testing overwrite";
                    if (checkBoxOverwriteMdb.Checked)
                    {
                        step = "deleting existing";
                        File.Delete(textBoxExport.Text);
                        step = $"recreating {AccessConnString}";
                        cat.Create(AccessConnString);
                    }
                }
                else
                {
                    step = $"creating {AccessConnString}";
                    cat.Create(AccessConnString);
                }
                step = $"connecting {AccessConnString}";
                using (OleDbConnection conn = new OleDbConnection(AccessConnString))
                {
                    step = "openening";
                    conn.Open();
                    step = "getting tables";
                    // In the OLE DB Tables schema, column 2 is TABLE_NAME and column 3 is
                    // TABLE_TYPE. Only rows of type TABLE are user tables, so system tables and
                    // views never match the drop test.
                    using (DataTable tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null))
                    {
                        step = "enumerating rows";
                        foreach (DataRow row in tables.Rows)
                        {
                            // Each row has its own try, so a failed drop is logged and the
                            // remaining rows are still checked; the CREATE TABLE below then fails
                            // if the old table is still there, and the outer catch logs it.
                            try
                            {
                                step = "testing table type / name";
                                if (row[3].ToString() == "TABLE" && row[2].ToString().Equals(comboBoxTable.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    step = "dropping table";
                                    // The name is bracket-quoted with every ] removed, the same
                                    // change the export thread makes, so both refer to one table;
                                    // for example Con]tacts becomes [Contacts].
                                    using (OleDbCommand cmd = new OleDbCommand($"DROP TABLE [{comboBoxTable.Text.Replace("]", "")}]", conn))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.Log($"Exception enumerating access row while {step}: {ex.ToString()}");
                            }
                        }
                    }
                    step = "creating table";
                    // The column widths match the truncation in the export loop: 10 characters for
                    // Type, 255 for the other sized columns, and no size for Notes, which the loop
                    // never shortens. TenantName is added under the same condition that adds its
                    // insert column and parameter.
                    string colls = "[Type] TEXT(10), [Contact] TEXT(255), [Company] TEXT(255), [Phone1] TEXT(255), [Phone2] TEXT(255), [Phone3] TEXT(255), [Street] TEXT(255), [Town] TEXT(255), [PostalCode] TEXT(255), [Website] TEXT(255), [Email] TEXT(255), [Notes] TEXT";
                    if (Program.IsTenantNameEnabled)
                    {
                        colls += ", [TenantName] TEXT(255)";
                    }
                    using (OleDbCommand cmd = new OleDbCommand($"CREATE TABLE [{comboBoxTable.Text.Replace("]", "")}] ({colls})", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Program.Log($"Exception creating access database while {step}: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Runs an export. The table is prepared on the UI thread, then a worker thread copies
        /// every company row into it. The Access connection string and the table name are read
        /// before the thread starts; SqlConnString reads its controls through Invoke from inside
        /// the thread.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            string line = "creating access database";
            try
            {
                CreateAccessDatabase();
                line = "getting access conn string";
                // Taken here on the UI thread and captured by the worker, because the property
                // reads the text box directly.
                string accessConnString = AccessConnString;
                line = "disabling buttons";
                // These controls stay disabled while the worker thread runs and are re-enabled when
                // it completes or fails.
                buttonExportBrowse.Enabled = checkBoxOverwriteMdb.Enabled = textBoxExport.Enabled = buttonListTables.Enabled = comboBoxTable.Enabled = buttonExport.Enabled = false;
                line = "getting table";
                // The same ] removal as in CreateAccessDatabase, so the INSERT targets the table
                // that was just created.
                string table = comboBoxTable.Text.Replace("]", "");
                line = "starting thread";
                new Thread(new ThreadStart(delegate
                {
                    try
                    {
                        line = "creating sql connection";
                        using (SqlConnection sqlc = new SqlConnection(SqlConnString))
                        {
                            line = "opening sql connection";
                            sqlc.Open();
                            line = "counting companies";
                            // The count becomes the progress bar maximum, and each inserted row
                            // then adds one. The query runs inside the Invoke delegate, so it
                            // executes on the UI thread while the worker waits for it.
                            using (SqlCommand cmd = new SqlCommand("SELECT Count([Id]) FROM [Company]", sqlc))
                            {
                                line = "invoking progress bar";
                                progressBarExport.Invoke(new MethodInvoker(delegate
                                {
                                    progressBarExport.Maximum = (int)cmd.ExecuteScalar();
                                    progressBarExport.Value = 0;
                                }));
                            }
                            line = "selecting company settings";
                            string sqlCommand = "SELECT [Settings] FROM [Company]";
                            // With tenant names on, the LEFT JOIN keeps companies that have no
                            // tenant; for those, TenantName and TenantShort come back as NULL.
                            if (Program.IsTenantNameEnabled)
                            {
                                sqlCommand = "SELECT [Company].[Settings], [Tenant].[Name] AS TenantName, [Tenant].[ShortName] AS TenantShort FROM [Company] LEFT JOIN Tenant ON [Company].[TenantId] = [Tenant].[Id]";
                            }
                            using (SqlCommand cmd = new SqlCommand(sqlCommand, sqlc))
                            {
                                line = "reading companies";
                                using (SqlDataReader r = cmd.ExecuteReader())
                                {
                                    line = "creating access connection";
                                    // The SQL reader stays open while Access rows are inserted, so
                                    // companies are read and written one at a time in a single
                                    // pass.
                                    using (OleDbConnection conn = new OleDbConnection(accessConnString))
                                    {
                                        line = "opening access connection";
                                        conn.Open();
                                        line = "inserting a company";
                                        string cols = "[Type], [Contact], [Company], [Phone1], [Phone2], [Phone3], [Street], [Town], [PostalCode], [Website], [Email], [Notes]";
                                        if (Program.IsTenantNameEnabled)
                                        {
                                            cols += ", [TenantName]";
                                        }

                                        // OLE DB binds parameters by position, not by name. The
                                        // order of cols, the order of vals and the order of the
                                        // AddWithValue calls below must all match. The field array
                                        // in the loop lists the same twelve names in this order,
                                        // and @TenantName is last in each.
                                        string vals = "@Type, @Contact, @Company, @T_Phone1, @T_Phone2, @T_Phone3, @A_Street, @A_Town, @A_PostalCode, @Website, @Email, @Notes";
                                        if (Program.IsTenantNameEnabled)
                                        {
                                            vals += ", @TenantName";
                                        }

                                        // cols, vals and the command are built once and reused for
                                        // every company row.
                                        using (OleDbCommand insert = new OleDbCommand($"INSERT INTO [{table}] ({cols}) VALUES ({vals})", conn))
                                        {
                                            line = "reading company";
                                            while (r.Read())
                                            {
                                                line = "parsing settings";
                                                // The Settings column holds an XML document with a
                                                // root element named Settings, and every exported
                                                // value comes from it. A value that fails to parse
                                                // ends the whole export through the catch below.
                                                XElement settings = XDocument.Parse(Convert.ToString(r["Settings"])).Element("Settings");
                                                line = "clearing parameters";
                                                // The one insert command serves every row, so the
                                                // previous row's parameters are removed first.
                                                insert.Parameters.Clear();
                                                line = "enumerating fields";
                                                foreach (string field in new string[] { "Type", "Contact", "Company", "T_Phone1", "T_Phone2", "T_Phone3", "A_Street", "A_Town", "A_PostalCode", "Website", "Email", "Notes" })
                                                {
                                                    string val = "";
                                                    // The prefix decides where a value is read from:
                                                    // T_Phone1 comes from Settings/Telephone/Phone1,
                                                    // A_Town from Settings/Address/Main/Town, and a
                                                    // plain name such as Email from Settings/Email. A
                                                    // missing element at any level gives an empty string
                                                    // rather than an exception.
                                                    if (field.StartsWith("T_"))
                                                    {
                                                        line = "getting telephone value";
                                                        val = settings.Element("Telephone")?.Element(field.Substring(2))?.Value ?? "";
                                                    }
                                                    else if (field.StartsWith("A_"))
                                                    {
                                                        line = "getting address value";
                                                        val = settings.Element("Address")?.Element("Main")?.Element(field.Substring(2))?.Value ?? "";
                                                    }
                                                    else
                                                    {
                                                        line = "getting value";
                                                        val = settings.Element(field)?.Value ?? "";
                                                    }
                                                    line = "switching on field";
                                                    switch (field)
                                                    {
                                                        case "Type":
                                                            line = "testing type length";
                                                            // Truncation keeps each value within its column
                                                            // width; for example, a 300-character Company value
                                                            // is cut to its first 255 characters.
                                                            if (val.Length > 10)
                                                            {
                                                                line = "truncating type value";
                                                                val = val.Substring(0, 10);
                                                            }
                                                            break;
                                                        case "Notes":
                                                            // can be larger:
                                                            break;
                                                        default:
                                                            line = "testing length";
                                                            if (val.Length > 255)
                                                            {
                                                                line = "truncating value";
                                                                val = val.Substring(0, 255);
                                                            }
                                                            break;
                                                    }
                                                    line = $"adding '@{field}' parameter";
                                                    insert.Parameters.AddWithValue($"@{field}", val);
                                                }
                                                if (Program.IsTenantNameEnabled)
                                                {
                                                    line = "reading tenant name";
                                                    // Convert.ToString turns a NULL from the LEFT JOIN
                                                    // into an empty string, which triggers the fallback
                                                    // to the short name. A company with neither name
                                                    // gets an empty TenantName.
                                                    string tenantName = Convert.ToString(r["TenantName"]);
                                                    if (string.IsNullOrEmpty(tenantName))
                                                    {
                                                        line = "reading tenant short name";
                                                        tenantName = Convert.ToString(r["TenantShort"]);
                                                    }
                                                    line = "checking tenant name length";
                                                    if (tenantName.Length > 255)
                                                    {
                                                        line = "truncating tenant name";
                                                        tenantName = tenantName.Substring(0, 255);
                                                    }
                                                    line = "adding '@TenantName' parameter";
                                                    insert.Parameters.AddWithValue("@TenantName", tenantName);
                                                }
                                                line = "executing insert";
                                                insert.ExecuteNonQuery();

                                                line = "invoking progress bar increment";
                                                // BeginInvoke does not wait, so the worker goes on
                                                // inserting while the bar catches up; the increments
                                                // still run in order on the UI thread.
                                                progressBarExport.BeginInvoke(new MethodInvoker(delegate { progressBarExport.Value++; }));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        line = "invoking completion";
                        // Reaching this point means every row was inserted. The controls disabled
                        // at the start are enabled again and the message is shown on the UI
                        // thread.
                        buttonExport.BeginInvoke(new MethodInvoker(delegate
                        {
                            line = "enabling buttons";
                            buttonExportBrowse.Enabled = checkBoxOverwriteMdb.Enabled = textBoxExport.Enabled = buttonListTables.Enabled = comboBoxTable.Enabled = buttonExport.Enabled = true;
                            line = "showing success message";
                            MessageBox.Show("Export complete", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Any exception ends the export. Rows already inserted stay in the table,
                        // and the same controls are enabled again so that another attempt can be
                        // started.
                        Program.Log($"Exception while export thread was {line}: {ex.ToString()}");
                        line = "invoking error";
                        BeginInvoke(new MethodInvoker(delegate
                        {
                            buttonExportBrowse.Enabled = checkBoxOverwriteMdb.Enabled = textBoxExport.Enabled = buttonListTables.Enabled = comboBoxTable.Enabled = buttonExport.Enabled = true;
                            MessageBox.Show($"Error while exporting contacts: {ex.Message}", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }));
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                Program.Log($"Exception {line} while exporting: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Fills the backup path from the shared save dialog with an all-files filter; OK or Yes
        /// sets the box, and its TextChanged handler enables Backup.
        /// </summary>
        private void buttonBackupBrowse_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = "All files (*.*)|*.*";
            DialogResult result = saveFileDialog1.ShowDialog();
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                textBoxBackup.Text = saveFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Backs the selected database up on a worker thread. The database name, path and overwrite
        /// choice are read before the thread starts, so edits made during the backup do not affect
        /// it.
        /// </summary>
        private void buttonBackup_Click(object sender, EventArgs e)
        {
            string database = comboBoxDatabase.Text;
            string output = textBoxBackup.Text;
            // BACKUP TO DISK without INIT appends to an existing file. The path is the server's,
            // so when overwrite is checked, FORMAT has the server write the file afresh.
            string options = checkBoxOverwriteBackup.Checked ? " WITH FORMAT" : "";

            buttonBackup.Enabled = false;
            // The bar switches to marquee because this code has no progress figure for the backup;
            // both the success path and the failure path set it back to Continuous and enable the
            // button again.
            progressBarBackup.Style = ProgressBarStyle.Marquee;

            new Thread(new ThreadStart(delegate
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(SqlConnString))
                    {
                        conn.Open();
                        // The database name is bracket-quoted with each ] doubled, so a name a]b
                        // is written [a]]b]; the path is passed as the @backup parameter.
                        using (SqlCommand cmd = new SqlCommand($"BACKUP DATABASE [{database.Replace("]", "]]")}] TO DISK = @backup{options}", conn))
                        {
                            cmd.Parameters.AddWithValue("@backup", output);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    buttonBackup.BeginInvoke(new MethodInvoker(delegate
                    {
                        progressBarBackup.Style = ProgressBarStyle.Continuous;
                        buttonBackup.Enabled = true;
                        MessageBox.Show("Backup complete", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
                }
                catch (Exception ex)
                {
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        progressBarBackup.Style = ProgressBarStyle.Continuous;
                        buttonBackup.Enabled = true;
                        MessageBox.Show($"Error while creating backup: {ex.Message}", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }));
                }
            })).Start();
        }

        /// <summary>
        /// Fills the database drop-down from the sp_databases procedure. This runs on the UI
        /// thread, so the window waits while the connection opens. An empty instance returns at
        /// once; otherwise the list is cleared first, so after a failure it stays empty and the
        /// error is both logged and shown.
        /// </summary>
        private void buttonListDb_Click(object sender, EventArgs e)
        {
            string step = "testing instance";
            try
            {
                if (string.IsNullOrEmpty(comboBoxInstance.Text))
                {
                    return;
                }
                step = "clearing databases";
                comboBoxDatabase.Items.Clear();
                step = "creating sql connection";
                using (SqlConnection conn = new SqlConnection(SqlConnString))
                {
                    step = "opening sql connection";
                    conn.Open();
                    step = "creating command";
                    using (SqlCommand cmd = new SqlCommand("sp_databases", conn))
                    {
                        step = "executing stored procedure";
                        cmd.CommandType = CommandType.StoredProcedure;
                        using (SqlDataReader r = cmd.ExecuteReader())
                        {
                            step = "reading database";
                            while (r.Read())
                            {
                                step = "adding database_name";
                                // sp_databases returns one row per database, and only the
                                // database_name column is used here.
                                comboBoxDatabase.Items.Add(Convert.ToString(r["database_name"]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.Log($"Exception listing databases while {step}: {ex.ToString()}");
                MessageBox.Show($"Could not list databases. Error: {ex.Message}", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Centres the Export and Backup buttons, which sit at the same spot on separate tabs, from
        /// the form width; with a width of 459 and a button width of 75, both get Left 192.
        /// </summary>
        private void FormMain_Resize(object sender, EventArgs e)
        {
            buttonBackup.Left = buttonExport.Left = (Width - buttonBackup.Width) / 2;
        }

        /// <summary>
        /// Lists the user tables in the chosen Access file so one can be picked as the export
        /// target. If the file does not exist, the list is left empty and the method returns; a
        /// table name can still be typed in the box.
        /// </summary>
        private void buttonListTables_Click(object sender, EventArgs e)
        {
            string step = "clearing table list";
            try
            {
                comboBoxTable.Items.Clear();
                step = "checking file exists";
                if (!File.Exists(textBoxExport.Text))
                {
                    return;
                }
                step = "creating access connection";
                using (OleDbConnection conn = new OleDbConnection(AccessConnString))
                {
                    step = "opening access connection";
                    conn.Open();
                    step = "getting tables";
                    using (DataTable tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null))
                    {
                        step = "enumerating table rows";
                        foreach (DataRow row in tables.Rows)
                        {
                            try
                            {
                                step = "testing row type";
                                // Only rows of type TABLE are shown, the same rows
                                // CreateAccessDatabase checks before it drops a table.
                                if (row[3].ToString() == "TABLE")
                                {
                                    step = "adding table to list";
                                    comboBoxTable.Items.Add(row[2].ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.Log($"Exception enumerating table for table listing while {step}: {ex.ToString()}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.Log($"Exception listing tables while {step}: {ex.ToString()}");
                MessageBox.Show($"Could not list databases. Error: {ex.Message}", "UC Export", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// SqlConnString does not use user and password under Windows authentication, so their
        /// boxes are disabled while it is checked; the designer starts with it checked and both
        /// boxes disabled.
        /// </summary>
        private void checkBoxWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            textBoxUser.Enabled = textBoxPassword.Enabled = !checkBoxWindowsAuth.Checked;
        }

        /// <summary>
        /// Export needs a table name. This handler is also attached to SelectedIndexChanged, so
        /// picking a listed table enables Export as well.
        /// </summary>
        private void comboBoxTable_TextChanged(object sender, EventArgs e)
        {
            buttonExport.Enabled = !string.IsNullOrEmpty(comboBoxTable.Text);
        }

        /// <summary>
        /// The List button needs only some path. The file does not have to exist yet, because
        /// buttonListTables_Click returns early when it is missing.
        /// </summary>
        private void textBoxExport_TextChanged(object sender, EventArgs e)
        {
            buttonListTables.Enabled = !string.IsNullOrEmpty(textBoxExport.Text);
        }

        /// <summary>
        /// A backup path is the only thing this handler checks before enabling Backup; the database
        /// name is not checked here.
        /// </summary>
        private void textBoxBackup_TextChanged(object sender, EventArgs e)
        {
            buttonBackup.Enabled = !string.IsNullOrEmpty(textBoxBackup.Text);
        }

        /// <summary>
        /// Also attached to SelectedIndexChanged, so an instance picked from the enumerated list
        /// enables List; the value set from settings.xml in the constructor raises TextChanged too.
        /// </summary>
        private void comboBoxInstance_TextChanged(object sender, EventArgs e)
        {
            buttonListDb.Enabled = !string.IsNullOrEmpty(comboBoxInstance.Text);
        }

        /// <summary>
        /// Disposes the designer component container when disposing is true and it exists, then
        /// lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls: connection fields at the top, then a tab control with
        /// an export tab and a backup tab; it also attaches the event handlers. The handlers depend
        /// on the starting state: Windows authentication and both overwrite boxes start checked,
        /// the user, password, List, Export and Backup controls start disabled, and the database
        /// name starts as UCServer.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxInstance = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.checkBoxWindowsAuth = new System.Windows.Forms.CheckBox();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.buttonListTables = new System.Windows.Forms.Button();
            this.comboBoxTable = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBoxOverwriteMdb = new System.Windows.Forms.CheckBox();
            this.progressBarExport = new System.Windows.Forms.ProgressBar();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonExportBrowse = new System.Windows.Forms.Button();
            this.textBoxExport = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.checkBoxOverwriteBackup = new System.Windows.Forms.CheckBox();
            this.progressBarBackup = new System.Windows.Forms.ProgressBar();
            this.buttonBackup = new System.Windows.Forms.Button();
            this.buttonBackupBrowse = new System.Windows.Forms.Button();
            this.textBoxBackup = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonListDb = new System.Windows.Forms.Button();
            this.comboBoxDatabase = new System.Windows.Forms.ComboBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "SQL Server instance:";
            // 
            // comboBoxInstance
            // 
            this.comboBoxInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxInstance.FormattingEnabled = true;
            this.comboBoxInstance.Location = new System.Drawing.Point(126, 12);
            this.comboBoxInstance.Name = "comboBoxInstance";
            this.comboBoxInstance.Size = new System.Drawing.Size(305, 21);
            this.comboBoxInstance.TabIndex = 1;
            this.comboBoxInstance.SelectedIndexChanged += new System.EventHandler(this.comboBoxInstance_TextChanged);
            this.comboBoxInstance.TextChanged += new System.EventHandler(this.comboBoxInstance_TextChanged);
            //
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Database name:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPassword.Enabled = false;
            this.textBoxPassword.Location = new System.Drawing.Point(126, 90);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(305, 20);
            this.textBoxPassword.TabIndex = 7;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label8.Location = new System.Drawing.Point(25, 93);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 13);
            this.label8.TabIndex = 6;
            this.label8.Text = "Password:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label7.Location = new System.Drawing.Point(12, 40);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(36, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "Login:";
            // 
            // checkBoxWindowsAuth
            // 
            this.checkBoxWindowsAuth.AutoSize = true;
            this.checkBoxWindowsAuth.Checked = true;
            this.checkBoxWindowsAuth.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxWindowsAuth.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxWindowsAuth.Location = new System.Drawing.Point(126, 39);
            this.checkBoxWindowsAuth.Name = "checkBoxWindowsAuth";
            this.checkBoxWindowsAuth.Size = new System.Drawing.Size(140, 17);
            this.checkBoxWindowsAuth.TabIndex = 3;
            this.checkBoxWindowsAuth.Text = "Windows authentication";
            this.checkBoxWindowsAuth.UseVisualStyleBackColor = true;
            this.checkBoxWindowsAuth.CheckedChanged += new System.EventHandler(this.checkBoxWindowsAuth_CheckedChanged);
            // 
            // textBoxUser
            // 
            this.textBoxUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUser.Enabled = false;
            this.textBoxUser.Location = new System.Drawing.Point(126, 61);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(305, 20);
            this.textBoxUser.TabIndex = 5;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label6.Location = new System.Drawing.Point(25, 64);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(32, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "User:";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 145);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(419, 190);
            this.tabControl1.TabIndex = 11;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label9);
            this.tabPage1.Controls.Add(this.buttonListTables);
            this.tabPage1.Controls.Add(this.comboBoxTable);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.checkBoxOverwriteMdb);
            this.tabPage1.Controls.Add(this.progressBarExport);
            this.tabPage1.Controls.Add(this.buttonExport);
            this.tabPage1.Controls.Add(this.buttonExportBrowse);
            this.tabPage1.Controls.Add(this.textBoxExport);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(411, 164);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Export contacts";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(119, 81);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(205, 13);
            this.label9.TabIndex = 7;
            this.label9.Text = "(table will be overwritten if it already exists)";
            // 
            // buttonListTables
            // 
            this.buttonListTables.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonListTables.Enabled = false;
            this.buttonListTables.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonListTables.Location = new System.Drawing.Point(330, 55);
            this.buttonListTables.Name = "buttonListTables";
            this.buttonListTables.Size = new System.Drawing.Size(75, 23);
            this.buttonListTables.TabIndex = 6;
            this.buttonListTables.Text = "List";
            this.buttonListTables.UseVisualStyleBackColor = true;
            this.buttonListTables.Click += new System.EventHandler(this.buttonListTables_Click);
            // 
            // comboBoxTable
            // 
            this.comboBoxTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTable.FormattingEnabled = true;
            this.comboBoxTable.Location = new System.Drawing.Point(122, 57);
            this.comboBoxTable.Name = "comboBoxTable";
            this.comboBoxTable.Size = new System.Drawing.Size(202, 21);
            this.comboBoxTable.TabIndex = 5;
            this.comboBoxTable.SelectedIndexChanged += new System.EventHandler(this.comboBoxTable_TextChanged);
            this.comboBoxTable.TextChanged += new System.EventHandler(this.comboBoxTable_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 60);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Destination table:";
            // 
            // checkBoxOverwriteMdb
            // 
            this.checkBoxOverwriteMdb.AutoSize = true;
            this.checkBoxOverwriteMdb.Checked = true;
            this.checkBoxOverwriteMdb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOverwriteMdb.Location = new System.Drawing.Point(122, 34);
            this.checkBoxOverwriteMdb.Name = "checkBoxOverwriteMdb";
            this.checkBoxOverwriteMdb.Size = new System.Drawing.Size(156, 17);
            this.checkBoxOverwriteMdb.TabIndex = 3;
            this.checkBoxOverwriteMdb.Text = "Overwrite existing database";
            this.checkBoxOverwriteMdb.UseVisualStyleBackColor = true;
            // 
            // progressBarExport
            // 
            this.progressBarExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarExport.Location = new System.Drawing.Point(6, 135);
            this.progressBarExport.Name = "progressBarExport";
            this.progressBarExport.Size = new System.Drawing.Size(399, 23);
            this.progressBarExport.TabIndex = 9;
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.Enabled = false;
            this.buttonExport.Location = new System.Drawing.Point(173, 106);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(75, 23);
            this.buttonExport.TabIndex = 8;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonExportBrowse
            // 
            this.buttonExportBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportBrowse.Location = new System.Drawing.Point(330, 6);
            this.buttonExportBrowse.Name = "buttonExportBrowse";
            this.buttonExportBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonExportBrowse.TabIndex = 2;
            this.buttonExportBrowse.Text = "Browse...";
            this.buttonExportBrowse.UseVisualStyleBackColor = true;
            this.buttonExportBrowse.Click += new System.EventHandler(this.buttonExportBrowse_Click);
            // 
            // textBoxExport
            // 
            this.textBoxExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxExport.Location = new System.Drawing.Point(122, 8);
            this.textBoxExport.Name = "textBoxExport";
            this.textBoxExport.Size = new System.Drawing.Size(202, 20);
            this.textBoxExport.TabIndex = 1;
            this.textBoxExport.TextChanged += new System.EventHandler(this.textBoxExport_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Destination database:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.checkBoxOverwriteBackup);
            this.tabPage2.Controls.Add(this.progressBarBackup);
            this.tabPage2.Controls.Add(this.buttonBackup);
            this.tabPage2.Controls.Add(this.buttonBackupBrowse);
            this.tabPage2.Controls.Add(this.textBoxBackup);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(411, 164);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Backup database";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // checkBoxOverwriteBackup
            // 
            this.checkBoxOverwriteBackup.AutoSize = true;
            this.checkBoxOverwriteBackup.Checked = true;
            this.checkBoxOverwriteBackup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOverwriteBackup.Location = new System.Drawing.Point(70, 34);
            this.checkBoxOverwriteBackup.Name = "checkBoxOverwriteBackup";
            this.checkBoxOverwriteBackup.Size = new System.Drawing.Size(148, 17);
            this.checkBoxOverwriteBackup.TabIndex = 3;
            this.checkBoxOverwriteBackup.Text = "Overwrite existing backup";
            this.checkBoxOverwriteBackup.UseVisualStyleBackColor = true;
            // 
            // progressBarBackup
            // 
            this.progressBarBackup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarBackup.Location = new System.Drawing.Point(6, 135);
            this.progressBarBackup.Name = "progressBarBackup";
            this.progressBarBackup.Size = new System.Drawing.Size(399, 23);
            this.progressBarBackup.TabIndex = 5;
            // 
            // buttonBackup
            // 
            this.buttonBackup.Enabled = false;
            this.buttonBackup.Location = new System.Drawing.Point(173, 106);
            this.buttonBackup.Name = "buttonBackup";
            this.buttonBackup.Size = new System.Drawing.Size(75, 23);
            this.buttonBackup.TabIndex = 4;
            this.buttonBackup.Text = "Backup";
            this.buttonBackup.UseVisualStyleBackColor = true;
            this.buttonBackup.Click += new System.EventHandler(this.buttonBackup_Click);
            // 
            // buttonBackupBrowse
            // 
            this.buttonBackupBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBackupBrowse.Location = new System.Drawing.Point(330, 6);
            this.buttonBackupBrowse.Name = "buttonBackupBrowse";
            this.buttonBackupBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBackupBrowse.TabIndex = 2;
            this.buttonBackupBrowse.Text = "Browse...";
            this.buttonBackupBrowse.UseVisualStyleBackColor = true;
            this.buttonBackupBrowse.Click += new System.EventHandler(this.buttonBackupBrowse_Click);
            // 
            // textBoxBackup
            // 
            this.textBoxBackup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxBackup.Location = new System.Drawing.Point(70, 8);
            this.textBoxBackup.Name = "textBoxBackup";
            this.textBoxBackup.Size = new System.Drawing.Size(254, 20);
            this.textBoxBackup.TabIndex = 1;
            this.textBoxBackup.TextChanged += new System.EventHandler(this.textBoxBackup_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(58, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Output file:";
            // 
            // buttonListDb
            // 
            this.buttonListDb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonListDb.Enabled = false;
            this.buttonListDb.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonListDb.Location = new System.Drawing.Point(356, 116);
            this.buttonListDb.Name = "buttonListDb";
            this.buttonListDb.Size = new System.Drawing.Size(75, 23);
            this.buttonListDb.TabIndex = 10;
            this.buttonListDb.Text = "List";
            this.buttonListDb.UseVisualStyleBackColor = true;
            this.buttonListDb.Click += new System.EventHandler(this.buttonListDb_Click);
            // 
            // comboBoxDatabase
            // 
            this.comboBoxDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxDatabase.FormattingEnabled = true;
            this.comboBoxDatabase.Location = new System.Drawing.Point(126, 118);
            this.comboBoxDatabase.Name = "comboBoxDatabase";
            this.comboBoxDatabase.Size = new System.Drawing.Size(225, 21);
            this.comboBoxDatabase.TabIndex = 9;
            this.comboBoxDatabase.Text = "UCServer";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 347);
            this.Controls.Add(this.buttonListDb);
            this.Controls.Add(this.comboBoxDatabase);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.checkBoxWindowsAuth);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.comboBoxInstance);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.Text = "UC Export";
            this.Resize += new System.EventHandler(this.FormMain_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Designer component container, disposed in Dispose when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Instance name read by SqlConnString; it is set from settings.xml and filled with names
        /// by the enumeration thread.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxInstance;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        /// <summary>
        /// Maximum is set to the company count, and Value rises by one for each inserted row.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBarExport;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonExportBrowse;
        private System.Windows.Forms.TextBox textBoxExport;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabPage tabPage2;
        /// <summary>
        /// Shared by both browse buttons; each one sets its own Filter before showing the dialog.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        /// <summary>
        /// Switched to marquee while a backup runs and set back to Continuous when it ends.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBarBackup;
        private System.Windows.Forms.Button buttonBackup;
        private System.Windows.Forms.Button buttonBackupBrowse;
        private System.Windows.Forms.TextBox textBoxBackup;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// Chooses between the two connection string forms in SqlConnString.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxWindowsAuth;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button buttonListDb;
        /// <summary>
        /// Database name used both in the connection string and in the BACKUP statement.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxDatabase;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxOverwriteBackup;
        /// <summary>
        /// Decides whether CreateAccessDatabase deletes and recreates an existing Access file.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxOverwriteMdb;
        private System.Windows.Forms.Button buttonListTables;
        /// <summary>
        /// Destination table name; any ] is removed from it before it is used in SQL.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxTable;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label9;
    }
}
