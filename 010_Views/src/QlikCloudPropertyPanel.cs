/*
 * Base for UserControl panels that edit cloud analytics commands. Subclasses show, collect and
 * apply properties. The base holds the data connector and command, wires a change watcher over the
 * panel's Content, and loads cloud space names into a parameter editor. LoadSpacesAsync keeps its
 * CancellationTokenSource in a field so that Dispose can cancel a request still running; each call
 * replaces that source, so Dispose cancels only the latest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Qlik;
using Morph.DataDrivers.Qlik.CloudDTO;
using Views;

/// <summary>
/// Base class for property panels of cloud analytics commands.
/// </summary>
internal abstract class QlikCloudPropertyPanel : UserControl, IDisposable
{
    private QlikCloudDataConnector dataConnector;
    private QlikCloudCommandBase commandBase;
    private AppControlWatcher watcher;
    private ActionContainer actionContainer;
    private CancellationTokenSource cancellation;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    protected QlikCloudPropertyPanel()
    {
    }

    public virtual QlikCloudDataConnector DataConnector
    {
        get { return dataConnector; }
        set { dataConnector = value; }
    }

    public QlikCloudCommandBase GetCommandBase()
    {
        return commandBase;
    }

    public void SetCommandBase(QlikCloudCommandBase value)
    {
        commandBase = value;
    }

    public MetaDataset GetFirstInput()
    {
        // The null-conditional chain returns null, rather than throwing, when no command, action
        // or input is set.
        return GetCommandBase()?.Action?.FirstInput;
    }

    public ParameterCollection GetParameters()
    {
        return GetCommandBase()?.Action?.Module?.Parameters;
    }

    public virtual void Dispose()
    {
        cancellation?.Cancel();
    }

    public virtual void UpdateDataConnector()
    {
    }

    public void StartContentHost(Action<EventArgs> onChanged)
    {
        watcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        watcher.Attach();
    }

    public void StopContentHost()
    {
        watcher?.Detach();
    }

    public ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public void SetActionContainer(ActionContainer value)
    {
        actionContainer = value;
        // Content properties are initialized only when a container is given; passing null just
        // clears the field.
        actionContainer?.AutoInitializeProperties(Content);
    }

    public async Task LoadSpacesAsync(Views.ParameterEditor2 input, MessageLabel callback)
    {
        // Without a connector or typed text, the method returns before it touches the cursor or
        // the action button.
        if (DataConnector == null || input.TypifiedText == null)
            return;

        try
        {
            try
            {
                // Until the request completes, the list holds only the current value when that
                // value is plain text, and otherwise it is empty.
                if (input.TypifiedText.Type == TypifiedTextType.Text && input.TypifiedText.HasValue)
                    input.SetListValues(new string[] { input.TypifiedText.Value });
                else
                    input.SetListValues(new string[0]);

                Mouse.OverrideCursor = Cursors.Wait;
                input.ShowActionButton();
                cancellation = new CancellationTokenSource();

                IList<QlikSpaceDescriptor> spaces = await new QlikCloudDriver(DataConnector).ListSpaces(cancellation.Token);
                List<string> names = spaces.Select(space => space.Name).ToList();
                input.SetListValues(names);
                // Success is reported with null error arguments and an empty string.
                callback.akvr(null, null, string.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The wrapper combines the localized format with the original message, and its
                // inner exception is the original's inner exception rather than the original
                // itself. Cancellation is caught above and is not reported to the callback.
                callback.akvr(new Exception(string.Format(Localize(ResourceStrings.ResolveString(548553944)), ex.Message), ex.InnerException), null, string.Empty);
            }
        }
        finally
        {
            // This runs after either catch, so the button is hidden and the wait cursor cleared on
            // success, cancellation and failure alike.
            input.HideActionButton();
            Mouse.OverrideCursor = null;
        }
    }

    protected string Localize(string text)
    {
        return Localizer.Localize(this, text);
    }
}
