using System;

namespace Morph.Server.FSLogic.Models.EmailModels
{
    public sealed partial class TestMailOneEmailModel
    {
        public TestMailOneEmailModel(DateTime serverTime)
        {
            this.serverTime = serverTime;
        }
    }
}
