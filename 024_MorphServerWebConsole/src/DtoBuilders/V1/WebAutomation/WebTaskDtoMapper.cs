/*
 * Builds the API view of a web task from its aggregated gateway data. ToDto always fills the id,
 * name, ETag, visibility and signature fields. It then adds each optional section only when that
 * section's bit is set in the requested WebTaskDataSegment flags, handing each one to its own
 * builder. The private helpers turn project cross-links into task references, and turn the sync
 * state, together with any gateway errors, into a status DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebAutomation;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
	public static class WebTaskDtoMapper
	{
		public static WebTaskDto ToDto(WebTaskAggregated webTaskAggregated, WebTaskDataSegment webTaskDataSegment)
		{
			if (webTaskAggregated == null)
			{
				throw new ArgumentNullException(nameof(webTaskAggregated));
			}

			WebTaskEntity webTask = webTaskAggregated.WebTask;
			WebTaskDto dto = new WebTaskDto
			{
				WebTaskId = webTask.WebTaskId.AsString(),
				Name = webTask.Configuration.Name,
				Etag = webTask.SyncDetails.SyncTag.AsString(),
				Visibility = WebTaskVisibilityDtoBuilder.ToDto(webTask.Configuration.Visibility),
				IsSignatureValid = webTaskAggregated.WebTask.isSignatureValid
			};

			// Segments are bit flags tested with a bitwise AND. For PublicUrl | Metrics, only
			// these two sections are filled and every other optional section stays unset.
			if ((webTaskDataSegment & WebTaskDataSegment.PublicUrl) != 0)
			{
				dto.PublicUrl = new WebTaskPublicUrlDto
				{
					FullUrl = webTaskAggregated.PublicUrl.NoneAsEmptyString()
				};
			}

			if ((webTaskDataSegment & WebTaskDataSegment.Description) != 0)
			{
				dto.Description = MessageTextDtoMapper.ToDto(webTask.Configuration.Description);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.Parameters) != 0)
			{
				dto.Parameters =
					WebTaskParametersConfigurationDtoBuilder.ToDto(webTask.Configuration.ParameterBindings);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.Project) != 0)
			{
				dto.Project = WebTaskProjectDtoBuilder.ToDto(webTask.Project);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.ProjectSharing) != 0)
			{
				dto.ProjectSharing = ToProjectSharingDto(webTaskAggregated.CrossLinks);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.ResultConfiguration) != 0)
			{
				dto.ResultConfiguration =
					WebTaskResultConfigurationDtoBuilder.ToDto(webTask.Configuration.SuccessBehaviour);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.SyncStatus) != 0)
			{
				dto.SyncStatus = ToSyncStatus(webTaskAggregated.WebTaskSyncState);
			}

			if ((webTaskDataSegment & WebTaskDataSegment.Metrics) != 0)
			{
				// Missing metrics still yield a metrics object with default counts, so a caller
				// that asked for Metrics always gets one.
				if (webTaskAggregated.WebTaskMetrics.IsSome())
				{
					var metrics = webTaskAggregated.WebTaskMetrics.Value;
					dto.Metrics = new WebTaskMetricsDto
					{
						Last24H = metrics.executionsPer24h,
						Last30D = metrics.executionsPerLast30d
					};
				}
				else
				{
					dto.Metrics = new WebTaskMetricsDto();
				}
			}

			return dto;
		}

		private static WebTaskRefDto[] ToProjectSharingDto(WebTaskCrossLinks crossLinks)
		{
			if (crossLinks == null)
			{
				throw new ArgumentNullException(nameof(crossLinks));
			}

			// Produces one reference, holding id and name, for each task in the same project.
			return crossLinks.SameProject.Select(x => new WebTaskRefDto(x.WebTaskId.AsString(), x.Configuration.Name))
				.ToArray();
		}

		/// <summary>
		/// The Missing, OutOfSync and NotPublished states are tested through their flags first.
		/// Synchronized and GatewayRetrievalError are then matched by type, and any other state
		/// throws. Only GatewayRetrievalError carries errors; every other result gets an empty,
		/// non-null error array.
		/// </summary>
		private static WebTaskSyncStatusDto ToSyncStatus(WebTaskSyncState webTaskSyncState)
		{
			if (webTaskSyncState == null)
			{
				throw new ArgumentNullException(nameof(webTaskSyncState));
			}

			if (webTaskSyncState.IsMissing)
			{
				return new WebTaskSyncStatusDto
				{
					SyncState = WebTaskSyncStateDto.Missing,
					SyncErrors = new WebTaskSyncErrorDto[] { }
				};
			}

			if (webTaskSyncState.IsOutOfSync)
			{
				return new WebTaskSyncStatusDto
				{
					SyncState = WebTaskSyncStateDto.OutOfSync,
					SyncErrors = new WebTaskSyncErrorDto[] { }
				};
			}

			if (webTaskSyncState.IsNotPublished)
			{
				return new WebTaskSyncStatusDto
				{
					SyncState = WebTaskSyncStateDto.NotPublished,
					SyncErrors = new WebTaskSyncErrorDto[] { }
				};
			}

			switch (webTaskSyncState)
			{
				case WebTaskSyncState.Synchronized _:
					return new WebTaskSyncStatusDto
					{
						SyncState = WebTaskSyncStateDto.Synchronized,
						SyncErrors = new WebTaskSyncErrorDto[] { }
					};

				// ToArray enumerates the error iterator at once, so an unsupported error kind
				// throws here, during mapping.
				case WebTaskSyncState.GatewayRetrievalError error:
					return new WebTaskSyncStatusDto
					{
						SyncState = WebTaskSyncStateDto.GatewayRetrievalError,
						SyncErrors = ToErrors(error.Item).ToArray()
					};

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Generic, Unreachable and NotFound errors each yield a single GatewayUnreachableErrorDto
		/// with the error's messages. A Validation error yields one DTO per contained error:
		/// parameter errors keep the parameter name, task errors keep the field, and any other kind
		/// keeps only its message. Any other error kind throws once the sequence is enumerated.
		/// </summary>
		private static IEnumerable<WebTaskSyncErrorDto> ToErrors(GatewayWebSyncError item)
		{
			switch (item)
			{
				case GatewayWebSyncError.GenericError ge:
					yield return new GatewayUnreachableErrorDto(ge.Item.ErrorMessages);
					break;
				case GatewayWebSyncError.Unreachable gu:
					yield return new GatewayUnreachableErrorDto(gu.Item.ErrorMessages);
					break;
				case GatewayWebSyncError.NotFound nf:
					yield return new GatewayUnreachableErrorDto(nf.Item.ErrorMessages);
					break;
				case GatewayWebSyncError.Validation v:
					foreach (var validationError in v.errors)
					{
						switch (validationError)
						{
							case GatewayWebTaskParameterValidationError p:
								yield return new WebTaskParameterValidationErrorDto(p.ParameterName, p.ErrorMessage);
								break;
							case GatewayWebTaskValidationError tv:
								yield return new WebTaskValidationErrorDto(tv.Field, tv.ErrorMessage);
								break;
							default:
								yield return new GatewayUnreachableErrorDto(validationError.ErrorMessage);
								break;
						}
					}

					break;

				default:
					throw new NotSupportedException("Not supported GatewayWebSyncError");
			}
		}
	}
}
