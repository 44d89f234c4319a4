/*
 * Supplies the F# closures behind task-group operations on SpaceTaskGroups and on the jobs
 * assigned to groups. Groups go out to XML as Group elements with an OrderNo and a Name, and are
 * read back as (order, name) pairs. Predicates match group names and a job's optional Group. The
 * SpaceTaskGroups-to-SpaceTaskGroups closures check whether a group exists, then rename, remove or
 * move it. SurvivorFilter and MergedGroupSequence share one dictionary: the filter marks known
 * names true and passes unknown ones on, and the sequence yields the marked preserved names
 * followed by the new ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;

namespace App.Connectors
{
  internal static class TaskGroupFunctions
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int SharedMarker;

    /// <summary>
    /// Runs once, triggered by the first access to any member of this class rather than at program
    /// start.
    /// </summary>
    static TaskGroupFunctions()
    {
      SpaceTaskGroups.version = 1;
      SpaceTaskGroups.InitStage = 2;
    }

    /// <summary>
    /// Turns one group and its zero-based position into XML. As an OptimizedClosures two-argument
    /// function, it receives both arguments in a single Invoke call.
    /// </summary>
    [Serializable]
    internal sealed class GroupXmlBuilder : OptimizedClosures.FSharpFunc<int, JobGroupName, XElement>
    {
      internal static readonly GroupXmlBuilder Instance = new GroupXmlBuilder();

      internal GroupXmlBuilder()
      {
      }

      public override XElement Invoke(int idx, JobGroupName groupName)
      {
        string name = groupName._name;
        // The value passed for OrderNo is idx + 1, so index 0 is written as 1 and index 2 as 3.
        // GroupXmlParser reads it back as written, without converting it to zero-based.
        XElement element = Helper.xaddattr<int>("OrderNo", idx + 1, new XElement(XName.Get("Group")));
        element.Add(new XElement(XName.Get("Name"), name));
        return element;
      }
    }

    /// <summary>
    /// Predicate that is true for a name equal to the captured groupName. GroupEqualityCheck,
    /// GroupEqualityProbe and PreviousGroupMatcher run the same test on their own captured name.
    /// </summary>
    [Serializable]
    internal sealed class GroupEqualityTest : FSharpFunc<JobGroupName, bool>
    {
      public JobGroupName groupName;

      internal GroupEqualityTest(JobGroupName groupName)
      {
        this.groupName = groupName;
      }

      public override bool Invoke(JobGroupName x)
      {
        // Calls the Equals overload that takes an IEqualityComparer, passing F#'s generic equality
        // comparer.
        return x.Equals(groupName, LanguagePrimitives.GenericEqualityComparer);
      }
    }

    [Serializable]
    internal sealed class GroupEqualityCheck : FSharpFunc<JobGroupName, bool>
    {
      public JobGroupName groupName;

      internal GroupEqualityCheck(JobGroupName groupName)
      {
        this.groupName = groupName;
      }

      public override bool Invoke(JobGroupName x)
      {
        return x.Equals(groupName, LanguagePrimitives.GenericEqualityComparer);
      }
    }

    [Serializable]
    internal sealed class GroupEqualityProbe : FSharpFunc<JobGroupName, bool>
    {
      public JobGroupName groupName;

      internal GroupEqualityProbe(JobGroupName groupName)
      {
        this.groupName = groupName;
      }

      public override bool Invoke(JobGroupName x)
      {
        return x.Equals(groupName, LanguagePrimitives.GenericEqualityComparer);
      }
    }

    [Serializable]
    internal sealed class GroupInequalityTest : FSharpFunc<JobGroupName, bool>
    {
      public JobGroupName groupName;

      internal GroupInequalityTest(JobGroupName groupName)
      {
        this.groupName = groupName;
      }

      /// <summary>
      /// The captured name is the receiver here, and the result is negated, so this is true for
      /// every name that differs from groupName.
      /// </summary>
      public override bool Invoke(JobGroupName y)
      {
        return !groupName.Equals(y, LanguagePrimitives.GenericEqualityComparer);
      }
    }

    [Serializable]
    internal sealed class PreviousGroupMatcher : FSharpFunc<JobGroupName, bool>
    {
      public JobGroupName prevGroupName;

      internal PreviousGroupMatcher(JobGroupName prevGroupName)
      {
        this.prevGroupName = prevGroupName;
      }

      public override bool Invoke(JobGroupName x)
      {
        return x.Equals(prevGroupName, LanguagePrimitives.GenericEqualityComparer);
      }
    }

    /// <summary>
    /// Takes the name out of an (order, name) pair of the shape GroupXmlParser produces.
    /// TupleOrderSelector takes the order instead.
    /// </summary>
    [Serializable]
    internal sealed class TupleGroupSelector : FSharpFunc<Tuple<int, JobGroupName>, JobGroupName>
    {
      internal static readonly TupleGroupSelector Instance = new TupleGroupSelector();

      internal TupleGroupSelector()
      {
      }

      public override JobGroupName Invoke(Tuple<int, JobGroupName> tupledArg)
      {
        return tupledArg.Item2;
      }
    }

    [Serializable]
    internal sealed class TupleOrderSelector : FSharpFunc<Tuple<int, JobGroupName>, int>
    {
      internal static readonly TupleOrderSelector Instance = new TupleOrderSelector();

      internal TupleOrderSelector()
      {
      }

      public override int Invoke(Tuple<int, JobGroupName> tupledArg)
      {
        return tupledArg.Item1;
      }
    }

    [Serializable]
    internal sealed class GroupXmlParser : FSharpFunc<XElement, Tuple<int, JobGroupName>>
    {
      internal static readonly GroupXmlParser Instance = new GroupXmlParser();

      internal GroupXmlParser()
      {
      }

      public override Tuple<int, JobGroupName> Invoke(XElement xitem)
      {
        // int.Parse throws FormatException or OverflowException when the OrderNo text is not an
        // in-range int.
        return new Tuple<int, JobGroupName>(int.Parse(Helper.xattr(xitem, "OrderNo")), JobGroupName.NewFromString(Helper.xstr(xitem, "Name")));
      }
    }

    [Serializable]
    internal sealed class OptionIdentity : FSharpFunc<FSharpOption<JobGroupName>, FSharpOption<JobGroupName>>
    {
      internal static readonly OptionIdentity Instance = new OptionIdentity();

      internal OptionIdentity()
      {
      }

      /// <summary>
      /// Returns the option as given. None, which F# represents as null, comes back as null.
      /// </summary>
      public override FSharpOption<JobGroupName> Invoke(FSharpOption<JobGroupName> x)
      {
        return x;
      }
    }

    [Serializable]
    internal sealed class JobGroupSelector : FSharpFunc<ServerJob, FSharpOption<JobGroupName>>
    {
      internal static readonly JobGroupSelector Instance = new JobGroupSelector();

      internal JobGroupSelector()
      {
      }

      /// <summary>
      /// A job with no group yields None, which is null in .NET.
      /// </summary>
      public override FSharpOption<JobGroupName> Invoke(ServerJob x)
      {
        return x.Group;
      }
    }

    [Serializable]
    internal sealed class OptionPassThrough : FSharpFunc<FSharpOption<JobGroupName>, FSharpOption<JobGroupName>>
    {
      internal static readonly OptionPassThrough Instance = new OptionPassThrough();

      internal OptionPassThrough()
      {
      }

      public override FSharpOption<JobGroupName> Invoke(FSharpOption<JobGroupName> x)
      {
        return x;
      }
    }

    /// <summary>
    /// Splits names into known and new against the survived dictionary, changing that dictionary as
    /// a side effect.
    /// </summary>
    [Serializable]
    internal sealed class SurvivorFilter : FSharpFunc<JobGroupName, FSharpOption<JobGroupName>>
    {
      public Dictionary<JobGroupName, bool> survived;

      internal SurvivorFilter(Dictionary<JobGroupName, bool> survived)
      {
        this.survived = survived;
      }

      public override FSharpOption<JobGroupName> Invoke(JobGroupName x)
      {
        // Example with keys {A, B}: input A sets survived[A] = true and returns None, so A is
        // dropped here. Input C is not a key and comes back as Some C. Only existing keys are
        // written, so the dictionary never gains entries here.
        if (survived.ContainsKey(x))
        {
          survived[x] = true;
          return null;
        }

        return FSharpOption<JobGroupName>.Some(x);
      }
    }

    [Serializable]
    internal sealed class MergedGroupSequence : GeneratedSequenceBase<JobGroupName>
    {
      public JobGroupName[] preservedList;
      public Dictionary<JobGroupName, bool> survived;
      public JobGroupName[] newGroups;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<JobGroupName> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<JobGroupName> enum0;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public JobGroupName current;

      public MergedGroupSequence(JobGroupName[] preservedList, Dictionary<JobGroupName, bool> survived, JobGroupName[] newGroups, IEnumerator<JobGroupName> @enum, IEnumerator<JobGroupName> enum0, int pc, JobGroupName current)
      {
        this.preservedList = preservedList;
        this.survived = survived;
        this.newGroups = newGroups;
        this.@enum = @enum;
        this.enum0 = enum0;
        this.State = pc;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 with the next name in current, or 0 once both phases are done. Example:
      /// preservedList [A, B, C], survived {A: true, B: false, C: true} and newGroups [D] yield A,
      /// C, D.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<JobGroupName> next)
      {
        if (State == 0)
        {
          @enum = ((IEnumerable<JobGroupName>)preservedList).GetEnumerator();
          State = 1;
        }

        if (State == 1 || State == 2)
        {
          while (@enum.MoveNext())
          {
            JobGroupName group = @enum.Current;
            // The indexer throws KeyNotFoundException for a preserved name that is not a key in
            // survived. Entries still false are skipped.
            if (survived[group])
            {
              State = 2;
              current = group;
              return 1;
            }
          }

          // The first enumerator is disposed and cleared before the second is created, so at most
          // one is live for Close to release.
          State = 5;
          LanguagePrimitives.IntrinsicFunctions.Dispose(@enum);
          @enum = null;
          enum0 = ((IEnumerable<JobGroupName>)newGroups).GetEnumerator();
          State = 3;
        }

        if (State == 3 || State == 4)
        {
          if (enum0.MoveNext())
          {
            State = 4;
            current = enum0.Current;
            return 1;
          }

          State = 5;
          LanguagePrimitives.IntrinsicFunctions.Dispose(enum0);
          enum0 = null;
          State = 5;
        }

        // current is cleared at the end, so LastGenerated reads null once the sequence is
        // exhausted.
        current = null;
        return 0;
      }

      /// <summary>
      /// Disposes whichever enumerator the current state holds. State is set to 5 before each
      /// Dispose, so a throwing Dispose still ends the loop. Its exception is kept, unwrapped from
      /// RuntimeWrappedException if needed, and rethrown afterwards.
      /// </summary>
      public override void Close()
      {
        Exception ex = null;
        while (State != 5)
        {
          try
          {
            switch (State)
            {
              case 0:
              case 5:
                break;
              case 1:
              case 2:
                State = 5;
                LanguagePrimitives.IntrinsicFunctions.Dispose(@enum);
                break;
              default:
                State = 5;
                LanguagePrimitives.IntrinsicFunctions.Dispose(enum0);
                break;
            }

            State = 5;
            current = null;
          }
          catch (Exception caught)
          {
            object arg = ((!(caught is RuntimeWrappedException wrappedException)) ? caught : wrappedException.WrappedException);
            Exception ex2 = (Exception)arg;
            ex = ex2;
          }
        }

        if (ex != null)
        {
          throw ex;
        }
      }

      /// <summary>
      /// True only in states 1 to 4, where an enumerator may still need disposing.
      /// </summary>
      public override bool CheckClose
      {
        get
        {
          switch (State)
          {
            case 0:
            case 5:
              return false;
            default:
              return true;
          }
        }
      }

      public override JobGroupName LastGenerated
      {
        get { return current; }
      }

      /// <summary>
      /// Each new enumeration starts at state 0 over the same arrays and the same survived
      /// dictionary. It therefore sees whatever marks the dictionary holds when it runs.
      /// </summary>
      public override IEnumerator<JobGroupName> GetFreshEnumerator()
      {
        return new MergedGroupSequence(preservedList, survived, newGroups, null, null, 0, null);
      }
    }

    [Serializable]
    internal sealed class RenameGroupFunc : FSharpFunc<SpaceTaskGroups, SpaceTaskGroups>
    {
      public JobGroupName previousName;
      public JobGroupName newName;

      internal RenameGroupFunc(JobGroupName previousName, JobGroupName newName)
      {
        this.previousName = previousName;
        this.newName = newName;
      }

      /// <summary>
      /// newName is checked first, so renaming onto any name already present throws. This includes
      /// newName equal to previousName when that name exists.
      /// </summary>
      public override SpaceTaskGroups Invoke(SpaceTaskGroups taskGroups)
      {
        if (taskGroups.Exists(newName))
        {
          throw new TaskGroupWithTheSameNameAlreadyExistsException();
        }

        return taskGroups.Rename(previousName, newName);
      }
    }

    [Serializable]
    internal sealed class JobInPreviousGroup : FSharpFunc<ServerJob, bool>
    {
      public JobGroupName previousName;

      internal JobInPreviousGroup(JobGroupName previousName)
      {
        this.previousName = previousName;
      }

      public override bool Invoke(ServerJob j)
      {
        // Compares the job's optional Group with Some previousName using F# generic equality. A
        // job whose Group is None never matches.
        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(j.Group, FSharpOption<JobGroupName>.Some(previousName));
      }
    }

    [Serializable]
    internal sealed class RemoveGroupFunc : FSharpFunc<SpaceTaskGroups, SpaceTaskGroups>
    {
      public JobGroupName group;
      public FSharpRef<bool> hasGroup;

      internal RemoveGroupFunc(JobGroupName group, FSharpRef<bool> hasGroup)
      {
        this.group = group;
        this.hasGroup = hasGroup;
      }

      /// <summary>
      /// hasGroup is a ref cell shared with whoever built this closure. It receives whether the
      /// group existed in the incoming value, and Remove is called either way. Callers read
      /// hasGroup after the call to learn whether the group was present.
      /// </summary>
      public override SpaceTaskGroups Invoke(SpaceTaskGroups taskGroups)
      {
        hasGroup.contents = taskGroups.Exists(group);
        return taskGroups.Remove(group);
      }
    }

    [Serializable]
    internal sealed class JobInGroup : FSharpFunc<ServerJob, bool>
    {
      public JobGroupName group;

      internal JobInGroup(JobGroupName group)
      {
        this.group = group;
      }

      public override bool Invoke(ServerJob j)
      {
        // Same test as JobInPreviousGroup, applied to the captured group.
        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(j.Group, FSharpOption<JobGroupName>.Some(group));
      }
    }

    [Serializable]
    internal sealed class MoveGroupUpFunc : FSharpFunc<SpaceTaskGroups, SpaceTaskGroups>
    {
      public JobGroupName group;

      internal MoveGroupUpFunc(JobGroupName group)
      {
        this.group = group;
      }

      /// <summary>
      /// A group that is not present throws TaskGroupNotFoundException before MoveUp runs.
      /// </summary>
      public override SpaceTaskGroups Invoke(SpaceTaskGroups taskGroups)
      {
        if (!taskGroups.Exists(group))
        {
          throw new TaskGroupNotFoundException();
        }

        return taskGroups.MoveUp(group);
      }
    }

    [Serializable]
    internal sealed class MoveGroupDownFunc : FSharpFunc<SpaceTaskGroups, SpaceTaskGroups>
    {
      public JobGroupName group;

      internal MoveGroupDownFunc(JobGroupName group)
      {
        this.group = group;
      }

      /// <summary>
      /// Same existence check as MoveGroupUpFunc, so on this path MoveDown only receives a group
      /// that exists.
      /// </summary>
      public override SpaceTaskGroups Invoke(SpaceTaskGroups taskGroups)
      {
        if (!taskGroups.Exists(group))
        {
          throw new TaskGroupNotFoundException();
        }

        return taskGroups.MoveDown(group);
      }
    }
  }
}
