using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Base class for all shared memory commands
	/// </summary>
	public abstract class SharedMemoryCommandBase : IActionCommand
	{
		/// <summary>Gets a string description of this profile for user interface purposes.</summary>
		/// <returns>A string.</returns>
		public abstract string GetDescription();

		/// <summary>
		/// Each command implements this to describe itself in generated documentation.
		/// </summary>
		public abstract void GenerateDocumentation(Step step);

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The data.</param>
		public abstract void Read(XElement data);

		/// <summary>Saves the specified name.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public abstract XElement Save(string name);

		public abstract SharedMemoryCommandBase Clone(SharedMemoryAction action);

		/// <summary>
		/// Initializes a new instance of the <see cref="SharedMemoryCommandBase"/> class.
		/// </summary>
		/// <param name="action">The action.</param>
		public SharedMemoryCommandBase(SharedMemoryAction action)
		{
			Action = action;
		}

		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		public SharedMemoryAction Action { get; set; }

		/// <summary>Gets the first input.</summary>
		/// <value>The first input.</value>
		public MetaDataset? FirstInput => Action?.FirstInput;

		/// <summary>Validates the action properties.</summary>
		/// <param name="res">The errors res.</param>
		/// <param name="parameters">The parameters.</param>
		public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
		}

		public virtual void CollectColumnNames(List<string> refColumnNames)
		{
		}

		/// <summary>Collects the parameter names.</summary>
		/// <param name="refParameterNames">The parameter names reference.</param>
		public virtual void CollectParameterNames(List<string> refParameterNames)
		{
		}

		/// <summary>
		/// Resolves the key against parameters and the first input, then rejects it unless it is
		/// usable as a path. For example, "a/b" passes, while " a/b", "/a/b" and "a/b/" each throw.
		/// A whitespace-only key fails the first check rather than the second, since Trim changes
		/// it.
		/// </summary>
		public virtual string GetKeyPathWithValidation(TypifiedText keyParameter, ParameterCollection parameters, MetaDataset? firstInput)
		{
			string keyPath = keyParameter.GetTextValue(parameters, firstInput, false);
			// This check runs first, so a key with padding gets the trim hint instead of a generic
			// message.
			if (keyPath.Trim() != keyPath)
			{
				throw new Exception(
					"The key must not start or end with whitespace. Use trim function to remove superfluous whitespace.");
			}

			if (string.IsNullOrWhiteSpace(keyPath))
			{
				throw new Exception("The final key path must not be empty.");
			}

			if (keyPath.StartsWith("/"))
			{
				throw new Exception(
					"The final key path must not start with \"/\". The backslash is only supported for escaping individual parts of the key path.");
			}

			if (keyPath.EndsWith("/"))
			{
				throw new Exception(
					"The final key path must not end with \"/\". The backslash is only supported for escaping individual parts of the key path.");
			}

			return keyPath;
		}

		/// <summary>
		/// Exposes the typed action to callers that know the command only through IActionCommand.
		/// </summary>
		ActionBase IActionCommand.Action => Action;
	}
}
