/*
 * Issue command that archives one issue, given by a board and an issue ID, both of which may come
 * from a fixed value, a parameter or an input column. Validation, parameter and column collection,
 * XML reading and saving, and cloning each handle the board first and then the issue ID. The board
 * is stored under the element name "table" and the ID under "issueId"; Read and Save use the same
 * names. The short description names only the board, while the generated documentation also gives
 * the resolved issue ID.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using System;
using Morph.CSContracts.Util;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("boardissuecommand-archiveissue")]
    [ActionCapability(ActionCapability.ArchiveIssue)]
    public class IssueCommandArchiveIssue : IssueCommandBase
    {
        private TypifiedNamedValue _board = new TypifiedNamedValue();
        private TypifiedText _issueId = new TypifiedText(TypifiedTextType.Text);


        public IssueCommandArchiveIssue(IssueCommandAction action)
            : base(action)
        {
        }

        public TypifiedNamedValue Board
        {
            get
            {
                return _board;
            }

            set
            {
                _board = value;
            }
        }

        public TypifiedText IssueId
        {
            get
            {
                return _issueId;
            }

            set
            {
                _issueId = value;
            }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both checks use the action's module parameters, not the parameters argument passed
            // in.
            Board.ValidateProperties(res, "table",  Action.Module.Parameters, FirstInput);

            _issueId.ValidateProperties(res, "IssueId", true, Action.Module.Parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // Only the board is named here; the issue ID appears only in the generated
            // documentation.
            return "Archives issue: " + Board.ToString("board", "input");
        }


        public override void CollectParameterNames(List<string> refParameterNames)
        {
            Board.CollectParameterNames(refParameterNames);
            _issueId.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            Board.CollectColumnNames(refColumnNames);
            _issueId.CollectColumnNames(refColumnNames);
        }


        public override void Read(XElement data)
        {
            // Element names must match those written by Save or the values are lost on reload.
            this.Board.Read(data.Element("table"));
            this._issueId.Read(data.Element("issueId"));
        }

        public override XElement Save(string name)
        {
            var res = new XElement(name);
            res.Add(
            	Board.Save("table"),
            	this._issueId.Save("issueId"));
            return res;
        }

        public override IssueCommandBase Clone(IssueCommandAction action)
        {
            // Both values are cloned so the copy shares neither object with this command.
            return new IssueCommandArchiveIssue(action) { Board = this.Board.Clone(),   IssueId = this._issueId.Clone() };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The ID text is resolved against the action before it is quoted, for example
            // "Archives issue with ID "42" in table: " followed by the board text.
            step.Description.AddText("Archives issue with ID \"" + IssueId.GetTextValue(Action) + "\" in table: " + Board.ToString("board", "input"));
        }
    }
}
