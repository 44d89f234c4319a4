/*
 * Settable holder for a chart dataset result that starts as an empty stream with an empty content
 * type and a length of -1.
 */
using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Boards;
public class BoardChartDatasetResult
{
    public Stream DatasetStream { get; set; } = Stream.Null;

    public string ContentType { get; set; } = string.Empty;

    public long ContentLength { get; set; } = -1;

    public string? FileName { get; set; }

    public DateTimeOffset? LastModified { get; set; }
}
