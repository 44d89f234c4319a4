using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using System;


namespace Morph.DataDrivers.WebRequests
{

	/// <summary>
	/// Defines some extensions for typified text
	/// </summary>
	public static class TypifiedTextExt
	{

		/// <summary>
		/// Builds cached property for the given texified text
		/// </summary>
		/// <param name="typifiedText">Typified text</param>
		/// <param name="parameters">Parameters</param>
		/// <param name="inputDataset">Input dataset</param>
		/// <param name="substituteTextParamters">If true, parameters substution must be processed for text value</param>
		/// <param name="ignoreMissingParams">If true, missing parameters in texts will be left as is</param>
		public static CachedProperty ToCachedProperty(this TypifiedText typifiedText, ParameterCollection parameters, Dataset inputDataset, bool substituteTextParamters = false, bool ignoreMissingParams = false)
		{

			// Each type gives a different cached property: fixed text, a parameter resolved once,
			// or a reference to a column that is read per row.
			switch(typifiedText.Type)
			{

				case TypifiedTextType.Text:

					string txt = typifiedText.Value;
					if(substituteTextParamters)
					{
						// Substitution runs once here, so every row gets the same text; with
						// ignoreMissingParams set, unknown parameters stay in the text unchanged.
						txt = parameters.InsertInText(txt, ignoreMissingParams, null);
					}
					
					return CachedProperty.NewText(txt);

				case TypifiedTextType.Parameter:
					return CachedProperty.NewParameter(typifiedText.GetTextValue(parameters), typifiedText.Value);

				case TypifiedTextType.Column:
					
					// Only column references need the input dataset; text and parameter values are
					// built without it, so it may be null for them.
					if(inputDataset == null)
					{
						throw new Exception("Can't search for column because input dataset is missing");
					}
					return CachedProperty.BuildColumnRef(inputDataset, typifiedText.Value);
			}

			// Reached for any type not handled above.
			throw new NotImplementedException();


		}

		/// <summary>
		/// Builds cached property for the given texified text
		/// </summary>
		/// <param name="typifiedPath">Typified path</param>
		/// <param name="parameters">Parameters</param>
		/// <param name="inputDataset">Input dataset</param>
		/// <param name="project">Project</param>
		public static CachedProperty ToCachedProperty(this TypifiedPath typifiedPath, ParameterCollection parameters, Dataset inputDataset, Project project)
		{
			switch(typifiedPath.Type)
			{
				// Plain paths are used as written; only parameter paths are resolved to an
				// absolute path against the project.
				case TypifiedPathType.Path:
					return CachedProperty.NewText(typifiedPath.Value);
				case TypifiedPathType.Parameter:
					return CachedProperty.NewParameter(typifiedPath.GetAbsolutePathValue(project, parameters), typifiedPath.Value);
			}

			throw new NotImplementedException();


		}

	}


}
