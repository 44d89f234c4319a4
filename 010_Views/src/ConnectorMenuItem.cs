/*
 * Turns a text box with an action button into a picker launcher. The constructor enables the
 * action and registers a handler. When a result factory has been set, the handler opens a picker
 * seeded with the current text and returns the chosen value as a string. Configure or the
 * individual setters supply the factory, success callback, title, subtitle and failure message.
 * The handler reads them only when the action runs, so they can be set or changed at any time
 * before then.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using Views;

internal sealed class ConnectorMenuItem : ActionTextBox
{
    private string _title = string.Empty;
    private string _failureMessage;
    private string _subtitle = ResourceStrings.ResolveString(548574396);
    private Func<Task<Tuple<IEnumerable, Exception>>> _resultFactory;
    private Action _onSuccess;
    private object _value;

    public ConnectorMenuItem()
        : base()
    {
        SetActionEnabled(true);
        // The handler is passed in as a Func<string, string> that receives replaceText and returns
        // the string the action produces.
        ConfigureSyncAction(
            ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
            ResourceStrings.ResolveString(548574371),
            new Func<string, string>(NewValidator_QuickReplaceContent)
            );
    }

    public string GetTitle()
    {
        return _title;
    }

    public void SetTitle(string value)
    {
        _title = value;
    }

    public string GetFailureMessage()
    {
        return _failureMessage;
    }

    public void SetFailureMessage(string value)
    {
        _failureMessage = value;
    }

    public string GetSubtitle()
    {
        return _subtitle;
    }

    public void SetSubtitle(string value)
    {
        _subtitle = value;
    }

    public Func<Task<Tuple<IEnumerable, Exception>>> GetResultFactory()
    {
        return _resultFactory;
    }

    public void SetResultFactory(Func<Task<Tuple<IEnumerable, Exception>>> value)
    {
        _resultFactory = value;
    }

    public Action GetOnSuccess()
    {
        return _onSuccess;
    }

    public void SetOnSuccess(Action value)
    {
        _onSuccess = value;
    }

    public void Configure(
        Func<Task<Tuple<IEnumerable, Exception>>> resultFactory,
        Action onSuccess,
        string failureMessage,
        string subtitle,
        string title
        )
    {
        SetResultFactory(resultFactory);
        SetOnSuccess(onSuccess);
        SetFailureMessage(failureMessage);
        SetSubtitle(subtitle);
        SetTitle(title);
    }

    public object GetValue()
    {
        return _value;
    }

    public void SetValue(object value)
    {
        _value = value;
    }

    /// <summary>
    /// Without a result factory no picker is shown and replaceText comes back as given.
    /// </summary>
    private string NewValidator_QuickReplaceContent(string replaceText)
    {
        if (GetResultFactory() != null)
        {
            // The current text seeds the picker and is passed by ref, so ShowPicker can overwrite
            // it with the selection.
            object value = Text;

            // Window.GetWindow(this) hands the picker the window hosting this control, or null
            // when the control is not inside a window.
            if (
                WindowUtil.ShowPicker(
                    GetResultFactory(),
                    GetOnSuccess(),
                    ref value,
                    GetTitle(),
                    GetFailureMessage(),
                    GetSubtitle(),
                    Window.GetWindow(this)
                )
            )
            {
                // Only a true result takes the picked value; any other outcome falls through and
                // returns replaceText unchanged.
                return value.ToString();
            }
        }

        return replaceText;
    }
}
