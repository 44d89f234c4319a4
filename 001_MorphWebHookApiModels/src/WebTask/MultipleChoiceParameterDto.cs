/*
 * Multiple-choice WebTask parameter that builds on the fixed-list parameter and sets its own
 * control type. It checks that a default value, split by Separator, contains only allowed values
 * and each of them at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.WebHook.ApiModels.Exceptions;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class MultipleChoiceParameterDto : FixedListParameterDto
    {
        public string Separator { get; set; } = ",";

        public MultipleChoiceParameterDto()
        {
            Control = ControlType.MultipleChoice;
        }

        public override void ValidateParameterValue(ValidationException validationException)
        {
            // This lookup of allowed values is keyed by the Value of each ValuesToLabelsMap entry,
            // and entries are removed as they match.
            var values = ValuesToLabelsMap.ToDictionary(pair => pair.Value, pair => pair);
            if (DefaultValue != null)
            {
                var pos = 0;
                while (pos < DefaultValue.Length)
                {
                    string val = null;
                    // Takes one piece of the default at a time. For "a,b" with the separator ",",
                    // the first pass finds the separator at 1, takes "a" and moves to 2, and the
                    // second pass finds none and takes "b". A trailing separator ends the loop
                    // without checking an empty piece.
                    var sepPos = DefaultValue.IndexOf(Separator, pos, StringComparison.InvariantCulture);
                    if (sepPos == -1)
                    {
                        val = DefaultValue.Substring(pos);
                        //Will exit loop
                        pos = DefaultValue.Length;
                    }
                    else
                    {
                        val = DefaultValue.Substring(pos, sepPos - pos);
                        pos = sepPos + Separator.Length;
                    }
                    // Because matched values are removed, "a,a" fails on its second "a", and only
                    // the first bad piece is reported.
                    if (!values.ContainsKey(val))
                    {
                        validationException.AddParameterError(Name,
                            $"Value '{val}' doesn't belong to list of allowed values");
                        //Break loop right away
                        pos = DefaultValue.Length;
                    }
                    else
                    {
                        values.Remove(val);
                    }
                }
            }
        }
    }
}
