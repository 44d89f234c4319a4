/*
 * Holds a list of board entities together with a total count and a flag telling whether more
 * remain.
 */
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Services.Boards
{
    public class ListBoardResult
    {
        public List<Morph.Server.BusinessLogic.Boards.BoardEntity> Boards { get; set; } = new List<Morph.Server.BusinessLogic.Boards.BoardEntity>();

        public int TotalCount { get; set; }

        public bool HasMore { get; set; }
    }
}
