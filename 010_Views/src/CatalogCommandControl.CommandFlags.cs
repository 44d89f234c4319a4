internal abstract partial class CatalogCommandControl
{
    /// <summary>
    /// Receives true only when ApplyCommandState sees a Sort command action type.
    /// </summary>
    protected abstract void SetIsRunCommand(bool changeType);

    /// <summary>
    /// Receives whether the result is refreshable, as derived in ApplyCommandState.
    /// </summary>
    protected abstract void SetIsRefreshable(bool resultsSource);

    protected abstract bool GetAlwaysPrompt();

    protected abstract void SetReloadOnCompletion(bool reloadOnCompletion);

    protected abstract bool GetReloadOnCompletion();

    protected abstract void SetAlwaysPrompt(bool alwaysPromptForParameters);
}
