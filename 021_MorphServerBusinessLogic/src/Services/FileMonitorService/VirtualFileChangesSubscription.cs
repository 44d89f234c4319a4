using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.BusinessLogic.Services.FileMonitorService;

/// <summary>
/// Подписка на изменения файла в проекте 
/// </summary>
public class VirtualFileChangesSubscription : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Each subscriber has its own handle; disposing it removes only this subscriber from the
    /// shared watch.
    /// </summary>
    private FileMonitorService _fileMonitorService;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="phyId"></param>
    /// <param name="spaceName">Имя проекта</param>
    /// <param name="filePath">Путь к отслеживаемому файлу проекта (с учетом корневой папки проекта)</param>
    /// <param name="onFileModifiedHandler">Обработчик события</param>
    /// <param name="rawSubscriptionService"></param>
    public VirtualFileChangesSubscription
    (
        CompositeTriggerSourceId phyId,
        string spaceName,
        string filePath,
        Func<VirtualFileChangesSubscription, Task> onFileModifiedHandler,
        FileMonitorService rawSubscriptionService
    )
    {
        _fileMonitorService = rawSubscriptionService;
        this.SpaceName = spaceName;
        this.FilePath = filePath;
        this.PhyId = phyId;
        this.OnFileModifiedHandler = onFileModifiedHandler;
        // A fresh Id per subscription lets RemoveVirtual remove this one even when two subscribers
        // pass the same handler.
        this.Id = Guid.NewGuid();
    }

    /// <summary>
    /// Имя проекта
    /// </summary>
    public string SpaceName { get; }

    /// <summary>
    /// Путь к файлу (с учетом корневой папки проекта)
    /// </summary>
    public string FilePath { get; }

    public CompositeTriggerSourceId PhyId { get; }

    /// <summary>
    /// Обработчик подписки
    /// </summary>
    public Func<VirtualFileChangesSubscription, Task> OnFileModifiedHandler { get; }

    public Guid Id { get; }

    /// <summary>
    /// Blocks until the release finishes; if this was the last subscriber, the shared watch is
    /// dropped too.
    /// </summary>
    public void Dispose()
    {
        _fileMonitorService.Release(this);
    }

    public async ValueTask DisposeAsync()
    {
        await _fileMonitorService.ReleaseAsync(this).ConfigureAwait(false);
    }
}
