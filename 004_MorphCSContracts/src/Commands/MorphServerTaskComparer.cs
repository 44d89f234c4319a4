using System;
using System.Collections;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Equality comparer for MorphServerTask.
	/// </summary>
	public class MorphServerTaskComparer : IEqualityComparer<MorphServerTask>, IEqualityComparer
	{
		#region constructor

		public MorphServerTaskComparer()
		{ }

		#endregion

		#region methods

		/// <summary>
		/// Implementation of Equals method
		/// </summary>
		public bool Equals(MorphServerTask x, MorphServerTask y)
		{
			// Two nulls are not equal here, so a null key never matches itself; otherwise equality
			// is delegated to MorphServerTask.Equals.
			return x != null && y != null && x.Equals(y);
		}

		/// <summary>
		/// Implementation of GetHashCode
		/// </summary>
		public int GetHashCode(MorphServerTask obj)
		{
			// Throws on null, so a null task cannot be used as a dictionary or set key. The hash is taken
			// from the field Equals compares for the task's type, so equal tasks hash alike.
			if (obj.Type == MorphServerTaskType.List) return HashCode.Combine(obj.Type, obj.Id);
			if (obj.Type == MorphServerTaskType.Parameter) return HashCode.Combine(obj.Type, obj.ParameterName);
			return HashCode.Combine(obj.Type, obj.ColumnName);
		}

		/// <summary>
		/// Implementation of Equals method for nongeneric IEqualityComparer
		/// </summary>
		bool IEqualityComparer.Equals(object a, object b)
		{
			// A non-task argument becomes null through the cast and so compares unequal.
			return this.Equals(a as MorphServerTask, b as MorphServerTask);
		}

		/// <summary>
		/// Implementation of GetHashCode method for nongeneric IEqualityComparer
		/// </summary>
		int IEqualityComparer.GetHashCode(object a)
		{
			// Throws on null, matching the generic overload.
			return a is MorphServerTask task ? this.GetHashCode(task) : a.GetHashCode();
		}
		#endregion
	}

}
