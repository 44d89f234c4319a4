/*
 * A web task parameter whose value is an optional date and time.
 */
using Morph.WebHook.ApiModels.Extensions;
using System;

namespace Morph.WebHook.ApiModels.WebTask
{
	public class DatePickerDto : WebTaskParameterDto<DateTime?>
	{
	}
}
