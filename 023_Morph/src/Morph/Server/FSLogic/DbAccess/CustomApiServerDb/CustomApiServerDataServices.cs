using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.DataServiceRequests;
using Morph.Server.FSLogic.Models.CustomApiServer.DbEntities;
using Morph.Server.FSLogic.Models.DynamicLicenses;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb
{
    /// <summary>
    /// The one environment row of a space's API server; a change names the row version it read.
    /// </summary>
    public sealed class EnvironmentsDataService : IEnvironmentsDataService
    {
        private readonly SQLiteConnection connection;

        public EnvironmentsDataService(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public FSharpOption<EnvironmentEntity> Get()
        {
            using var command = new SQLiteCommand("SELECT ConfigurationXml, LastUpdated, RowVersion FROM Environments LIMIT 1", this.connection);
            using var reader = command.ExecuteReader();
            if (!reader.Read())
            {
                return FSharpOption<EnvironmentEntity>.None;
            }
            return FSharpOption<EnvironmentEntity>.Some(new EnvironmentEntity(XDocument.Parse(reader.GetString(0)),
                DateTimeOffset.FromUnixTimeMilliseconds(reader.GetInt64(1)).UtcDateTime, DocumentVersion.FromString(reader.GetString(2))));
        }

        public EnvironmentEntity Add(CreateEnvironmentDataRequest request)
        {
            var entity = NewEntity(request.ConfigurationXml);
            Execute("INSERT INTO Environments (ConfigurationXml, LastUpdated, RowVersion) VALUES (@xml, @updated, @version)", entity);
            return entity;
        }

        /// <summary>
        /// Writes the new settings; an IfMatch version that differs from the stored row's is refused. With no
        /// row stored yet, the settings are added.
        /// </summary>
        public EnvironmentEntity Update(UpdateEnvironmentDataRequest request)
        {
            var current = Get();
            if (current == null)
            {
                return Add(new CreateEnvironmentDataRequest(request.ConfigurationXml));
            }
            if (request.RowVersion is DocumentVersionMatchCondition.IfMatch ifMatch && !current.Value.RowVersion.Equals(ifMatch.documentVersion))
            {
                throw new ApiPreconditionFailedException("Environment was changed");
            }
            var entity = NewEntity(request.ConfigurationXml);
            Execute("UPDATE Environments SET ConfigurationXml = @xml, LastUpdated = @updated, RowVersion = @version", entity);
            return entity;
        }

        // The row version is the settings document's own version (the one the web console gives as the ETag a change
        // names); a document without one gets a new version.
        private static EnvironmentEntity NewEntity(XDocument configurationXml) =>
            new EnvironmentEntity(configurationXml, DateTime.UtcNow, configurationXml.Root?.Attribute("DocumentVersion") is { } version
                ? DocumentVersion.FromString(version.Value) : DocumentVersion.GenerateNew());

        private void Execute(string sql, EnvironmentEntity entity)
        {
            using var command = new SQLiteCommand(sql, this.connection);
            command.Parameters.AddWithValue("@xml", entity.ConfigurationXml.ToString(SaveOptions.DisableFormatting));
            command.Parameters.AddWithValue("@updated", new DateTimeOffset(entity.LastUpdated).ToUnixTimeMilliseconds());
            command.Parameters.AddWithValue("@version", entity.RowVersion.AsString());
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The metrics of the endpoints as one snapshot: saving one replaces the one stored.
    /// </summary>
    public sealed class EndpointMetricsDataService : IEndpointMetricsDataService
    {
        private readonly SQLiteConnection connection;

        public EndpointMetricsDataService(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public EndpointMetricsXmlSnapshot GetSnapshot()
        {
            var metrics = new Dictionary<string, XDocument>();
            using var command = new SQLiteCommand("SELECT EndpointId, MetricsXml FROM EndpointMetrics", this.connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                metrics[reader.GetString(0)] = XDocument.Parse(reader.GetString(1));
            }
            return new EndpointMetricsXmlSnapshot(metrics);
        }

        public void SaveSnapshot(EndpointMetricsXmlSnapshot snapshot)
        {
            using (var delete = new SQLiteCommand("DELETE FROM EndpointMetrics", this.connection))
            {
                delete.ExecuteNonQuery();
            }
            foreach (var kv in snapshot.Metrics)
            {
                using var insert = new SQLiteCommand("INSERT INTO EndpointMetrics (EndpointId, MetricsXml) VALUES (@id, @xml)", this.connection);
                insert.Parameters.AddWithValue("@id", kv.Key);
                insert.Parameters.AddWithValue("@xml", kv.Value.ToString(SaveOptions.DisableFormatting));
                insert.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The versions of the stored documents, by name.
    /// </summary>
    public sealed class StorageVersionsRepository : IStorageVersionsRepository
    {
        private readonly SQLiteConnection connection;

        public StorageVersionsRepository(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public FSharpOption<StorageVersionDbEntity> GetByName(string name)
        {
            using var command = new SQLiteCommand("SELECT Name, Version FROM StorageVersions WHERE Name = @name", this.connection);
            command.Parameters.AddWithValue("@name", name);
            using var reader = command.ExecuteReader();
            return reader.Read()
                ? FSharpOption<StorageVersionDbEntity>.Some(new StorageVersionDbEntity(reader.GetString(0), reader.GetInt32(1)))
                : FSharpOption<StorageVersionDbEntity>.None;
        }
    }
}
