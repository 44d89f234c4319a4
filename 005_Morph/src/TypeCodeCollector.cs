using System;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Localization;
using Morph.DataServices.Aux.Utils;

/// <summary>
/// Collects a type code for each visited value: 1 for numbers, 2 for texts.
/// </summary>
internal struct TypeCodeCollector : IQvdVocabVisitor
{
	/// <summary>
	/// A new slot is taken per visited value; visiting more values than the capacity throws an
	/// index exception.
	/// </summary>
	private byte[] _typeCodes;
	private int _position;

	/// <summary>
	/// Creates a collector for <paramref name="capacity"/> values.
	/// </summary>
	/// <param name="capacity"></param>
	internal TypeCodeCollector(int capacity)
	{
		_typeCodes = new byte[capacity];
		_position = 0;
	}




	/// <summary>
	/// When skipping columns, skip the corresponding DualText.
	/// </summary>
	public bool ShouldSkipDualText => true;

	/// <summary>
	/// Returns the collected type codes.
	/// </summary>
	public byte[] GetTypeCodes()
	{
		// Returns the internal array as is, so slots that were never visited keep a zero code.
		return _typeCodes;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void OnDouble(double d)
	{
		_typeCodes[_position] = 1;
		_position++;
	}

	/// <summary>
	/// Called when an int item is found.
	/// </summary>
	/// <param name="i">The int item.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void OnInt(int i)
	{
		_typeCodes[_position] = 1;
		_position++;
	}

	/// <summary>
	/// Called when a text item is found.
	/// </summary>
	/// <param name="s">The string item.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void OnText(string s)
	{
		_typeCodes[_position] = 2;
		_position++;
	}

	/// <summary>
	/// Called when a <see cref="double"/> with its text representation
	/// is found as in Qlik "Dual" type.
	/// </summary>
	/// <param name="d">The double part.</param>
	/// <param name="s">The text part.</param>
	public void OnDualDouble(double d, string s)
	{
		// Dual values count as numbers, code 1, whatever their text part holds.
		_typeCodes[_position] = 1;
		_position++;
	}

	/// <summary>
	/// Called when an <see cref="int"/> with its text representation
	/// is found as in Qlik "Dual" type.
	/// </summary>
	/// <param name="i">The int part.</param>
	/// <param name="s">The text part.</param>
	public void OnDualInt(int i, string s)
	{
		_typeCodes[_position] = 1;
		_position++;
	}

	/// <summary>
	/// Called when an unkown vocab is found.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnUnknown()
	{
		// An unknown vocab aborts collection, so the codes gathered so far cannot be used.
		throw new Exception(Localizer.Localize(StringResolver.Lookup(-1523469724)));
	}

	/// <summary>
	/// Called when tokens are read out of bounds.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnOutOfBounds()
	{
		throw new Exception(Localizer.Localize(StringResolver.Lookup(-1523469756)));
	}
}
