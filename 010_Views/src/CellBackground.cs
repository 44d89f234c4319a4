/*
 * Three gray cell shades, each with a readable label in Description.
 */
using System.ComponentModel;

enum CellBackground
{
	[Description("Very light gray")]
	VeryLightGray,
	[Description("Light gray")]
	LightGray,
	[Description("Gray")]
	Gray
}
