using Morph.FSContracts;

internal sealed partial class DatasetJobContext
{
    /// <summary>
    /// The job whose run result holds the dataset (the source of the command's job parameters).
    /// </summary>
    public ScheduledJob GetSourceJob() => m_job;

    private void SetJob(ScheduledJob job) => m_job = job;

    public CommandBase GetCommand() => m_command;

    private void SetCommand(CommandBase command) => m_command = command;

    public Dataset GetDataset() => m_dataset;

    private void SetDataset(Dataset dataset) => m_dataset = dataset;

    /// <summary>
    /// The row of the dataset the command was raised on.
    /// </summary>
    public int GetRowIndex() => m_index;

    private void SetIndex(int index) => m_index = index;
}
