/*
 * Describes whether a country has states. The abstract base has a protected constructor, and its
 * two nested sealed cases are KnownStatesList, which holds a StatesList's states and caption, and
 * NoStateRequired, which carries no data. Callers tell the two apart by checking the type.
 */
using System;
using System.Linq;

namespace Morph.CSContracts.ReferenceBooks.Countries;

public abstract class CountryStates
{
    protected CountryStates()
    {
    }

    public sealed class KnownStatesList : CountryStates
    {
        /// <summary>
        /// A null statesList, null States or null Caption each throws ArgumentNullException, with
        /// States checked first.
        /// </summary>
        public KnownStatesList(StatesList statesList)
        {
            var listStates = statesList?.States;
            if (listStates == null)
            {
                throw new ArgumentNullException(dw.alr(14843632) /* statesList */);
            }
            this.states = listStates;
            var listCaption = statesList?.Caption;
            if (listCaption == null)
            {
                throw new ArgumentNullException(dw.alr(14843643) /* Caption */);
            }
            this.caption = listCaption;
        }

        public State[] States
        {
            get { return states; }
        }
        private readonly State[] states;

        public string Caption
        {
            get { return caption; }
        }
        /// <summary>
        /// The constructor always replaces this initial value with a non-null caption.
        /// </summary>
        private readonly string caption = string.Empty;

        /// <summary>
        /// Matches with ordinal, case-insensitive comparison and returns null if nothing matches.
        /// SingleOrDefault throws InvalidOperationException if two states share the code, for
        /// example "ca" and "CA".
        /// </summary>
        public State FindByTwoLetterCode(string twoLetterCode)
        {
            return States.SingleOrDefault(s => string.Equals(s.TwoLetterCode, twoLetterCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class NoStateRequired : CountryStates
    {
    }
}
