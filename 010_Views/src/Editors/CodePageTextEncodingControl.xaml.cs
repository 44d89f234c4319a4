/*
 * Edits a CharsetDefinition through a checkbox that turns a charset override on or off and an
 * encoding selector that picks the charset. Assigning a definition rebinds the control: handlers
 * are detached, the controls are loaded from the definition, then handlers are reattached. User
 * edits write back into the definition and raise the charset-changed event for handlers registered
 * through the Add/Remove methods.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
  internal sealed partial class CharsetOptionsControl : UserControl
  {
    private ActionEditorControl _ControlParentWindow;
    private CharsetDefinition _CharsetDefinition;

    public CharsetOptionsControl()
    {
      InitializeComponent();
    }

    public void BindDefinition()
    {
      if (_CharsetDefinition == null)
      {
        return;
      }

      // Detach first so that pushing definition values into the controls does not fire the
      // handlers, write the same values back, or raise charset-changed while loading.
      useCharsetCheckBox.Checked -= OnCharsetOverrideChecked;
      useCharsetCheckBox.Unchecked -= OnCharsetOverrideChecked;
      encodingSelector.EncodingChanged -= OnCodePageModified;

      SetUseCharset(_CharsetDefinition.UseCharset);
      SetEncoding(_CharsetDefinition.Charset);
      // This also notifies the host, so even a plain rebind reports data changed.
      DisplayCodePageSettings();

      // Each bind removes the handlers before adding them, so repeated binds never stack duplicate
      // subscriptions.
      useCharsetCheckBox.Checked += OnCharsetOverrideChecked;
      useCharsetCheckBox.Unchecked += OnCharsetOverrideChecked;
      encodingSelector.EncodingChanged += OnCodePageModified;
    }

    /// <summary>
    /// Shared by Checked and Unchecked, so one handler covers both directions of the toggle.
    /// </summary>
    private void OnCharsetOverrideChecked(object sender, RoutedEventArgs args)
    {
      if (_CharsetDefinition == null)
      {
        return;
      }

      _CharsetDefinition.UseCharset = GetUseCharset();
      DisplayCodePageSettings();

      OnCharsetChanged(EventArgs.Empty);
    }

    private void OnCodePageModified(object sender, EventArgs args)
    {
      if (_CharsetDefinition == null)
      {
        return;
      }

      // Unlike the checkbox path, this does not refresh visibility or notify the host directly.
      _CharsetDefinition.Charset = GetEncoding();
      OnCharsetChanged(EventArgs.Empty);
    }

    private void DisplayCodePageSettings()
    {
      // The encoding selector is shown only while the override checkbox is checked.
      WpfUtil.SetVisibility(GetUseCharset(), encodingSelector);
      GetHost()?.OnDataChanged();
    }

    #region Property Wrappers

    public ActionEditorControl GetHost()
    {
      return _ControlParentWindow;
    }

    public void SetHost(ActionEditorControl parentWindow)
    {
      _ControlParentWindow = parentWindow;
    }

    public CharsetDefinition GetCharsetDefinition()
    {
      return _CharsetDefinition;
    }

    public void SetCharsetDefinition(CharsetDefinition dataContext)
    {
      _CharsetDefinition = dataContext;

      // we need to 'BindDefinition' whenever we set the definition to make sure
      // the subscriptions are re-established for the new instance of the definition
      BindDefinition();
    }

    public bool GetUseCharset()
    {
      // Requires a two-state checkbox, because .Value on a null IsChecked throws.
      return useCharsetCheckBox.IsChecked.Value;
    }

    public void SetUseCharset(bool isChecked)
    {
      useCharsetCheckBox.IsChecked = isChecked;
    }

    public TextEncoding GetEncoding()
    {
      return encodingSelector.GetTextEncoding();
    }

    public void SetEncoding(TextEncoding codePage)
    {
      encodingSelector.SetTextEncoding(codePage);
    }

    public TextEncodingType GetEncodingType()
    {
      return encodingSelector.GetEncodingType();
    }

    public void SetEncodingType(TextEncodingType codePageType)
    {
      encodingSelector.SetEncodingType(codePageType);
    }

    #endregion

    #region CodePageChanged

    public void AddCharsetChangedHandler(EventHandler e)
    {
      _CodePageChanged += e;
    }

    public void RemoveCharsetChangedHandler(EventHandler e)
    {
      _CodePageChanged -= e;
    }

    protected void OnCharsetChanged(EventArgs e)
    {
      // The sender is this control, and nothing happens when no handler is registered.
      _CodePageChanged?.Invoke(this, e);
    }

    EventHandler _CodePageChanged;

    #endregion
  }
}
