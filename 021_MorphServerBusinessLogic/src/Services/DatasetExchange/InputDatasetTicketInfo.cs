namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Result of staging server-provided input for a step: the dataset-exchange ticket (in the executing
/// agent host's store) plus its estimated size.
/// </summary>
public sealed record InputDatasetTicketInfo(string Ticket, long? EstimatedSize);
