using System.Xml.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// A job the desktop scheduler (<see cref="Scheduler{TJob}"/>) starts at its scheduled time.
    /// </summary>
    public interface ISchedulable<TJob>
    {
        ScheduledTime ScheduledTime { get; }

        bool IsDisabled { get; }

        bool IsRunning { get; }

        /// <summary>
        /// Sets the scheduled time to the next one its schedule gives after now.
        /// </summary>
        void Reschedule();
    }

    /// <summary>
    /// The space a collection of schedulable jobs belongs to.
    /// </summary>
    public interface ISchedulableItemCollection
    {
        string SpaceName { get; }

        string SpaceNameNormalized { get; }
    }

    /// <summary>
    /// The jobs of one space that a <see cref="Scheduler{TJob}"/> watches.
    /// </summary>
    public interface ISchedulableItemCollection<TJob> : ISchedulableItemCollection
    {
        ISchedulable<TJob>[] Items { get; }
    }

    /// <summary>
    /// A job a <see cref="TasksRepository{TJob}"/> keeps as one XML file.
    /// </summary>
    public interface IXmlPersistedJob : IJob
    {
        XDocument ToXml();

        void LoadXml(XDocument doc);
    }
}
