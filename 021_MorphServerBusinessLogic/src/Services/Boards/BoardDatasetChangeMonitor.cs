/*
 * Subscribes to changes of the dataset files behind chart and table sections in one server space,
 * and passes each change to a handler given at construction, along with the changed file path, the
 * section id and the space. Every subscription the file monitor service returns is kept so that
 * Dispose can release them together. After disposal, the listen methods return without
 * subscribing.
 */
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic.Models;


namespace Morph.Server.BusinessLogic.Services.Boards;

public class BoardDatasetChangeMonitor : IBoardFileChangeMonitor,  IDisposable
{
    /// <summary>
    /// The path passed in is the one the subscription reports, not the datasetPath argument given
    /// when listening.
    /// </summary>
    public delegate Task BoardFileChangeHandler(
        string datasetPath,
        Guid? sectionId,
        IServerSpace space);

    private BoardFileChangeHandler _boardDatasetChangeHandler;
    private IFileMonitorService _fileMonitorService;
    private IServerSpace _space;
    private bool _isDisposed;
    /// <summary>
    /// Entries may be null; Dispose skips null entries instead of failing on them.
    /// </summary>
    private readonly List<IDisposable?> _fileChangeSubscriptions;

    public BoardDatasetChangeMonitor(
        BoardFileChangeHandler handler,
        IFileMonitorService fileMonitorService,
        IServerSpace space)
    {
        _boardDatasetChangeHandler = handler;
        _fileMonitorService = fileMonitorService;
        _space = space;
        _fileChangeSubscriptions = new List<IDisposable?>();
    }

    public async Task ListenToChartSourceChanges(ChartsSection chartsSection, string datasetPath, CancellationToken cancellationToken)
    {
        // Dispose runs its cleanup only once, so a subscription added after disposal would never
        // be released.
        if (_isDisposed)
            return;
        if (chartsSection == null)
        {
            Loggers.WebConsole.Warning("Attempted to listen to chart source changes with a null charts section. This will not work.");
            return;
        }
        // Bad input is logged and ignored rather than thrown, so callers see a completed task
        // either way.
        if (datasetPath == null || string.IsNullOrEmpty(datasetPath))
        {
            Loggers.WebConsole.Warning("Attempted to listen to chart source changes with an empty dataset path. This will not work.");
            return;
        }
        
        // The lambda captures chartsSection and reads its Id each time a change fires; the
        // cancellation token applies only to the subscribe call itself.
        _fileChangeSubscriptions.Add(await _fileMonitorService.SubscribeToFileChangesAsync(
                _space.Name,
                datasetPath,
                subscription => _boardDatasetChangeHandler(subscription.FilePath, chartsSection.Id, _space),
                token: cancellationToken));
    }
    
    public async Task ListenToTableSourceChanges(TableSection chartsSection, string datasetPath, CancellationToken cancellationToken)
    {
        if (_isDisposed)
            return;
        if (chartsSection == null)
        {
            Loggers.WebConsole.Warning("Attempted to listen to table source changes with a null charts section. This will not work.");
            return;
        }
        if (datasetPath == null || string.IsNullOrEmpty(datasetPath))
        {
            Loggers.WebConsole.Warning("Attempted to listen to table source changes with an empty dataset path. This will not work.");
            return;
        }
        
        // Same flow as the chart case; here the table section's Id becomes the section id passed
        // to the handler.
        _fileChangeSubscriptions.Add(await _fileMonitorService.SubscribeToFileChangesAsync(
                _space.Name,
                datasetPath,
                subscription => _boardDatasetChangeHandler(subscription.FilePath, chartsSection.Id, _space),
                token: cancellationToken));
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~BoardDatasetChangeMonitor()
    {
        Dispose(false);
    }

    /// <summary>
    /// When called from the finalizer (disposing false), only the flag is set and the subscription
    /// objects are left untouched.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        if (disposing)
        {
            foreach (var subscription in _fileChangeSubscriptions)
            {
                subscription?.Dispose();
            }
            _fileChangeSubscriptions.Clear();
        }

        _isDisposed = true;
    }
}
