/*
 * Runs the tray window that edits a detached copy of the controller's settings and drives the
 * controller's live connections. The constructor fills the drive list with D: to Z: and subscribes
 * to the controller's log, connect and disconnect events, sending each one to the UI thread
 * through OnUiThread before any control is touched. Name, drive-letter and property-grid edits
 * land only in _settings, whose connections are clones. Save copies the live status across, hands
 * _settings to the controller, then makes a fresh copy from it. Connect and Disconnect look the
 * selected ID up in the controller, so a connection must be saved before it can run.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NetUse.Configuration;

namespace NetUse
{
    /// <summary>
    /// The tray main form: it edits a copy of the settings, saves it through the controller, and
    /// connects, disconnects and shows each connection's log and status.
    /// </summary>
    public partial class frmAppMain : Form
    {
        internal readonly NetUseController _controller;
        /// <summary>
        /// The copy that the window edits; Save hands it to the controller.
        /// </summary>
        private AppSettings _settings;
        /// <summary>
        /// Set only by Exit, so that FormClosing lets the close go through instead of hiding the
        /// window to the tray.
        /// </summary>
        private bool _exiting;

        public frmAppMain()
        {
            InitializeComponent();
            notifyIcon.Icon = Icon.FromHandle(Properties.Resources.NetUse.GetHicon());
            // The letters run from D to Z, so C: and lower are never offered, and AddConnection
            // picks its default letter from this same list.
            for (var letter = 'D'; letter <= 'Z'; letter++)
                cmbDriveLetter.Items.Add(letter + ":");

            _controller = new NetUseController();
            // The controller raises its events on worker threads.
            _controller.LogEvent += traceEvent => OnUiThread(() =>
            {
                // Only events for the connection on screen reload the log, and ShowLog re-reads
                // the whole log rather than appending this one event.
                if (Selected?.ID == traceEvent.ConnectionID)
                    ShowLog();
            });
            _controller.Connected += connectionId => OnUiThread(() =>
            {
                RefreshList();
                // The controller's instance is used, so label edits that have not been saved do
                // not reach the volume; it is null when the ID is no longer in the saved settings.
                var connection = _controller.FindConnection(connectionId);
                if (connection != null)
                    _controller.SetVolumeLabel(connection.DriveLetter + "\\", connection.DriveLabel, connection.MapPoint);
            });
            _controller.Disconnected += connectionId => OnUiThread(RefreshList);

            // This must run after the controller is created, because it reads
            // _controller.Settings.
            CopySettings();
        }

        /// <summary>
        /// Each row's Tag is a connection from _settings, so edits made through Selected change the
        /// copy and not the controller's objects.
        /// </summary>
        private BaseConnectionInfo Selected => lvConnections.SelectedItems.Count > 0
            ? (BaseConnectionInfo)lvConnections.SelectedItems[0].Tag
            : null;

        private void OnUiThread(Action action)
        {
            try
            {
                // Events that arrive before the handle exists or after disposal are dropped,
                // because BeginInvoke needs a live window handle.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window was closed while the event was on its way.
            }
        }

        /// <summary>
        /// Makes the editable copy of the controller's settings, with cloned connections.
        /// </summary>
        private void CopySettings()
        {
            var application = _controller.Settings.Application;
            // The connections are cloned, so edits stay out of the controller's settings until
            // Save.
            _settings = new AppSettings
            {
                Version = _controller.Settings.Version,
                Application = new ApplicationSettings
                {
                    CheckForUpdates = application.CheckForUpdates,
                    _autoStart = application.AutoStart,
                    Connetions = application.Connetions.Select(c => c.Clone()).ToList()
                }
            };
            chkAutoStart.Checked = _settings.Application.AutoStart;
            chkCheckForUpdates.Checked = _settings.Application.CheckForUpdates;
            RefreshList();
        }

        private void RefreshList()
        {
            // The selection is remembered by ID because the rows are rebuilt, and after
            // CopySettings the clones are new objects, so matching by reference would lose it.
            var selectedId = Selected?.ID;
            lvConnections.BeginUpdate();
            lvConnections.Items.Clear();
            foreach (var connection in _settings.Application.Connetions)
            {
                // Status comes from the controller's instance with the same ID when there is one;
                // otherwise it comes from the copy itself, as for a connection that has just been
                // added and not saved.
                var status = (_controller.FindConnection(connection.ID) ?? connection).Status;
                var item = new ListViewItem(new[] { connection.Name, connection.DriveLetter, connection.GetType().Name, status.ToString() }) { Tag = connection };
                lvConnections.Items.Add(item);
                item.Selected = connection.ID == selectedId;
            }
            lvConnections.EndUpdate();
        }

        private void ShowSelected()
        {
            var connection = Selected;
            txtName.Text = connection?.Name ?? "";
            cmbDriveLetter.SelectedItem = connection?.DriveLetter;
            propertyGrid.SelectedObject = connection;
            ShowLog();
        }

        /// <summary>
        /// Shows the selected connection's log, newest entry last and in view.
        /// </summary>
        private void ShowLog()
        {
            lstLog.BeginUpdate();
            lstLog.Items.Clear();
            // Only the controller's instance keeps a log, so an unsaved connection shows an empty
            // list.
            var log = Selected == null ? null : _controller.FindConnection(Selected.ID)?.Log;
            if (log != null)
                foreach (var traceEvent in log.ToArray())
                    lstLog.Items.Add(traceEvent.Level + ": " + traceEvent.Message);
            lstLog.EndUpdate();
            // This scrolls the last entry into view; Math.Max keeps the index at 0 for an empty
            // log, where Count - 1 would be -1.
            lstLog.TopIndex = Math.Max(0, lstLog.Items.Count - 1);
        }

        private void AddConnection(BaseConnectionInfo connection, string name)
        {
            var used = _settings.Application.Connetions.Select(c => c.DriveLetter).ToList();
            connection.Type = connection.GetType();
            connection.Name = name;
            // LastOrDefault takes the highest free letter: with Z: and Y: in use it gives X:. When
            // all 23 letters are taken it gives null, and the new connection has no drive.
            connection.DriveLetter = cmbDriveLetter.Items.Cast<string>().LastOrDefault(letter => !used.Contains(letter));
            _settings.Application.Connetions.Add(connection);
            RefreshList();
            // The new row is last because Add appended the connection and RefreshList lists
            // connections in order; selecting the row loads it into the editors.
            lvConnections.Items[lvConnections.Items.Count - 1].Selected = true;
        }

        /// <summary>
        /// Connect and Disconnect act on the saved connection that the controller holds.
        /// </summary>
        private BaseConnectionInfo SelectedSaved()
        {
            // A connection added since the last Save is not in the controller, so the user is told
            // and null comes back, which Connect and Disconnect treat as nothing to do.
            var connection = Selected == null ? null : _controller.FindConnection(Selected.ID);
            if (Selected != null && connection == null)
                MessageBox.Show("Save the connection before connecting it.", Text);
            return connection;
        }

        private void frmAppMain_Load(object sender, EventArgs e)
        {
            _controller.ConnectAll();
            RefreshList();
            // The saved setting decides the check at start, not the checkbox, which may hold an
            // unsaved change.
            if (_controller.Settings.Application.CheckForUpdates)
            {
                try
                {
                    UpdatesController.InteractiveCheckForUpdate();
                }
                catch (Exception)
                {
                    // An update server that can't be reached does not stop the start.
                }
            }
        }

        private void frmAppMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window hides it to the tray; Exit ends the program.
            if (!_exiting && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void lvConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSelected();
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // ShowSelected sets txtName.Text and so raises this event too; the comparison skips
            // writing back a name that has not changed.
            if (Selected != null && Selected.Name != txtName.Text)
            {
                Selected.Name = txtName.Text;
                // Only the row's first column is changed in place, so the list is not rebuilt
                // while the user types.
                lvConnections.SelectedItems[0].Text = txtName.Text;
            }
        }

        private void cmbDriveLetter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when ShowSelected shows a connection whose letter is null or
            // not in the list, and that null is never written back.
            if (Selected != null && cmbDriveLetter.SelectedItem != null)
            {
                Selected.DriveLetter = (string)cmbDriveLetter.SelectedItem;
                lvConnections.SelectedItems[0].SubItems[1].Text = Selected.DriveLetter;
            }
        }

        private void btnAddFtp_Click(object sender, EventArgs e)
        {
            AddConnection(new FTPConnection(), "FTP connection");
        }

        private void btnAddImap_Click(object sender, EventArgs e)
        {
            // The IMAP store lists its mailboxes from the root "/".
            AddConnection(new IMAPConnection { Path = "/" }, "IMAP connection");
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                // Only the copy changes here; the controller keeps the connection until Save hands
                // it the new list.
                _settings.Application.Connetions.Remove(Selected);
                RefreshList();
                // The removed row cannot be selected again after the rebuild, so this clears the
                // editors and the log.
                ShowSelected();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            _settings.Application.CheckForUpdates = chkCheckForUpdates.Checked;
            _settings.Application.AutoStart = chkAutoStart.Checked;
            // The saved copies take over from the running connections, with their status.
            foreach (var connection in _settings.Application.Connetions)
                connection.Status = (_controller.FindConnection(connection.ID) ?? connection).Status;
            _controller.SaveSettings(_settings);
            // Copying again means later edits go to fresh clones rather than to the objects just
            // handed to the controller.
            CopySettings();
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            var connection = SelectedSaved();
            try
            {
                // The type tests choose the ConnectDrive overload; a null connection, or one of
                // any other type, connects nothing.
                if (connection is FTPConnection ftp)
                    _controller.ConnectDrive(ftp);
                else if (connection is IMAPConnection imap)
                    _controller.ConnectDrive(imap);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // This runs after a failure as well, so the editors and the log show whatever state
            // the attempt reached.
            ShowSelected();
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            var connection = SelectedSaved();
            if (connection != null)
                _controller.DisconnectDrive(connection);
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void connectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _controller.ConnectAll();
        }

        private void disconnectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _controller.DisconnectAll();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                UpdatesController.InteractiveCheckForUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag lets FormClosing pass this close through instead of hiding the window.
            _exiting = true;
            _controller.DisconnectAll();
            // Hiding the icon first removes it from the notification area as soon as the program
            // ends.
            notifyIcon.Visible = false;
            Application.Exit();
        }
    }
}
