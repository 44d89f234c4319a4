/*
 * Finds a writable temporary path and returns the probe's result.
 */
namespace Morph.Agent.Services;

internal interface IWorkerTempPathProbeService
{
    WorkerTempPathProbeResult ProbeWritableTempPath();
}
