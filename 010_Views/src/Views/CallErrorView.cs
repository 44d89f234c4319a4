/*
 * Displays one call error and lets the user jump to the place that was called. The three-argument
 * constructor stores the error, project and data folder, and fills the message, parameter list,
 * default-value text and location link text. A click on the location link either raises the
 * launch-action event with a module name and input state, or writes the input state to a file and
 * raises the preview-file event with the project path and an argument string. The parameterless
 * constructor only builds the markup, so the click paths rely on the fields that the
 * three-argument constructor sets.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Views
{
	internal sealed partial class CallErrorView : UserControl
	{
		#region fields

		/// <summary>
		/// The error being shown, read by the constructor and by every click path.
		/// </summary>
		private readonly Morph.CSContracts.Errors.CallError callError;
		private readonly Morph.CSContracts.Project project;

		/// <summary>
		/// Folder where PreviewFileOverride writes input-state files; it stays empty unless the
		/// constructor is given one.
		/// </summary>
		private readonly string programDataFolder = string.Empty;

		#endregion fields

		/// <summary>
		/// Adds to the preview-file delegate chain; Delegate.Combine with a null chain returns the
		/// handler itself, so the first registration needs no special case.
		/// </summary>
		public void AddSavedHandler(ObjectEventHandler<Tuple<string, string>> handler)
		{
			previewFileHandler = (ObjectEventHandler<Tuple<string, string>>)Delegate.Combine(previewFileHandler, handler);
		}

		/// <summary>
		/// Delegate.Remove leaves the chain unchanged if the handler is absent, and yields null
		/// once the last handler is removed.
		/// </summary>
		public void RemoveSavedHandler(ObjectEventHandler<Tuple<string, string>> handler)
		{
			previewFileHandler = (ObjectEventHandler<Tuple<string, string>>)Delegate.Remove(previewFileHandler, handler);
		}

		/// <summary>
		/// Invoked through OnPreviewFile with the tuple (project path, argument string).
		/// </summary>
		private ObjectEventHandler<Tuple<string, string>> previewFileHandler;

		/// <summary>
		/// Adds to the launch-action chain that OnLaunchAction invokes.
		/// </summary>
		public void AddStateChangedHandler(ObjectEventHandler<Tuple<string, InputState>> handler)
		{
			launchActionHandler = (ObjectEventHandler<Tuple<string, InputState>>)Delegate.Combine(launchActionHandler, handler);
		}

		public void RemoveStateChangedHandler(ObjectEventHandler<Tuple<string, InputState>> handler)
		{
			launchActionHandler = (ObjectEventHandler<Tuple<string, InputState>>)Delegate.Remove(launchActionHandler, handler);
		}

		/// <summary>
		/// Receives (module name, input state), where the state may be null when CreateInputState
		/// finds nothing to pass.
		/// </summary>
		private ObjectEventHandler<Tuple<string, InputState>> launchActionHandler;

		#region constructors

		public CallErrorView()
		{
			InitializeComponent();
		}

		public CallErrorView(CallError errorBlock, Project project, string programDataFolder)
			: this()
		{
			callError = errorBlock;
			this.project = project;
			this.programDataFolder = programDataFolder;

			// The message text and the parameter panel are shown only when the error carries
			// parameters.
			WpfUtil.SetVisibility(callError.HasParameters, messageText, parameterPanel);

			if (callError.HasParameters)
			{
				parameterList.ItemsSource = callError.OverriddenParameters;
				if (callError.CalledLocation.IsInProject(project))
				{
					// The markup text is used as a format string: inside the project its
					// placeholder becomes the module name, otherwise the file name of the project
					// path, e.g. "C:\p\Other.proj" gives "Other.proj".
					messageText.Text = string.Format(messageText.Text, callError.CalledLocation.ModuleName);
				}
				else
				{
					string file = Path.GetFileName(callError.CalledLocation.ProjectPath);
					messageText.Text = string.Format(messageText.Text, file);
				}
			}

			// The default-values text is hidden for a null or empty list, and FormatParameters
			// returns an empty string in that case.
			WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(callError.DefaultParameters), defaultValuesText);
			defaultValuesText.Text = FormatParameters(callError.DefaultParameters);

			if (callError.CalledLocation != null)
			{
				// Picks one of two resource strings depending on whether the called location is in
				// this project; with no called location the markup text stays.
				locationText.Text = callError.CalledLocation.IsInProject(this.project) ? ResourceStrings.ResolveString(548475321) : ResourceStrings.ResolveString(548475276);
			}
		}

		#endregion constructors

		#region private methods

		/// <summary>
		/// Does nothing when there is no called location; the same in-project test as the
		/// constructor chooses launch or preview.
		/// </summary>
		private void LocationLink_Click(object _, RoutedEventArgs __)
		{
			if (callError.CalledLocation != null)
			{
				if (callError.CalledLocation.IsInProject(project))
				{
					LaunchActionOverride();
				}
				else
				{
					PreviewFileOverride();
				}
			}
		}

		/// <summary>
		/// Saves the input state, if any, to a unique file (a resource prefix plus a new GUID) in
		/// the data folder. It then passes a resource prefix plus the path, run through
		/// WrapIfContains, as the argument string; without a state the string stays empty. Any
		/// exception is shown as an error dialog with its message appended.
		/// </summary>
		private void PreviewFileOverride()
		{
			try
			{
				string inputStateString = string.Empty;
				InputState inputState = CreateInputState();
				if (inputState != null)
				{
					string path = Path.Combine(programDataFolder, $"{ResourceStrings.ResolveString(548475303)}{Guid.NewGuid()}");
					inputState.SaveFile(path);
					inputStateString = ResourceStrings.ResolveString(548475221) + StringUtil.WrapIfContains(path, ResourceStrings.ResolveString(548604189), ResourceStrings.ResolveString(548548904));
				}

				OnPreviewFile(callError.CalledLocation.ProjectPath, inputStateString);
			}
			catch (Exception e)
			{
				MessageDialogs.ShowError(ResourceStrings.ResolveString(548475202) + e.Message, this);
			}
		}

		private void LaunchActionOverride()
		{
			// Launches in place unless the control sits in an ErrorPanel whose kind is Launcher,
			// which falls back to the preview path; outside any ErrorPanel the target is
			// ErrorsDialog, so the launch event fires.
			if (FindDisplayTarget() != ErrorDisplayTarget.Launcher)
			{
				OnLaunchAction(callError.CalledLocation.ModuleName, CreateInputState());
			}
			else
			{
				PreviewFileOverride();
			}
		}

		/// <summary>
		/// Two cases: with parameters, a state for the called module holding only the parameters
		/// that have a result override; without them, a state pointing at the error's own module or
		/// action. The method returns null when neither yields anything.
		/// </summary>
		private InputState CreateInputState()
		{
			if (callError.HasParameters)
			{
				InputState inputState = new InputState()
				{
					ModuleName = callError.CalledLocation.ModuleName
				};

				foreach (ParameterBase parameter in callError.OverriddenParameters)
				{
					// Parameters with no result override are left out, so the state holds only
					// overridden values.
					if (parameter.ResultOverride != FSharpOption<Cell>.None)
					{
						inputState.Parameters.Add(new InputParameter(parameter.Name, parameter.ResultOverride.Value));
					}
				}

				// If no parameter had an override, control falls through to return null rather
				// than an empty state.
				if (!CollectionUtil.IsListNullOrEmpty(inputState.Parameters))
				{
					return inputState;
				}
			}
			else if (callError.Location is NavigableLocation)
			{
				// A ModuleLocation supplies only the module name; an ActionLocation also supplies
				// the table and position. Any other navigable type leaves the name empty and ends
				// in null, and -1 stays as the position for module locations.
				string moduleName = string.Empty;
				string tableName = string.Empty;
				int actionPosition = -1;

				if (callError.Location is ModuleLocation moduleLocation)
				{
					moduleName = moduleLocation.ModuleName;
				}
				else if (callError.Location is ActionLocation actionLocation)
				{
					moduleName = actionLocation.ModuleName;
					tableName = actionLocation.TableName;
					actionPosition = actionLocation.Position;
				}

				if (!string.IsNullOrEmpty(moduleName))
				{
					return new InputState()
					{
						ModuleName = moduleName,
						TableName = tableName,
						ActionPosition = actionPosition
					};
				}
			}

			return null;
		}

		private ErrorPanel FindErrorPanel()
		{
			return WpfUtil.FindParentByType<ErrorPanel>(this);
		}

		/// <summary>
		/// Reads the view kind from the nearest ErrorPanel ancestor, defaulting to ErrorsDialog
		/// when there is none.
		/// </summary>
		private ErrorDisplayTarget FindDisplayTarget()
		{
			ErrorPanel errorPanel = FindErrorPanel();

			if (errorPanel != null)
			{
				return errorPanel.GetViewKind();
			}

			return ErrorDisplayTarget.ErrorsDialog;
		}

		/// <summary>
		/// Names at most two parameters. One gives name plus suffix, and two give both names
		/// joined. Three or more give the first two names, then the remaining count: with 5
		/// parameters Count-2=3, so "3" plus a plural resource; with 3 parameters Count-2=1, so a
		/// singular resource with no number.
		/// </summary>
		private string FormatParameters(ParameterCollection parameters)
		{
			if (!CollectionUtil.IsListNullOrEmpty(parameters))
			{
				if (parameters.Count == 1)
				{
					return ContractsUtil.ParameterName(parameters[0].Name) + ResourceStrings.ResolveString(548475238);
				}
				else if (parameters.Count == 2)
				{
					return ContractsUtil.ParameterName(parameters[0].Name) + ResourceStrings.ResolveString(548552061) + ContractsUtil.ParameterName(parameters[1].Name) + ResourceStrings.ResolveString(548475186);
				}
				else
				{
					string and = parameters.Count - 2 != 1 ? $"{parameters.Count - 2}" + ResourceStrings.ResolveString(548475130) : ResourceStrings.ResolveString(548475107);
					return $"{ContractsUtil.ParameterName(parameters[0].Name)}{ResourceStrings.ResolveString(548637913)}{ContractsUtil.ParameterName(parameters[1].Name)}{ResourceStrings.ResolveString(548475020)}{and}{ResourceStrings.ResolveString(548475186)}";
				}
			}

			return string.Empty;
		}

		#endregion private methods

		/// <summary>
		/// Passes this control as sender; nothing happens when no handler is registered.
		/// </summary>
		protected void OnPreviewFile(ObjectEventArgs<Tuple<string, string>> _)
		{
			if (previewFileHandler != null)
			{
				previewFileHandler(this, _);
			}
		}

		protected void OnPreviewFile(string projectPath, string inputStateString)
		{
			OnPreviewFile(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(projectPath, inputStateString)));
		}

		protected void OnLaunchAction(ObjectEventArgs<Tuple<string, InputState>> _)
		{
			if (launchActionHandler != null)
			{
				launchActionHandler(this, _);
			}
		}

		/// <summary>
		/// value is the called module name supplied by LaunchActionOverride.
		/// </summary>
		protected void OnLaunchAction(string value, InputState inputState)
		{
			OnLaunchAction(new ObjectEventArgs<Tuple<string, InputState>>(new Tuple<string, InputState>(value, inputState)));
		}
	}
}
