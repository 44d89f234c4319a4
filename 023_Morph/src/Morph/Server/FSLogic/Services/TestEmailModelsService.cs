/*
 * Maps a template name and a sample name to a test email model. TaskFailed goes to its sample
 * builder, and fixed models are built for the other two templates.
 */
using System;

using Morph.Server.FSLogic.Models.EmailModels;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public class TestEmailModelsService
    {
        public EmailTemplate GetTestModel(string templateName, string sampleDataName)
        {
            // Checked first, so a null sample name fails even for templates that ignore it.
            if (sampleDataName == null)
            {
                throw new Exception("sampleDataName is null");
            }
            else
            {
                if (templateName == "TaskFailed")
                {
                    return TaskFailedTestModels.GetModel(sampleDataName);
                }
                else if (templateName == "TestMailOne")
                {
                    return EmailTemplate.NewTestMailOne(new TestMailOneEmailModel(new DateTime(2021, 11, 20, 10, 15, 11).ToUniversalTime()));
                }
                else if (templateName == "VerifyMailSettings")
                {
                    // Uses the same model type and timestamp as TestMailOne; only the template
                    // case differs.
                    return EmailTemplate.NewVerifyMailSettings(new TestMailOneEmailModel(new DateTime(2021, 11, 20, 10, 15, 11).ToUniversalTime()));
                }
                else
                {
                    throw new Exception("test model not supported");
                }
            }
        }
    }
}
