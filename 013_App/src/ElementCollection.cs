using System.Collections.Generic;
using Morph.CSContracts;
using Morph.Scheduler;

/// <summary>
/// Represents list class with XML persistence support.
/// </summary>
internal sealed class ElementCollection<T0> : XmlPersistableCollection<T0> where T0 : CommandBase, new()
{
	/// <summary>
	/// Creates an empty collection.
	/// </summary>
	public ElementCollection()
	{
	}
	/// <summary>
	/// Creates a collection that holds the given elements.
	/// </summary>
	public ElementCollection(IEnumerable<T0> elements)
	{
		// Copies the elements one by one through Add, so a collection created from a sequence
		// behaves the same as one filled by hand.
		using(IEnumerator<T0> enumerator = elements.GetEnumerator())
		{
			while(enumerator.MoveNext())
			{
				Add(enumerator.Current);
			}
		}
	}
	/// <summary>
	/// Schedules every element in the given tasks repository.
	/// </summary>
	public void ScheduleAll(TasksRepository<ScheduledJob> repository)
	{
		using(IEnumerator<T0> enumerator = GetEnumerator())
		{
			while(enumerator.MoveNext())
			{
				// Schedules the elements in collection order on the same repository; if one
				// element's Schedule throws, the elements after it are not scheduled.
				enumerator.Current.Schedule(repository);
			}
		}
	}
	/// <summary>
	/// Gets a value indicating the name of the XML element for an individual element.
	/// </summary>
	protected override string ElementName
	{
		get
		{
			// Every element is written under this element name, whatever command type fills the
			// collection.
			return "Column";
		}
	}
}
