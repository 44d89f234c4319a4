using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.BusinessLogic.Services.FileMonitorService;

/// <summary>
/// Подписка на указанный физический файл в проекте
/// </summary>
public class PhyFileChangesSubscription : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Ссылка на сервис подписок
    /// </summary>
    private FileMonitorService _fileMonitorService;

    /// <summary>
    /// Список подключенных слушателей событий
    /// </summary>
    private List<VirtualFileChangesSubscription> _subscriptions;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="phyId">Идентификатор подписки</param>
    /// <param name="phySubscriptionId"></param>
    /// <param name="spaceName">Имя проекта</param>
    /// <param name="filePath">Путь к подписываемому файлу</param>
    /// <param name="fileSystemListenerConfiguration"></param>
    /// <param name="rawSubscriptionService">Ссылка на сервиса подписок</param>
    public PhyFileChangesSubscription
    (
        CompositeTriggerSourceId phyId,
        string phySubscriptionId,
        string spaceName,
        string filePath,
        FileSystemListenerConfiguration fileSystemListenerConfiguration,
        FileMonitorService rawSubscriptionService
    )
    {
        _fileMonitorService = rawSubscriptionService;
        this.PhyId = phyId;
        this.SpaceName = spaceName;
        this.FilePath = filePath;
        this.PhySubscriptionId = phySubscriptionId;
        this.Configuration = fileSystemListenerConfiguration;
        _subscriptions = new List<VirtualFileChangesSubscription>();
    }

    /// <summary>
    /// Идентификатор подписки
    /// </summary>
    public CompositeTriggerSourceId PhyId { get; }

    /// <summary>
    /// Имя проекта
    /// </summary>
    public string SpaceName { get; }

    /// <summary>
    /// Путь к файлу (с учетом корневой папки проекта)
    /// </summary>
    public string FilePath { get; }

    public string PhySubscriptionId { get; }

    public FileSystemListenerConfiguration Configuration { get; }

    /// <summary>
    /// Добавить обработчик события от виртуальной подписки
    /// </summary>
    /// <param name="onFileModifiedHandler"></param>
    /// <returns></returns>
    public VirtualFileChangesSubscription AddVirtual(Func<VirtualFileChangesSubscription, Task> onFileModifiedHandler)
    {
        if (onFileModifiedHandler == null)
        {
            throw new ArgumentNullException(nameof(onFileModifiedHandler));
        }

        var result = new VirtualFileChangesSubscription(PhyId, SpaceName, FilePath, onFileModifiedHandler,
            _fileMonitorService);
        _subscriptions.Add(result);
        return result;
    }

    /// <summary>
    /// Handlers run one after another in the order they subscribed; an exception from one handler
    /// is swallowed, so the others still run.
    /// </summary>
    public async Task NotifySubscriptionsAsync()
    {
        // The list is read without the gate, so a subscribe or release during a notification can
        // change it while the loop runs, so the loop walks a copy.
        foreach (var subscription in _subscriptions.ToArray())
        {
            try
            {
                await subscription.OnFileModifiedHandler(subscription);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Zero means no subscriber is left; ReleaseAsync then drops the whole watch.
    /// </summary>
    public int RefCount => _subscriptions.Count;

    public void RemoveVirtual(VirtualFileChangesSubscription virtualFileChangesSubscription)
    {
        if (virtualFileChangesSubscription == null)
        {
            throw new ArgumentNullException(nameof(virtualFileChangesSubscription));
        }

        // Matches by Id, so a subscription that is not in the list is ignored.
        _subscriptions.RemoveAll(x => x.Id == virtualFileChangesSubscription.Id);
    }

    /// <summary>
    /// Disposing drops the watch for every subscriber at once, not just one reference.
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
