/*
 * Bundles a scheduled job, a command, a dataset and an index; the constructor stores each one
 * through its setter.
 */
using Morph.FSContracts;

internal sealed partial class DatasetJobContext
{
    private ScheduledJob m_job;
    private CommandBase m_command;
    private Dataset m_dataset;
    private int m_index = -1;

    public DatasetJobContext(ScheduledJob job, CommandBase command, Dataset dataset, int index)
    {
        SetJob(job);
        SetCommand(command);
        SetDataset(dataset);
        SetIndex(index);
    }
}
