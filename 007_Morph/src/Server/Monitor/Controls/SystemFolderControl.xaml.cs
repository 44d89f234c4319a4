/*
 * Shows and changes the machine-level environment variable that points the server at its system
 * folder. On load it reads the variable, locks editing while the service runs, and warns about a
 * candidate path only when it differs from the saved one. Apply needs a stopped service and a
 * rooted path, and offers to create a missing folder. It grants the required group Modify access
 * only on a folder it just created, then writes the variable. _originalFolder is the saved
 * baseline, and _suppressEvents keeps programmatic text changes from re-running validation.
 */
using Microsoft.Win32;
using Morph.Server.BusinessLogic.Model;
using Morph.Wpf.Common;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Controls;
using static Morph.Wpf.Common.Utils.MessageBoxUtil;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace Morph.Server.Monitor.Controls
{

    partial class SystemFolderControl : UserControl
    {
        /// <summary>
        /// Matched against ACL entries by account name with any domain or machine prefix removed
        /// (see ShortName).
        /// </summary>
        private const string RequiredGroupName = "TordaNix Server";
        /// <summary>
        /// Modify combines read, write, execute and delete rights; the access check requires every
        /// one of these bits.
        /// </summary>
        private const FileSystemRights RequiredPermissions = FileSystemRights.Modify;

        public Func<bool> IsServiceRunningCallback { get; set; }

        /// <summary>
        /// Baseline for PathsEqual comparisons: it decides Apply panel visibility, suppresses the
        /// warning for the saved path, and is the value Revert restores.
        /// </summary>
        private string _originalFolder = string.Empty;
        /// <summary>
        /// Set to true around programmatic Text assignments so txtFolder_TextChanged returns early.
        /// </summary>
        private bool _suppressEvents;

        public SystemFolderControl()
        {
            InitializeComponent();
            // Setup runs on Loaded rather than here, when IsServiceRunningCallback may already
            // have been assigned.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadFolderFromEnvironment();
            UpdateUiForServiceState();
            // With showOnlyWhenChanged, the saved folder itself is never warned about on load;
            // only the "no folder set" label can appear.
            ValidateAndDecorate(txtFolder.Text, showOnlyWhenChanged: true);
        }

        private void LoadFolderFromEnvironment()
        {
            try
            {
                // The Machine target reads the system-wide value, not this process's copy; an
                // unset variable returns null.
                var sys = Environment.GetEnvironmentVariable("TORDANIX_SYSFOLDER", EnvironmentVariableTarget.Machine);
                _originalFolder = sys ?? string.Empty;

                if (string.IsNullOrEmpty(_originalFolder))
                {
                    lblWarningNoSysFolderSet.Visibility = System.Windows.Visibility.Visible;
                }

                _suppressEvents = true;
                txtFolder.Text = _originalFolder;
                _suppressEvents = false;

                lblStatus.Text = string.Empty;
            }
            catch (Exception ex)
            {
                _ = ErrorMessageBox("Error reading system folder: " + ex.Message, owner: System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// With no callback, the service counts as not running, so editing stays enabled.
        /// </summary>
        private bool IsServiceRunning() =>
            IsServiceRunningCallback != null && IsServiceRunningCallback();


        private void UpdateUiForServiceState()
        {
            var isRunning = IsServiceRunning();

            // Folder editing and Browse only when service is STOPPED
            txtFolder.IsReadOnly = isRunning;
            btnBrowse.IsEnabled = !isRunning;
            txtFolder.ToolTip = isRunning
                ? "Stop the service to change the system folder."
                : null;

            // Apply visibility: only when stopped and actually changed
            panelActions.Visibility =
                !isRunning && !PathsEqual(txtFolder.Text, _originalFolder)
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
        }


        /// <summary>
        /// Trims whitespace and trailing separators and ignores case, so " C:\Data\ " equals
        /// "c:\data", and null equals "".
        /// </summary>
        private static bool PathsEqual(string a, string b)
        {
            var aa = (a ?? string.Empty).Trim().TrimEnd(Path.DirectorySeparatorChar);
            var bb = (b ?? string.Empty).Trim().TrimEnd(Path.DirectorySeparatorChar);
            return string.Equals(aa, bb, StringComparison.OrdinalIgnoreCase);
        }


        private void txtFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Programmatic assignments skip this, so loading, saving or reverting does not re-show
            // the panel or the warning.
            if (_suppressEvents) return;
            UpdateUiForServiceState();
            ValidateAndDecorate(txtFolder.Text, showOnlyWhenChanged: true);
        }

        private void btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog
            {
                Title = "Select the system folder location"
            };

            // The browse dialog starts in the typed folder if it exists, then in the saved one,
            // otherwise at the dialog's default.
            if (Directory.Exists(txtFolder.Text))
                dlg.InitialDirectory = txtFolder.Text;
            else if (Directory.Exists(_originalFolder))
                dlg.InitialDirectory = _originalFolder;

            // Only a confirmed choice sets the text. That raises TextChanged, which updates the
            // panel and the warning.
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                // Just set the folder; Apply is still required to persist
                txtFolder.Text = dlg.FolderName;
            }
        }

        private void btnApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The service state is checked again because it may have changed since the panel
                // was shown.
                if (IsServiceRunning())
                {
                    _ = ErrorMessageBox(
                        "Stop the service before changing the system folder.",
                        owner: System.Windows.Window.GetWindow(this));
                    return;
                }

                // The trimmed text is what gets validated, created and saved.
                var folder = (txtFolder.Text ?? string.Empty).Trim();

                var folderWasCreated = false;

                if (!Path.IsPathRooted(folder))
                {
                    _ = ErrorMessageBox("Please specify an absolute path.",
                        owner: System.Windows.Window.GetWindow(this));
                    return;
                }

                if (!Directory.Exists(folder))
                {
                    // Declining leaves both the variable and _originalFolder unchanged.
                    if (YesNoMessageBox($"The folder '{folder}' does not exist. Create it?", "Create folder", owner: System.Windows.Window.GetWindow(this)))
                    {
                        Directory.CreateDirectory(folder);
                        folderWasCreated = true;
                    }
                    else
                    {
                        _ = InformationMessageBox("System folder change cancelled.", owner: System.Windows.Window.GetWindow(this));
                        return;
                    }
                }

                // Permissions are granted only to a folder this click created. An existing folder
                // is saved as is, and ValidateAndDecorate has already warned if the group lacks
                // access. If granting fails, the new folder remains but the variable is not
                // written.
                if (folderWasCreated && !TryGrantAccessToRequiredGroup(folder, out var assignError))
                {
                    _ = ErrorMessageBox(
                        "Folder was created but permissions for 'TordaNix Server' couldn't be configured: " + assignError,
                        owner: System.Windows.Window.GetWindow(this));
                    return;
                }

                // Writing a machine-level variable needs rights to change system settings. A
                // failure lands in the catch below, before _originalFolder is updated.
                Environment.SetEnvironmentVariable("TORDANIX_SYSFOLDER", folder, EnvironmentVariableTarget.Machine);
                _originalFolder = folder;

                // Keep text as-is (already saved value)
                _suppressEvents = true;
                txtFolder.Text = folder;
                _suppressEvents = false;

                // Hide actions and warning after successful save
                panelActions.Visibility = System.Windows.Visibility.Collapsed;
                lblWarning.Visibility = System.Windows.Visibility.Collapsed;
                lblWarningNoSysFolderSet.Visibility = System.Windows.Visibility.Collapsed;

                // The status text lists the saved folder, adds the permission line only for a
                // created folder, and always adds the reminder to copy configuration files.
                var msg = "System folder changed to: " + folder + "\n";
                if (folderWasCreated)
                {
                    msg += "Granted 'TordaNix Server' group read/write access to the folder.\n";
                }
                msg += "Remember to copy configuration files from the old location before starting the service.";

                lblStatus.Text = msg;
            }
            catch (Exception ex)
            {
                _ = ErrorMessageBox("Failed to change system folder: " + ex.Message,
                    owner: System.Windows.Window.GetWindow(this));
            }
        }

        private void btnRevert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _suppressEvents = true;
            // Restores the saved path without triggering validation. UpdateUiForServiceState then
            // collapses the panel because the paths are equal again.
            txtFolder.Text = _originalFolder;
            _suppressEvents = false;

            lblWarning.Visibility = System.Windows.Visibility.Collapsed;
            lblStatus.Text = string.Empty;

            UpdateUiForServiceState();
        }

        /// <summary>
        /// Shows a warning if the candidate folder has issues. When showOnlyWhenChanged is true,
        /// the warning is shown only if the candidate folder differs from the saved value.
        /// </summary>
        private void ValidateAndDecorate(string candidateFolder, bool showOnlyWhenChanged)
        {
            // A candidate equal to the saved path hides the warning without running any checks.
            var hideWarning = showOnlyWhenChanged && PathsEqual(candidateFolder, _originalFolder);
            if (hideWarning)
            {
                lblWarning.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            string message = null;

            // Empty and relative paths share one message, matching the check in btnApply_Click.
            if (string.IsNullOrWhiteSpace(candidateFolder) ||
                !Path.IsPathRooted(candidateFolder))
            {
                message = "Please specify an absolute path.";
            }
            else if (!Directory.Exists(candidateFolder))
            {
                // This is only informational, since Apply offers to create the folder.
                message = "The folder does not exist yet. It will be created.";
            }
            else if (!HasWriteAccessForTordaNixGroup(candidateFolder))
            {
                // This runs only for an existing folder. A failed ACL read also reports no access,
                // so an unreadable folder shows this warning too.
                message = "The Hub service wouldn't be able to access the folder. Make sure to add read/write access for the 'TordaNix Server' group to this folder before starting the service.";
            }

            if (string.IsNullOrEmpty(message))
            {
                lblWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lblWarning.Text = message;
                lblWarning.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Grants 'TordaNix Server' Modify (inherited to children) on the specified folder.
        /// </summary>
        private bool TryGrantAccessToRequiredGroup(string folder, out string error)
        {
            // Already has access? Nothing to do.
            if (HasWriteAccessForTordaNixGroup(folder))
            {
                error = null;
                return true;
            }

            try
            {
                // The new rule is added to the folder's existing rules rather than replacing them.
                var di = new DirectoryInfo(folder);
                var dirSec = di.GetAccessControl();

                // The group name is resolved to a security identifier when the rule is applied. An
                // unknown group raises an exception, which is logged and returned as the error
                // text. The two inheritance flags with no propagation flags extend the rule to
                // subfolders and files.
                var rule = new FileSystemAccessRule(
                    RequiredGroupName, // group name resolves via account lookup
                    RequiredPermissions,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                dirSec.AddAccessRule(rule);
                di.SetAccessControl(dirSec);

                error = null;
                return true;
            }
            catch (Exception ex)
            {
                Morph.CSContracts.Logging.Loggers.App.Error(ex, "Failed to assign permissions for {Folder}", folder);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true if 'TordaNix Server' has effective Modify rights on the folder.
        /// </summary>
        private bool HasWriteAccessForTordaNixGroup(string folder)
        {
            // Strips the prefix, so "HOST\Group" becomes "Group"; a name with no backslash is
            // returned unchanged.
            static string ShortName(IdentityReference id)
            {
                var full = id.Value ?? string.Empty;
                var i = full.IndexOf('\\');
                return i >= 0 ? full[(i + 1)..] : full;
            }

            try
            {
                var di = new DirectoryInfo(folder);
                var dirSec = di.GetAccessControl(AccessControlSections.Access);
                // Asking for NTAccount turns each rule's identity into a readable name, and
                // inherited rules count as well as explicit ones.
                var rules = dirSec.GetAccessRules(includeExplicit: true, includeInherited: true, typeof(NTAccount))
                                  .Cast<FileSystemAccessRule>();

                FileSystemRights allow = 0, deny = 0;

                // Only rules that name the group directly are summed; rights that come through
                // membership of other groups are not seen.
                foreach (var r in rules)
                {
                    if (!string.Equals(ShortName(r.IdentityReference), RequiredGroupName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (r.AccessControlType == AccessControlType.Allow) allow |= r.FileSystemRights;
                    else if (r.AccessControlType == AccessControlType.Deny) deny |= r.FileSystemRights;
                }

                // Deny bits are removed whatever their order in the list. For example, allowing
                // Modify but denying Write leaves the Write bits missing, so the result is false.
                var has =
                    (allow & ~deny & RequiredPermissions)
                    == RequiredPermissions;

                return has;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder or an unreadable ACL, counts as no access.
                Morph.CSContracts.Logging.Loggers.App.Error(ex, "Failed to check folder access rights for {Folder}", folder);

                return false;
            }
        }

        /// <summary>
        /// This lets the host set lock state from outside; it does not update panelActions.
        /// </summary>
        public void SetAvailabilityOfControls(bool? isServiceRunning)
        {
            // With neither an argument nor a callback the value stays null. The text box then
            // becomes read-only, while GetValueOrDefault gives false, so Browse stays enabled.
            isServiceRunning ??= IsServiceRunningCallback?.Invoke();
            txtFolder.IsReadOnly = isServiceRunning ?? true;
            btnBrowse.IsEnabled = !isServiceRunning.GetValueOrDefault();
        }
    }


}
