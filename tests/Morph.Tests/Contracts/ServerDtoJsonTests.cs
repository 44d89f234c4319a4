using System;
using Morph.Server.Dto.Boards;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Newtonsoft.Json;
using Xunit;

namespace Morph.Tests.Contracts;

public class ServerDtoJsonTests
{
    // Newtonsoft reads a type with a string TypeConverter from a JSON string through that converter.
    [Fact]
    public void Reads_a_due_date_range_through_its_converter()
    {
        var range = JsonConvert.DeserializeObject<DateRangeIssueFilterDto>("\"2024-01-01 .. 2024-01-31\"");

        Assert.Equal(new DateTime(2024, 1, 1), range.From);
        Assert.Equal(new DateTime(2024, 1, 31), range.Till);
    }

    [Fact]
    public void Refuses_a_due_date_range_without_two_dates()
    {
        Assert.Throws<JsonSerializationException>(
            () => JsonConvert.DeserializeObject<DateRangeIssueFilterDto>("\"2024-01-01\""));
    }

    // The status code map goes out as a JSON object keyed by the codes' wire names and comes back into the
    // DTO's own map, which still reads a code left out as Fire.
    [Fact]
    public void Status_code_map_round_trips_and_keeps_its_default()
    {
        var condition = new WebResponseTriggerConditionDto { Type = TriggerConditionTypeDto.StatusCodeChanged };
        condition.StatusCodeMap[HttpCodeGroupDto.Group500] = TriggerActionDto.Ignore;

        var json = JsonConvert.SerializeObject(condition);
        Assert.Contains("\"statusCodeMap\":{\"500\":\"ignore\"}", json);

        var back = JsonConvert.DeserializeObject<WebResponseTriggerConditionDto>(json);
        Assert.Equal(TriggerActionDto.Ignore, back.StatusCodeMap[HttpCodeGroupDto.Group500]);
        Assert.Equal(TriggerActionDto.Fire, back.StatusCodeMap[HttpCodeGroupDto.Group400]);
        Assert.Single(back.StatusCodeMap);
    }
}
