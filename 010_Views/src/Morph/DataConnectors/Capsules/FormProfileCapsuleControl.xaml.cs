using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Views;

namespace Morph.DataConnectors.Capsules;

/// <summary>
/// Edits a Form-shaped capsule's labelled fields (creds-* kinds).
/// Rows are built from the capsule's UI profile, labels are localized,
/// and secret fields get a masked input. Single data model: ReadEditorFields /
/// WriteEditorFields on the capsule router. Test connects a clone of a database connector.
/// </summary>
[LookupName("creds-username-password")]
[LookupName("creds-api-key")]
internal partial class FormProfileCapsuleControl : DataConnectorEditor
{
    private const int TextFieldMaxLength = 200;
    private const double FieldHeight = 24;

    private IDataConnectorCapsuleRouter? _router;

    private sealed record FormFieldRow(CapsuleFormField Field, Control Editor);

    private readonly List<FormFieldRow> _fields = new();

    public FormProfileCapsuleControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Build the field rows from the profile's form fields (idempotent - builds once).
    /// Returns false when the connector is not a resolvable Form-shaped capsule.
    /// </summary>
    private bool EnsureRowsBuilt()
    {
        // A non-empty row list means the grid is already populated; rebuilding would append
        // duplicate rows and editors.
        if (_fields.Count > 0)
        {
            return true;
        }
        if (DataConnector == null)
        {
            return false;
        }
        _router = CapsuleRouterCache.GetRouter(DataConnector.GetType());
        if (_router == null)
        {
            return false;
        }
        // A profile key supplied by the hosting context wins; the router's key for the connector
        // is only the fallback when that is null or empty.
        var profileKey = GetContextHelper()?.GetLabel();
        if (string.IsNullOrEmpty(profileKey))
        {
            profileKey = _router.GetUiProfileKey(DataConnector);
        }
        if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile profile) || !profile.IsFormShaped)
        {
            return false;
        }
        BuildRows(profile);
        // A form-shaped profile with no fields still reports false, so callers treat it like an
        // unresolvable connector.
        return _fields.Count > 0;
    }

    /// <summary>
    /// One label + one editor per profile field; secret fields get a masked input.
    /// </summary>
    private void BuildRows(CapsuleUiProfile profile)
    {
        int tabIndex = 0;
        foreach (var field in profile.FormFields)
        {
            // Each field takes the next grid row, so the label and its editor share a row index
            // and rows follow the profile's field order.
            int rowIndex = grdFields.RowDefinitions.Count;
            grdFields.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var lblField = new TextBlock
            {
                Text = Localize(field.Label),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 5, 10, 5)
            };
            Grid.SetRow(lblField, rowIndex);
            Grid.SetColumn(lblField, 0);
            grdFields.Children.Add(lblField);

            Control editor = field.Kind == FormFieldKind.Secret ? CreateSecretEditor() : CreateTextEditor();
            editor.Margin = new Thickness(0, 5, 0, 5);
            editor.Height = FieldHeight;
            // Tab order follows profile order, starting at 0 for the first field.
            editor.TabIndex = tabIndex++;
            Grid.SetRow(editor, rowIndex);
            Grid.SetColumn(editor, 1);
            grdFields.Children.Add(editor);

            _fields.Add(new FormFieldRow(field, editor));
        }
    }

    private Control CreateTextEditor() => new ActionTextBox() { MaxLength = TextFieldMaxLength };

    private Control CreateSecretEditor()
    {
        var passwordBox = new PasswordBox();
        // Use the restricted style when the resources provide it.
        if (TryFindResource("PasswordBoxRestrictedControlStyle") is Style restrictedStyle)
        {
            passwordBox.Style = restrictedStyle;
        }
        return passwordBox;
    }

    private static void SetEditorValue(FormFieldRow row, string value)
    {
        switch (row.Editor)
        {
            case PasswordBox passwordBox:
                passwordBox.Password = value;
                break;
            case TextBox textBox:
                textBox.Text = value;
                break;
        }
    }

    private IReadOnlyDictionary<string, string> CollectValues()
    {
        var result = new Dictionary<string, string>();
        foreach (var row in _fields)
        {
            // Text values are trimmed but secret values are kept exactly as typed, since leading
            // or trailing spaces may be part of a password.
            string value = row.Editor switch
            {
                PasswordBox passwordBox => passwordBox.Password,
                TextBox textBox => textBox.Text.Trim(),
                _ => string.Empty,
            };
            // Fields sharing a name collapse to one entry, and the last row wins.
            result[row.Field.Name] = value;
        }
        return result;
    }

    #region DataConnectorEditor Implementations

    public override void ShowProperties()
    {
        if (!EnsureRowsBuilt())
        {
            return;
        }
        // EnsureRowsBuilt returning true guarantees the router was resolved here.
        var editorFields = _router!.ReadEditorFields(DataConnector);
        foreach (var row in _fields)
        {
            // A field missing from the stored values shows as empty rather than keeping stale
            // editor text.
            string value = editorFields.TryGetValue(row.Field.Name, out string? v) ? v : string.Empty;
            SetEditorValue(row, value);
        }
    }

    public override bool Validate()
    {
        if (!EnsureRowsBuilt())
        {
            return false;
        }
        // Stops at the first required field that fails, so only one validation message appears at
        // a time.
        foreach (var row in _fields)
        {
            if (row.Field.Required)
            {
                string label = Localize(row.Field.Label);
                bool isValid = row.Editor switch
                {
                    PasswordBox passwordBox => ValidationHelper.ValidatePasswordBox(passwordBox, label, null),
                    TextBox textBox => ValidationHelper.ValidateTextBox(textBox, label, false, null, false),
                    _ => true,
                };
                if (!isValid)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public override void Apply()
    {
        // Apply does not build rows; if ShowProperties or Validate never resolved the router,
        // nothing is written.
        if (_router == null || DataConnector == null)
        {
            return;
        }
        _router.WriteEditorFields(DataConnector, CollectValues());
    }

    /// <summary>
    /// Test connection: only database-shaped capsules are testable. The form is applied to a
    /// clone of the connector (never the live one) and the clone is tested.
    /// </summary>
    public override bool CanTest => DataConnector is DbDataConnectorBase;

    public override Task Test()
    {
        if (DataConnector is not DbDataConnectorBase)
        {
            return Task.CompletedTask;
        }
        if (!EnsureRowsBuilt())
        {
            return Task.CompletedTask;
        }
        // The test uses the same required-field rules as saving, so an incomplete form never
        // reaches the connection tester.
        if (!Validate())
        {
            return Task.CompletedTask;
        }
        // Apply the form to a clone so a failed/abandoned test never mutates the live connector.
        var testConnector = (DbDataConnectorBase)DataConnector.Clone();
        // The project is set again on the clone so the test connector resolves against the same
        // project as the live one.
        testConnector.Project = DataConnector.Project;
        _router!.WriteEditorFields(testConnector, CollectValues());
        return ConnectionTester.TestConnectionAsync(testConnector, this);
    }

    #endregion
}
