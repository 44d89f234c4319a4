/*
 * Kind of ticket: question, problem, incident or task, each with a Description that matches its
 * name.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ZendeskTicketType
    {
        [Description("Question")]
        Question = 0,
        [Description("Problem")]
        Problem = 1,
        [Description("Incident")]
        Incident = 2,
        [Description("Task")]
        Task = 3,
    }
}
