/*
 * Kinds of key groups and tables in a merge: left-table groups, right-table groups, result-table
 * groups, then the tables before and after merging. Each Description is the label text; the Left
 * members have no placeholder, while most Right members and RightTable embed a {0} slot in their
 * label.
 */
using System.ComponentModel;

enum ConnectorKind
{
	[Description("Matched duplicate keys")]
	LeftDuplicateKeys,
	[Description("Matched unique keys")]
	LeftUniqueKeys,
	[Description("Not matched keys")]
	LeftNotMatchedKeys,
	[Description("Matched duplicate keys in {0}")]
	RightDuplicateKeys,
	[Description("Matched unique keys in {0}")]
	RightUniqueKeys,
	[Description("Not matched keys in {0}")]
	RightNotMatchedKeys,
	[Description("Matched but ignored keys in {0}")]
	RightMatchedIgnoredKeys,
	[Description("Matched duplicate duplicates")]
	LeftDuplicateDuplicates,
	/// <summary>
	/// Same label text as LeftDuplicateDuplicates, so the Description alone cannot tell these two
	/// members apart.
	/// </summary>
	[Description("Matched duplicate duplicates")]
	RightDuplicateDuplicates,
	[Description("Matched duplicate keys in result table")]
	ResultLeftDuplicateKeys,
	[Description("Matched unique keys in result table")]
	ResultLeftUniqueKeys,
	[Description("Matched duplicate keys from {0} in result table")]
	ResultRightDuplicateKeys,
	[Description("Matched unique keys from {0} in result table")]
	ResultRightUniqueKeys,
	[Description("Not matched in left table")]
	ResultNotMatchedInLeft,
	[Description("Not matched in right table")]
	ResultNotMatchedInRight,
	[Description("This table before merge")]
	LeftTable,
	[Description("{0} (not changed)")]
	RightTable,
	[Description("This table after merge")]
	ResultTable
}
