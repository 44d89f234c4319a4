/*
 * Reads group ids from a persisted session XML element and can turn an id back into text.
 * GroupIdSequence walks the GI children of the element's G child lazily, parsing each text value
 * with UserGroupId.FromString. GroupIdToStringConverter reverses this by printing an id's _id
 * field. The sequence is a state machine: GenerateNext, Close and CheckClose all share
 * ProgramCounter and the open enumerator, and GetFreshEnumerator gives each enumeration its own
 * copy starting at state 0.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
namespace App.Connectors;

internal static class SessionPersistence
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int CachedVersion;

    static SessionPersistence()
    {
        UserSessionPersistedData.version = 1;
        UserSessionPersistedData.InitStage = 7;
    }

    /// <summary>Group Ids.</summary>
    [Serializable]
    internal sealed class GroupIdToStringConverter : FSharpFunc<UserGroupId, string>
    {
        [DebuggerNonUserCode]
        internal GroupIdToStringConverter()
        {
        }

        public override string Invoke(UserGroupId x)
        => x._id.ToString();

        internal static readonly GroupIdToStringConverter Instance = new GroupIdToStringConverter();
    }

    [Serializable]
    internal sealed class GroupIdSequence : GeneratedSequenceBase<UserGroupId>
    {
      public XElement data;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<XElement> @enum;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int ProgramCounter;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public UserGroupId current;

      public GroupIdSequence(XElement data, IEnumerator<XElement> @enum, int pc, UserGroupId current) {
        this.data = data;
        this.@enum = @enum;
        this.ProgramCounter = pc;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 with current set to the next parsed id, or 0 when the GI elements run out; for
      /// example, two GI children give 1, 1, then 0, ending at state 3.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<UserGroupId> next) {
        if (ProgramCounter == 3) {
          current = null;
          return 0;
        }
        if (ProgramCounter != 1) {
          if (ProgramCounter != 2) {
            // If data has no G child, Element returns null and this line throws.
            @enum = data.Element("G").Elements("GI").GetEnumerator();
            ProgramCounter = 1;
          }
          if (@enum.MoveNext()) {
            XElement element = @enum.Current;
            ProgramCounter = 2;
            current = UserGroupId.FromString(element.Value);
            return 1;
          }
        }
        ProgramCounter = 3;
        @enum?.Dispose();
        @enum = null;
        ProgramCounter = 3;
        current = null;
        return 0;
      }

      /// <summary>
      /// Loops until state 3 so that a dispose failure is kept and rethrown only after the state is
      /// reset; the enumerator is disposed only if enumeration had started.
      /// </summary>
      public override void Close() {
        Exception error = null;
        while (ProgramCounter != 3) {
          try {
            if (ProgramCounter != 0) {
              ProgramCounter = 3;
              @enum?.Dispose();
            }
            ProgramCounter = 3;
            current = null;
          } catch (Exception ex) {
            error = ex;
          }
        }
        if (error != null) {
          throw error;
        }
      }

      public override bool CheckClose => ProgramCounter != 0 && ProgramCounter != 3;

      [DebuggerNonUserCode]
      public override UserGroupId LastGenerated => current;

      [DebuggerNonUserCode]
      public override IEnumerator<UserGroupId> GetFreshEnumerator() {
        // Shares data but starts at state 0 with no enumerator, so each enumeration reads the XML
        // anew.
        return new GroupIdSequence(data, null, 0, null);
      }
    }
}
