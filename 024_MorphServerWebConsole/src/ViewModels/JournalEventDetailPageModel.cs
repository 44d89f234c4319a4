/*
 * Page model for one journal event: the base Id plus a ReturnTo value and a payload string, all
 * set once in the constructor.
 */
namespace Morph.Server.WebConsole.ViewModels
{
    public sealed class JournalEventDetailPageModel : DefaultModelWithId
    {
        public string ReturnTo { get; }
        public string Payload { get; }

        public JournalEventDetailPageModel(string id, string returnTo, string payload) : base(id)
        {
            this.ReturnTo = returnTo;
            this.Payload = payload;
        }
    }
}
