using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Tableau.ItemSelector {
	/// <summary>
	/// Item selector driver for Tableau Server connections.
	/// </summary>
	public class TableauItemSelectorDriver {

		/// <summary>
		/// The common interface for tree items that are returned by this class instances.
		/// </summary>
		public interface ITreeItem {
			/// <summary>
			/// The item identifier.
			/// </summary>
			string Id { get; }

			/// <summary>
			/// The user-facing item display name.
			/// </summary>
			string DisplayName { get; }

			/// <summary>
			/// Whether this item can have child items under it, i.e. whether it has any expansion arrow displayed on the
			/// left in the UI.
			/// </summary>
			bool CanHaveChildren { get; }
		}

		/// <summary>
		/// A project for the structure tree.
		/// </summary>
		public class ProjectItem : ITreeItem {
			private readonly string id;
			private readonly string displayName;
			private readonly string parentProjectId;

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public ProjectItem(string projectId, string displayName, string parentProjectId) {
				if (projectId == null) {
					throw new ArgumentNullException(nameof(projectId));
				}
				if (displayName == null) {
					throw new ArgumentNullException(nameof(displayName));
				}
				this.id = projectId;
				this.displayName = displayName;
				this.parentProjectId = parentProjectId;
			}

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public ProjectItem(Project projectDto) {
				// Unlike the string constructor, this one does not check for nulls, so a DTO
				// without an id or name yields an item with null values. A null ParentProjectId
				// marks a top-level project.
				this.id = projectDto.Id;
				this.displayName = projectDto.Name;
				this.parentProjectId = projectDto.ParentProjectId;
			}

			/// <inheritdoc />
			public string Id => this.id;

			/// <inheritdoc />
			public string DisplayName => this.displayName;

			/// <inheritdoc />
			public bool CanHaveChildren => true;

			/// <summary>
			/// Optional. The identifier of the parent project, in case it is a nested/sub-project.
			/// </summary>
			public string ParentProjectId => this.parentProjectId;

		}


		/// <summary>
		/// A workbook for the structure tree.
		/// </summary>
		public class WorkbookItem : ITreeItem {
			private readonly string id;
			private readonly string displayName;
			private readonly string projectId;
			private readonly string projectDisplayName;

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public WorkbookItem(TableauViewSelectorCurrentState assetCurrentState) {
				if (assetCurrentState == null) {
					throw new ArgumentNullException(nameof(assetCurrentState));
				}
				// The current state is read without checking IsMissing, so callers build this only
				// when the workbook and project are present.
				this.id = assetCurrentState.Workbook.Id;
				this.displayName = assetCurrentState.Workbook.Name;
				this.projectId = assetCurrentState.Project.Id;
				this.projectDisplayName = assetCurrentState.Project.Name;
			}

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public WorkbookItem(Workbook workbookDto, ProjectItem parentProjectItem) {
				if (parentProjectItem == null) {
					throw new ArgumentNullException(nameof(parentProjectItem));
				}
				this.id = workbookDto.Id;
				this.displayName = workbookDto.Name;
				this.projectId = parentProjectItem.Id;
				this.projectDisplayName = parentProjectItem.DisplayName;
			}

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public WorkbookItem(string workbookId, string workbookDisplayName, string parentProjectId, string parentProjectDisplayName) {
				if (workbookId == null) {
					throw new ArgumentNullException(nameof(workbookId));
				}
				if (workbookDisplayName == null) {
					throw new ArgumentNullException(nameof(workbookDisplayName));
				}
				if (parentProjectId == null) {
					throw new ArgumentNullException(nameof(parentProjectId));
				}
				if (parentProjectDisplayName == null) {
					throw new ArgumentNullException(nameof(parentProjectDisplayName));
				}
				this.id = workbookId;
				this.displayName = workbookDisplayName;
				this.projectId = parentProjectId;
				this.projectDisplayName = parentProjectDisplayName;
			}

			/// <inheritdoc />
			public string Id => this.id;

			/// <inheritdoc />
			public string DisplayName => this.displayName;

			/// <inheritdoc />
			public bool CanHaveChildren => true;

			/// <summary>
			/// Parent project identifier.
			/// </summary>
			public string ProjectId => this.projectId;

			/// <summary>
			/// Parent project display name.
			/// </summary>
			public string ProjectDisplayName => this.projectDisplayName;

		}


		/// <summary>
		/// A view for the structure tree.
		/// </summary>
		public class ViewItem : ITreeItem {
			private readonly string id;
			private readonly string displayName;
			private readonly string projectId;
			private readonly string projectDisplayName;
			private readonly string workbookId;
			private readonly string workbookDisplayName;

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public ViewItem(TableauViewSelectorCurrentState assetCurrentState) {
				if (assetCurrentState == null) {
					throw new ArgumentNullException(nameof(assetCurrentState));
				}
				// Callers build this only when the view, workbook and project in the state are all
				// present, as GetPathToViewAsync does.
				this.id = assetCurrentState.View.Id;
				this.displayName = assetCurrentState.View.Name;
				this.projectId = assetCurrentState.Project.Id;
				this.projectDisplayName = assetCurrentState.Project.Name;
				this.workbookId = assetCurrentState.Workbook.Id;
				this.workbookDisplayName = assetCurrentState.Workbook.Name;
			}

			/// <summary>
			/// Instantiates a new instance.
			/// </summary>
			public ViewItem(View viewDto, WorkbookItem parentWorkbookItem) {
				if (parentWorkbookItem == null) {
					throw new ArgumentNullException(nameof(parentWorkbookItem));
				}
				this.id = viewDto.Id;
				this.displayName = viewDto.Name;
				// The project and workbook are copied from the parent item rather than from the
				// view DTO, so the view keeps the path it was reached through.
				this.projectId = parentWorkbookItem.ProjectId;
				this.projectDisplayName = parentWorkbookItem.ProjectDisplayName;
				this.workbookId = parentWorkbookItem.Id;
				this.workbookDisplayName = parentWorkbookItem.DisplayName;
			}

			/// <inheritdoc />
			public string Id => this.id;

			/// <inheritdoc />
			public string DisplayName => this.displayName;

			/// <inheritdoc />
			public bool CanHaveChildren => false;

			/// <summary>
			/// Parent project identifier.
			/// </summary>
			public string ProjectId => this.projectId;

			/// <summary>
			/// Parent project display name.
			/// </summary>
			public string ProjectDisplayName => this.projectDisplayName;

			public string WorkbookId => this.workbookId;

			public string WorkbookDisplayName => this.workbookDisplayName;

		}


		/// <summary>
		/// Collection of all projects in the system.
		/// </summary>
		internal sealed class ProjectIndex {
			/// <summary>
			/// Every project is keyed by its id, and the children lists hold each project's direct
			/// sub-projects, with top-level projects stored under the empty string.
			/// </summary>
			private readonly Dictionary<string, ProjectItem> projectsById;
			private readonly Dictionary<string, List<ITreeItem>> subprojectsByParentId;

			private ProjectIndex(Dictionary<string, ProjectItem> projectsById, Dictionary<string, List<ITreeItem>> subprojectsByParentId) {
				if (projectsById == null) {
					throw new ArgumentNullException(nameof(projectsById));
				} 
				if (subprojectsByParentId == null) {
					throw new ArgumentNullException(nameof(subprojectsByParentId));
				}
				this.projectsById = projectsById;
				this.subprojectsByParentId = subprojectsByParentId;
			}

			/// <summary>
			/// Instantiates a new instance by downloading all projects from Tableau Server.
			/// </summary>
			internal static async Task<ProjectIndex> BuildIndexAsync(RestApiClient tableauServer, CancellationToken cancellationToken) {
				if (tableauServer == null) {
					throw new ArgumentNullException(nameof(tableauServer));
				}
				var allProjects = (await tableauServer.QueryAllProjectsAsync(cancellationToken)).Select(p => new ProjectItem(p));
				var projectsById = new Dictionary<string, ProjectItem>();
				var subprojectsByParentId = new Dictionary<string, List<ITreeItem>>();
				foreach (var project in allProjects) {
					// Add throws on a duplicate project id, so one repeated id from the server
					// fails the whole index build.
					projectsById.Add(project.Id, project);
					// Projects with no parent are grouped under the empty string, which
					// GetChildren maps back from null. A project whose parent id is not in the
					// index is still stored under that id and simply never reached from the root.
					var subprojectsParentId = project.ParentProjectId ?? string.Empty;
					if (subprojectsByParentId.TryGetValue(subprojectsParentId, out var children)) {
						children.Add(project);
					} else {
						subprojectsByParentId.Add(subprojectsParentId, new List<ITreeItem> { project });
					}
				}
				return new ProjectIndex(projectsById, subprojectsByParentId);
			}

			public ProjectItem FindProject(string projectId) {
				if (projectId == null) {
					throw new ArgumentNullException(nameof(projectId));
				}
				if (this.projectsById.TryGetValue(projectId, out var project)) {
					return project;
				}
				return null;
			}

			public List<ITreeItem> GetChildren(string id) {
				// The index stores top-level projects under the empty-string key, because a
				// Dictionary key cannot be null, so a null id here means "top level". An unknown
				// id gets a fresh empty list rather than null.
				var idForDictionaryQuery = id ?? string.Empty; // Note the null is represented by the empty string in this container.
				if (this.subprojectsByParentId.TryGetValue(idForDictionaryQuery, out var subprojects)) {
					return subprojects;
				}
				return new List<ITreeItem>();
			}

			/// <summary>
			/// Returns a path of projects from the specified project up to the root of the project hierarchy.
			/// The first item in the list is the specified project. The last one is the top-level project.
			/// <para>A project on the way that is not in the index makes the path empty: the tree can't reach it.</para>
			/// </summary>
			public List<ITreeItem> GetProjectPath(string id) {
				if (id == null) {
					throw new ArgumentNullException(nameof(id));
				}
				var result = new List<ITreeItem>();
				// Walks parent links until a project has no parent. If an id on the way is not in
				// the index, FindProject returns null and the path is empty.
				while (true) {
					var project = this.FindProject(id);
					if (project == null) {
						return new List<ITreeItem>();
					}
					result.Add(project);
					id = project.ParentProjectId;
					if (id == null) {
						break;
					}
				}
				return result;
			}
		}


		#region FIELDS

		readonly RestApiClient tableauServer;
		readonly AsyncLazy<ProjectIndex> allProjectsDownloadTask;

		#endregion


		#region CONSTRUCTION/INITIALIZATION

		private TableauItemSelectorDriver(RestApiClient tableauServer) {
			if (tableauServer == null) {
				throw new ArgumentNullException(nameof(tableauServer));
			}
			this.tableauServer = tableauServer;
			// The index is downloaded once per driver and shared by every later call. It uses
			// CancellationToken.None because a caller's token must not cancel the shared download;
			// each caller cancels only its own wait in GetAllProjectsAsync.
			this.allProjectsDownloadTask = new AsyncLazy<ProjectIndex>(() => ProjectIndex.BuildIndexAsync(tableauServer, CancellationToken.None));
		}

		/// <param name="connector">Must be an authorized connector.</param>
		public static async Task<TableauItemSelectorDriver> CreateAsync(TableauDataConnectorBase connector, CancellationToken cancellationToken) {
			if (connector == null) {
				throw new ArgumentNullException(nameof(connector));
			}
			var tableauServer = await RestApiClient.CreateAuthorizedAsync(connector, cancellationToken);
			return new TableauItemSelectorDriver(tableauServer);
		}
		
		internal static async Task<TableauItemSelectorDriver> CreateWithVersionAsync(TableauDataConnectorBase connector, Version serverVersion, CancellationToken cancellationToken) {
			if (connector == null) {
				throw new ArgumentNullException(nameof(connector));
			}
			var tableauServer = await RestApiClient.CreateAuthorizedAsync(connector, serverVersion, cancellationToken);
			return new TableauItemSelectorDriver(tableauServer);
		}

		#endregion


		#region FUNCTIONS

		/// <summary>
		/// Default entry point for a tree item selector UI.
		/// </summary>
		/// <param name="parentItem">Null for the top level list of projects.</param>
		public async Task<IReadOnlyList<ITreeItem>> GetTreeItemsAsync(ITreeItem parentItem, CancellationToken cancellationToken) {
			// Each parent type gives the next level down: null gives the top-level projects, a
			// project gives its sub-projects followed by its workbooks, a workbook gives its
			// views, and a view gives nothing. Any other ITreeItem implementation throws.
			switch (parentItem) {
				case null:
					return await this.GetSubProjectsAsync(null, cancellationToken);
				case ProjectItem project:
					var projectList = new List<ITreeItem>();
					// Show subprojects at the top (group).
					var subprojects = await this.GetSubProjectsAsync(project, cancellationToken);
					projectList.AddRange(subprojects);
					// Workbooks and other project items down below.
					var projectItems = await this.GetProjectItemsAsync(project, cancellationToken);
					projectList.AddRange(projectItems);
					return projectList;
				case WorkbookItem workbook:
					return await this.GetWorkbookViewsAsync(workbook, cancellationToken);
				case ViewItem _:
					return new List<ITreeItem>(0);
				default:
					throw new SystemFailureException($"Unexpected parent item type: {parentItem.GetType().FullName}");
			}
		}


		private Task<ProjectIndex> GetAllProjectsAsync(CancellationToken cancellationToken) {
			// Cancelling here stops only this caller's wait, not the shared download, so later
			// callers can still use its result.
			return TaskUtil.AddCancellation(this.LoadProjectIndexAsync(), cancellationToken);
		}


		private async Task<IReadOnlyList<ITreeItem>> GetSubProjectsAsync(ProjectItem parentItem, CancellationToken cancellationToken) {
			var projectGraph = await this.GetAllProjectsAsync(cancellationToken);
			return projectGraph.GetChildren(parentItem?.Id);
		}


		private async Task<IReadOnlyList<ITreeItem>> GetProjectItemsAsync(ProjectItem parentItem, CancellationToken cancellationToken) {
			// Workbooks are fetched again on every expand, unlike projects, which come from the
			// cached index.
			var resultDtos = await RestApiHelpers.GetWorkbooksForProjectAsync(this.tableauServer, parentItem, cancellationToken);
			return resultDtos.Select(w => (ITreeItem)new WorkbookItem(w, parentItem)).ToList();
		}


		private async Task<IReadOnlyList<ITreeItem>> GetWorkbookViewsAsync(WorkbookItem parentItem, CancellationToken cancellationToken) {
			var receivedWorkbookViews = await this.tableauServer.QueryViewsForWorkbookAsync(parentItem.Id, cancellationToken);
			return receivedWorkbookViews.Select(v => (ITreeItem)new ViewItem(v, parentItem)).ToList();
		}


		/// <summary>
		/// Instantiates the current state object with all three of its items filled and assembles a view-to-worksheet
		/// selector path from it.
		/// </summary>
		public async Task<IReadOnlyList<ITreeItem>> GetPathToViewAsync(TableauViewSelectorCurrentState assetState, CancellationToken cancellationToken) {
			if (assetState == null) {
				throw new ArgumentNullException(nameof(assetState));
			}
			var resultList = new List<ITreeItem>();
			// The path is built leaf first (view, workbook, then projects from the nearest up to
			// the top level) and reversed at the end. For example, view V in workbook W in project
			// B under project A gives V, W, B, A, which becomes A, B, W, V. A missing project
			// gives an empty path, and a missing workbook stops the path at the project.
			if (!assetState.Project.IsMissing) {
				if (!assetState.Workbook.IsMissing) {
					if (!assetState.View.IsMissing) {
						resultList.Add(new ViewItem(assetState));
					}
					resultList.Add(new WorkbookItem(assetState));
				}
				var projectGraph = await this.GetAllProjectsAsync(cancellationToken);
				// GetProjectPath is empty when a project on the way is missing from the index (a
				// project created after the index was downloaded is not in it); the tree can't reach
				// the workbook and view then either, so the whole path is empty.
				var projectPath = projectGraph.GetProjectPath(assetState.Project.Id);
				if (projectPath.Count == 0) {
					resultList.Clear();
				}
				resultList.AddRange(projectPath); // reverse order
			}
			resultList.Reverse(); // root first
			return resultList;
		}


		/// <summary>
		/// Fills the Workbook and Project props.
		/// </summary>
		public async Task<TableauViewSelectorCurrentState> GetCurrentAssetState(TableauAssetResult assetResult, CancellationToken cancellationToken) {
			var assetState = new TableauViewSelectorCurrentState(assetResult);
			// Re-query the view (could rename it in the meantime so the name on the name could be incorrect)
			var tableauViewOrNull = await this.tableauServer.GetViewIfExistsAsync(assetState.View.Id, cancellationToken);
			// The view is refreshed before any project check, because its workbook and project ids
			// become the reference for the checks below.
			assetState.UpdateView(tableauViewOrNull);
			if (tableauViewOrNull != null) {
				// A view that now sits in another workbook means the saved workbook is no longer
				// its parent. Only the flag is set, and the workbook is not re-queried in that
				// case.
				if (tableauViewOrNull.Value.WorkbookId != assetState.Workbook.Id) {
					// Oops, this view in a different workbook now (moved it between workbooks) -> the current state is wrong.
					assetState.Workbook.IsMissing = true;
				}
			} else { 
				// no view with this name -> use the workbook 
				// Re-query the workbook (could rename it in the meantime so the name on the name could be incorrect)
				var tableauWorkbookOrNull = await this.tableauServer.GetWorkbookIfExistsAsync(assetState.Workbook.Id, cancellationToken);
				assetState.UpdateWorkbook(tableauWorkbookOrNull);
			}
			// Update project info.
			if (tableauViewOrNull.HasValue) {
				// The view's own project id decides whether a project query is needed at all, so
				// an unchanged project costs no request. Since the view is known to exist, its
				// project is fetched with the required lookup.
				if (tableauViewOrNull.Value.ProjectId != assetState.Project.Id) {
					// Oops, this view moved between projects (but same workbook!) -> the current state is wrong.
					var project = await RestApiHelpers.GetRequiredProjectByIdAsync(this.tableauServer, tableauViewOrNull.Value.ProjectId, cancellationToken);
					assetState.UpdateProject(project);
				}
			} else {
				// When the user is pointing to an entire workbook, the view can be null, but the workbook has to identify the project.
				var project = await RestApiHelpers.FindProjectByIdAsync(this.tableauServer, assetState.Project.Id, cancellationToken);
				assetState.UpdateProject(project);
			}
			return assetState;
		}


		private async Task<ProjectIndex> LoadProjectIndexAsync() {
			return await this.allProjectsDownloadTask.Value;
		}

		#endregion
	} // class
} // ns
