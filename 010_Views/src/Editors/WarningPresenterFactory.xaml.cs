/*
 * Creates a WarningCallErrorPanel presenter, passing it the event cast to Warning (null for other
 * event kinds) and the remaining arguments.
 */
using Morph.CSContracts;
using Morph.CSContracts.Errors;

namespace Editors
{
    internal sealed class WarningPresenterFactory : dje_zLPJHX7VT4HME7ED6P2GEARKPK4SA_ejd
    {
        #region Public Methods

        protected override PresenterResult CreatePresenter(RuntimeEvent e, ErrorPresentation s, Project v, string x)
        {
            return new WarningCallErrorPanel(e as Warning, s, v, x);
        }

        #endregion
    }

}
