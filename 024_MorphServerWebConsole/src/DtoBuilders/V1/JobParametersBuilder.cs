/*
 * Turns a job's parameters into typed DTOs, using the project's parameters to fill in each entry's
 * type and note. Build lists each job parameter as a text entry, then the first lambda passed to
 * Match updates entries that match a project parameter by name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.Dto.V1.Jobs;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class JobParametersBuilder
	{
		public static ParameterTypeDto Detect(ParameterBase p)
		{
			// A null parameter counts as text, and any subtype not listed below throws.
			if (p == null)
				return ParameterTypeDto.Text;
			switch (p)
			{
				case TextParameter _: return ParameterTypeDto.Text;
				case DateParameter _: return ParameterTypeDto.Date;
				case FolderPathParameter _: return ParameterTypeDto.FolderPath;
				case FilePathParameter _: return ParameterTypeDto.FilePath;
				case CalculatedParameter _: return ParameterTypeDto.Calculated;
			}
			throw new ArgumentOutOfRangeException(nameof(p));
		}
		public static List<TaskTypedParameterDto> Build(JobParameterCollection jobParameterCollection, FSharpOption<ParameterCollection> projectParameterCollection)
		{
			if (jobParameterCollection == null)
				throw new ArgumentNullException(nameof(jobParameterCollection));
			// Each entry starts with only a name and value, typed as text.
			var result = jobParameterCollection.Select(x => TaskTypedParameterDto.NewText(x.Name, x.Value)).ToList();
			return projectParameterCollection.Match(projectParameters =>
			{
				foreach (var r in result)
				{
					var parameter = projectParameters.FindByName(r.Name);
					// A job parameter with no same-named project parameter stays text with no
					// note.
					if (parameter != null)
					{
						r.Note = parameter.Note;
						r.ParameterType = Detect(parameter);
					}
				}
				// The same list object is returned from both lambdas, so entries are updated in
				// place.
				return result;
			},() => result);
		}
	}
}
