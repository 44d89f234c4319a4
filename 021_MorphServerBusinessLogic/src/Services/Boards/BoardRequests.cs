using Morph.Server.BusinessLogic.Boards;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Boards
{
    /// <summary>
    /// A new board of a space: its name and code, its sections, and who creates it.
    /// </summary>
    public class CreateBoardRequest
    {
        public string DisplayName { get; set; }

        public string BoardCode { get; set; }

        public List<BoardSection> Sections { get; set; }

        public InitiatorContext InitiatorContext { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>
    /// A board changed whole: the board (by id), its new name, code and sections, and who changes it.
    /// </summary>
    public class UpdateBoardRequest
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public string Code { get; set; }

        public List<BoardSection> Sections { get; set; }

        public InitiatorContext InitiatorContext { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>
    /// One section of a board replaced: the board and section ids, the new section, and who changes it.
    /// </summary>
    public class UpdateBoardSectionRequest
    {
        public Guid BoardId { get; set; }

        public Guid SectionId { get; set; }

        public BoardSection Section { get; set; }

        public InitiatorContext InitiatorContext { get; set; }

        public string UserName { get; set; }
    }
}
