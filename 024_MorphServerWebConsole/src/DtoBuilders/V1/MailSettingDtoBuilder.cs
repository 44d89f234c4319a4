/*
 * Converts mail settings in both directions between the web DTOs and the stored provider configs.
 * GetFromRequest turns an update DTO into a save request for one provider type. It consults the
 * persisted settings for values to carry over, and asks the connector manager to resolve an
 * imported connector id. ToDtoAsync renders every stored provider config together with the active
 * type. It reports passwords only as HasPassword flags.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Admin.Mail;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Mail;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class MailSettingDtoBuilder
	{
		/// <summary>
		/// Dispatches on the requested server type; an enum value not handled below falls through
		/// to NotImplementedException.
		/// </summary>
		public static async Task<SaveMailSettingsRequest> GetFromRequest(MailSettingUpdateRequestDto dto, EmailSendingSettings persistedSettings, ISpacelessConnectorManager spacelessConnectorManager, CancellationToken cancellationToken)
		{
			if (dto == null) throw new ArgumentNullException(nameof(dto));
			if (persistedSettings == null) throw new ArgumentNullException(nameof(persistedSettings));

			switch (dto.MailServerType)
			{
				case MailServerType.MsExchange:
					var msExchange = ToMSExchangeProviderConfig(dto.MsExchange);

					// A stored Exchange config of the same kind, if present, is offered to
					// TryInjectPassword; with none stored, the credentials stay as the request
					// gave them.
					if (persistedSettings.TryGetSetting<MSExchangeProviderConfig>(out var msExchangeProviderConfig))
					{
						msExchange.TryInjectPassword(msExchangeProviderConfig);
					}	

					return new SaveMailSettingsRequest(msExchange, ToCommon(dto.Common));

				case MailServerType.Smtp:
					var smtp = ToSmtpProviderConfig(dto.Smtp);

					if (persistedSettings.TryGetSetting<SmtpEmailProviderConfig>(out var smtpEmailProviderConfig))
					{
						smtp.TryInjectPassword(smtpEmailProviderConfig);
					}
					
					return new SaveMailSettingsRequest(smtp, ToCommon(dto.Common));

				case MailServerType.None:
					// None stores no common settings, so the request's recipients and subject
					// prefix are dropped.
					return new SaveMailSettingsRequest(new NoneProviderConfig(), FSharpOption<EmailSendingCommon>.None);

				case MailServerType.ImportedConnector:

					// Without a connector id, an empty imported-connector config is saved, with
					// neither id nor import time, but common settings are still kept.
					var token = new ImportedConnectorProviderConfig(FSharpOption<Guid>.None, FSharpOption<DateTime>.None);
					var importedConnector = new SaveMailSettingsRequest(token, ToCommon(dto.Common));

					if (dto.ImportedConnector?.ConnectorId == null)
					{
						return importedConnector;
					}

					var connectorFromDb = await spacelessConnectorManager.GetImportedConnector(dto.ImportedConnector.ConnectorId.Value, cancellationToken);
					// An id the manager cannot find aborts the save instead of storing a reference
					// to a missing connector.
					if (connectorFromDb == null)
					{
						throw new Exception($"Connector with id {dto.ImportedConnector.ConnectorId.Value} not found");
					}
					
					// Import time is now unless the stored config already names the same
					// connector, in which case its recorded time is kept, or now if it had none.
					// Example: stored id A with an earlier time and requested id A keeps the
					// earlier time; requested id B gets now.
					var importedAt = DateTime.UtcNow;
					if (persistedSettings.TryGetSetting(out ImportedConnectorProviderConfig importedConnectorConfig))
					{
						if (importedConnectorConfig.ConnectorId.IsSome()
						    && importedConnectorConfig.ConnectorId.Value == dto.ImportedConnector?.ConnectorId)
						{
							importedAt = importedConnectorConfig.ImportedAt.DefaultValue(DateTime.UtcNow);
						}
					}

					// The saved id comes from the loaded connector, not from the request.
					var config = new ImportedConnectorProviderConfig(FSharpOption<Guid>.Some(connectorFromDb.Id), FSharpOption<DateTime>.Some(importedAt));
					return new SaveMailSettingsRequest(config, ToCommon(dto.Common));
			}

			throw new NotImplementedException();
		}

		private static EmailSendingCommon ToCommon(CommonDto dto)
		{
			// Recipients are trimmed before Distinct, so " a@x " and "a@x" become one entry;
			// comparison is case-sensitive, so "A@x" and "a@x" both remain. A null recipient list
			// throws.
			return new EmailSendingCommon
			{
				DefaultRecipients = dto.DefaultRecipients.Select(x => x.Trim()).Distinct().ToArray(),
				SubjectPrefix = dto.SubjectPrefix
			};
		}

		private static MSExchangeProviderConfig ToMSExchangeProviderConfig(MsExchangeSettingUpdateRequestDto dto)
		{
			if (dto == null) throw new ArgumentNullException(nameof(dto));

			// Version names parse case-insensitively; an unknown name makes Enum.Parse throw
			// ArgumentException.
			var version = (Microsoft.Exchange.WebServices.Data.ExchangeVersion)Enum.Parse(typeof(Microsoft.Exchange.WebServices.Data.ExchangeVersion), dto.Version, true);

			return new MSExchangeProviderConfig(
				dto.ServiceUrl,
				version,
				MSExchangeCredentials.NewCredentials(dto.Account, dto.Password));
		}

		private static SmtpEmailProviderConfig ToSmtpProviderConfig(SmtpSettingUpdateRequestDto dto)
		{
			if (dto == null) throw new ArgumentNullException(nameof(dto));

			SendersEmail sendersEmail;
			switch (dto.SendersEmailType)
			{
				case SendersEmailType.SameAsAccount: sendersEmail = SendersEmail.SameAsAccount; break;
				// Only Other uses SenderEmailValue; SameAsAccount ignores it.
				case SendersEmailType.Other: sendersEmail = SendersEmail.NewOther(dto.SenderEmailValue); break;
				default: throw new NotImplementedException();
			}

			// Any encryption value other than Secure is stored as no encryption.
			var encryption = dto.Encryption == Encryption.Secure ? EmailEndpointEncryption.Secure : EmailEndpointEncryption.None;
			return new SmtpEmailProviderConfig(
				new EmailServerCredentials(dto.Account, dto.Domain, dto.Password),
				sendersEmail,
				new EmailEndpoint(dto.Host, encryption, dto.Port));
		}

		/// <summary>
		/// Every stored provider config is rendered, not only the active one, so the client sees
		/// each saved setup; MailServerType then marks the active one.
		/// </summary>
		public static async Task<MailSettingDto> ToDtoAsync(EmailSendingSettings settings, ISpacelessConnectorManager spacelessConnectorManager, CancellationToken token)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));

			var items = settings.Items;

			// MsExchange and Smtp take the first config of their type, and each Build returns null
			// when none exists; Common is filled through a nested initializer on the existing
			// instance.
			var result = new MailSettingDto
			{
				Common =
				{
					DefaultRecipients = settings.Common.DefaultRecipients,
					SubjectPrefix = settings.Common.SubjectPrefix,
				},
				MsExchange = Build(items.FirstOrDefault(x => x is MSExchangeProviderConfig) as MSExchangeProviderConfig),
				Smtp = Build(items.FirstOrDefault(x => x is SmtpEmailProviderConfig) as SmtpEmailProviderConfig),
				ImportedConnector = await Build(items.OfType<ImportedConnectorProviderConfig>().FirstOrDefault(), spacelessConnectorManager, token),
				MailServerType = MailServerType.None
			};

			switch (settings.ActiveProviderConfig.ProviderConfigType)
			{
				case ProviderConfigType.MSExchange: result.MailServerType = MailServerType.MsExchange; break;
				case ProviderConfigType.Smtp: result.MailServerType = MailServerType.Smtp; break;
				case ProviderConfigType.None: result.MailServerType = MailServerType.None; break;
				case ProviderConfigType.ImportedConnector: result.MailServerType = MailServerType.ImportedConnector; break;
				default: throw new NotImplementedException();
			}

			return result;
		}

		private static MsExchangeSettingDto Build(MSExchangeProviderConfig config)
		{
			if (config == null) return null;

			var result = new MsExchangeSettingDto
			{
				Version = config.ExchangeVersion.ToString(),
				ServiceUrl = config.Url
			};

			var credentials = config.Credentials;
			// Only explicit credentials can be shown; default credentials or any other case
			// throws. A whitespace-only password counts as none here.
			if (!credentials.IsDefaultCredentials && credentials is MSExchangeCredentials.Credentials x)
			{
				result.Account = x.account;
				result.HasPassword = !string.IsNullOrWhiteSpace(x.password);
				return result;
			}

			throw new NotImplementedException();
		}

		private static async Task<ImportedConnectorMailSettingsDto> Build(ImportedConnectorProviderConfig config, ISpacelessConnectorManager connectorManager, CancellationToken token)
		{
			if (config == null) return null;
			// An F# option's None is null at runtime, so this catches a config without a connector
			// id and returns an empty DTO.
			if (config.ConnectorId == null)
			{
				return new ImportedConnectorMailSettingsDto();
			}

			// A connector that can no longer be found leaves name and note null but still reports
			// the id.
			var connector = await connectorManager.GetImportedConnector(config.ConnectorId.Value, token);
			
			return new ImportedConnectorMailSettingsDto
			{
				ConnectorId = config.ConnectorId.Value,
				ConnectorName = connector?.Name,
				ConnectorNote = connector?.Note,
				ImportedOn = config.ImportedAt.Match(time => time.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture),
					() => null)
			};
		}

		private static SmtpSettingDto Build(SmtpEmailProviderConfig config)
		{
			if (config == null) return null;

			var result = new SmtpSettingDto
			{
				Account = config.Credentials.Account,
				Domain = config.Credentials.Domain,
				Encryption = ToEncryptionEnum(config.SMTP.Encryption),
				HasPassword = !string.IsNullOrEmpty(config.Credentials.Password),
				Host = config.SMTP.ServerAddress,
				Port = config.SMTP.Port
			};

			switch (config.SendersEmail)
			{
				// Other is matched as a type to read its address; SameAsAccount has no fields and
				// is tested through IsSameAsAccount.
				case SendersEmail.Other x:
					result.SenderEmailValue = x.email;
					result.SendersEmailType = SendersEmailType.Other;
					break;

				case var x when x.IsSameAsAccount:
					result.SendersEmailType = SendersEmailType.SameAsAccount;
					break;
					
				default: throw new NotImplementedException();
			}

			return result;
		}

		private static Encryption ToEncryptionEnum(EmailEndpointEncryption emailEndpointEncryption)
		{
			// Only the None and Secure cases are mapped; any other case throws.
			if (emailEndpointEncryption.IsNone) return Encryption.None;
			if (emailEndpointEncryption.IsSecure) return Encryption.Secure;
			throw new NotImplementedException();
		}
	}
}
