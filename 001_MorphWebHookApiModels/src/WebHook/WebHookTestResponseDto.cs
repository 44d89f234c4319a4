/*
 * Outcome of a webhook test. IsSuccess starts as true and the step list starts empty, and each
 * TestStep gives a name, an error code and a message.
 */
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class WebHookTestResponseDto
    {
        public bool IsSuccess { get; set; } = true;

        public List<TestStep> StepsPerformed { get; set; } = new List<TestStep>();
    }

    public class TestStep
    {
        public string StepName { get; set; }

        public GatewayErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
