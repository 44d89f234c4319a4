/*
 * Maps a report DTO to editable metadata. The id and name are copied. The report type is reduced
 * to two cases, and only a Power BI report is marked as supporting filters in the URL.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.CSContracts;
	using Morph.DataDrivers.PowerBi.Client.Dto;
	using System;

	public sealed class PowerBiAssetReportMetadata
	{
		private string id;

		private string name;

		private bool supportsFiltersInUrl;

		private PowerBiReportType powerBiReportType;

		public PowerBiAssetReportMetadata(ReportMetadataDto dto)
		{
			// The fields start empty, but the null check below throws before the constructor
			// finishes, so no half-built object is returned.
			this.id = string.Empty;
			this.name = string.Empty;
			if (dto == null)
			{
				throw new ArgumentNullException(nameof(dto));
			}
			this.Id = dto.Id;
			this.Name = dto.Name;
			this.SupportsFiltersInUrl = dto.ReportType == ReportType.PowerBIReport;
			// Any ReportType value other than PowerBIReport is classed as PaginatedReport.
			this.PowerBiReportType = dto.ReportType == ReportType.PowerBIReport ? PowerBiReportType.PowerBiReport : PowerBiReportType.PaginatedReport;
		}

		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public PowerBiReportType PowerBiReportType
		{
			get
			{
				return this.powerBiReportType;
			}
			set
			{
				this.powerBiReportType = value;
			}
		}

		public bool SupportsFiltersInUrl
		{
			get
			{
				return this.supportsFiltersInUrl;
			}
			set
			{
				this.supportsFiltersInUrl = value;
			}
		}
	}
}
