/*
 * Records a one-time migration as done by adding a resolved marker string to the global
 * configuration's Migrations collection and saving the configuration, and IsCompleted looks for
 * that same marker. MarkCompleted checks first without locking, then again after taking a
 * process-wide semaphore, so concurrent callers in this process add and save the marker at most
 * once.
 */
using Morph;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.MorphServer;
using System.Threading.Tasks;
#nullable enable

public sealed class AutoSignInMigration : IAutoSignInMigrationRepository
{
    private static readonly System.Threading.SemaphoreSlim _gate = new System.Threading.SemaphoreSlim(1, 1);
    private static readonly IAutoSignInMigrationRepository _instance = new AutoSignInMigration();
    public static IAutoSignInMigrationRepository GetInstance() => _instance;
    public async Task MarkCompleted(bool b)
    {
        if (IsCompleted())
        {
            Loggers.App.Information(ResourceStrings.ResolveString(548412336));
            return;
        }

        await _gate.WaitAsync();
        try
        {
            // This second check is needed because another caller may have added the marker while
            // this one waited on the gate.
            if (IsCompleted())
            {
                Loggers.App.Information(ResourceStrings.ResolveString(548412336));
                return;
            }

            Loggers.App.Information(ResourceStrings.ResolveString(548412270), b ? ResourceStrings.ResolveString(548504922) : ResourceStrings.ResolveString(548412198));

            Global.Configuration.Migrations.Add(ResourceStrings.ResolveString(548412125));
            Global.SaveConfiguration();
        }
        finally
        {
            _gate.Release();
        }
    }

    public bool IsCompleted()
    {
        return Global.Configuration.Migrations.Contains(ResourceStrings.ResolveString(548412125));
    }
}
#nullable restore
