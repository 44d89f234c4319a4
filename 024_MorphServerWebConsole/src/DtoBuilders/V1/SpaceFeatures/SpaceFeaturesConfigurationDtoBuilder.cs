/*
 * Converts the per-space feature configuration between the stored model and its API DTO in both
 * directions. Each of the eight features has a private ToDto/ToModel pair that copies the enabled
 * flag; the SFTP server and web pages pairs also carry a root folder. The public ToDto reads the
 * model's properties. The public ToModel starts from a new ServerSpaceFeatures and fills it
 * through one setter per feature. Every section must be present, because a null section makes its
 * overload throw ArgumentNullException.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures
{
    using System;
    using Morph.FSContracts;
    using Morph.Server.Dto.V1.Spaces;
    using Morph.Server.FSLogic.Models.Spaces;

    public static class SpaceFeaturesConfigurationDtoBuilder
    {
        /// <summary>
        /// Sections are converted in the listed order; the first null model section stops the build
        /// with ArgumentNullException.
        /// </summary>
        public static SpaceFeaturesConfigurationDto ToDto(ServerSpaceFeatures serverSpaceFeatures)
        {
            if (serverSpaceFeatures == null) throw new ArgumentNullException(nameof(serverSpaceFeatures));

            // Each property picks its overload by the compile-time type of its feature
            // configuration, so a new feature type needs its own overload before it can be listed
            // here.
            return new SpaceFeaturesConfigurationDto()
            {
                Catalog = ToDto(serverSpaceFeatures.DataCatalog),
                Files = ToDto(serverSpaceFeatures.WebFiles),
                Tasks = ToDto(serverSpaceFeatures.Tasks),
                ApiServer = ToDto(serverSpaceFeatures.ApiServer),
                SftpServer = ToDto(serverSpaceFeatures.SftpServer),
                WebPages = ToDto(serverSpaceFeatures.WebPages),
                WebAutomation = ToDto(serverSpaceFeatures.WebAutomation),
                Connectors = ToDto(serverSpaceFeatures.Connectors)
            };
        }

        /// <summary>
        /// Only the enabled flag crosses to the DTO; the DTO's Catalog corresponds to the model's
        /// DataCatalog.
        /// </summary>
        private static CatalogFeatureConfigurationDto ToDto(DataCatalogFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new CatalogFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        private static WebAutomationFeatureConfigurationDto ToDto(WebAutomationFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new WebAutomationFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        /// <summary>
        /// The connectors and web automation sections carry only the enabled flag, copied
        /// unchanged.
        /// </summary>
        private static ConnectorsFeatureConfigurationDto ToDto(ConnectorsFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new ConnectorsFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        /// <summary>
        /// The DTO's bool goes through SpaceFeatureToggle.FromBool, so the model stores a toggle
        /// rather than a raw flag.
        /// </summary>
        private static DataCatalogFeatureConfiguration ToModel(CatalogFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new DataCatalogFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        private static WebAutomationFeatureConfiguration ToModel(WebAutomationFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new WebAutomationFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        private static ConnectorsFeatureConfiguration ToModel(ConnectorsFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new ConnectorsFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        /// <summary>
        /// Files in the DTO corresponds to WebFiles in the model; only the enabled flag is carried.
        /// </summary>
        private static FilesFeatureConfigurationDto ToDto(WebFilesFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new FilesFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        private static WebFilesFeatureConfiguration ToModel(FilesFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new WebFilesFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        /// <summary>
        /// An absent root folder becomes an empty string in the DTO, so clients receive a string
        /// rather than null.
        /// </summary>
        private static SftpServerFeatureConfigurationDto ToDto(SftpServerFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new SftpServerFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled,
                RootFolder = configuration.RootFolder.DefaultValue(string.Empty)
            };
        }

        /// <summary>
        /// Reverses the DTO mapping: a null or empty RootFolder becomes no value, so an empty
        /// string maps to an absent folder and back to an empty string. A folder such as uploads is
        /// kept as a present value.
        /// </summary>
        private static SftpServerFeatureConfiguration ToModel(SftpServerFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new SftpServerFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled),
                dto.RootFolder.SomeIfNotNullOrEmptyString()
            );
        }

        private static TasksFeatureConfigurationDto ToDto(TasksFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new TasksFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        private static TasksFeatureConfiguration ToModel(TasksFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new TasksFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        /// <summary>
        /// Like the other flag-only features, the API server section carries nothing beyond the
        /// enabled flag.
        /// </summary>
        private static ApiServerFeatureConfigurationDto ToDto(ApiServerFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new ApiServerFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled
            };
        }

        private static ApiServerFeatureConfiguration ToModel(ApiServerFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new ApiServerFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled)
            );
        }

        /// <summary>
        /// Uses the same root folder handling as the SFTP overload: an absent folder is sent as an
        /// empty string.
        /// </summary>
        private static WebPagesFeatureConfigurationDto ToDto(WebPagesFeatureConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return new WebPagesFeatureConfigurationDto()
            {
                Enabled = configuration.IsEnabled,
                RootFolder = configuration.RootFolder.DefaultValue(string.Empty)
            };
        }

        /// <summary>
        /// Mirrors the SFTP ToModel: a null or empty RootFolder is stored as no folder.
        /// </summary>
        private static WebPagesFeatureConfiguration ToModel(WebPagesFeatureConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            return new WebPagesFeatureConfiguration(
                SpaceFeatureToggle.FromBool(dto.Enabled),
                dto.RootFolder.SomeIfNotNullOrEmptyString()
            );
        }

        /// <summary>
        /// Builds the model feature by feature through setters. Each nested ToModel validates its
        /// own section, so a DTO missing any section throws ArgumentNullException instead of
        /// returning a model.
        /// </summary>
        public static ServerSpaceFeatures ToModel(SpaceFeaturesConfigurationDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            var serverSpaceFeatures = new ServerSpaceFeatures();
            serverSpaceFeatures.SetDataCatalog(ToModel(dto.Catalog));
            serverSpaceFeatures.SetTasks(ToModel(dto.Tasks));
            serverSpaceFeatures.SetApiServer(ToModel(dto.ApiServer));
            serverSpaceFeatures.SetWebFiles(ToModel(dto.Files));
            serverSpaceFeatures.SetSftpServer(ToModel(dto.SftpServer));
            serverSpaceFeatures.SetWebPages(ToModel(dto.WebPages));
            serverSpaceFeatures.SetWebAutomation(ToModel(dto.WebAutomation));
            serverSpaceFeatures.SetConnectors(ToModel(dto.Connectors));

            return serverSpaceFeatures;
        }
    }
}
