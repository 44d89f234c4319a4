/*
 * Holds how a Slack bot action picks its target channel: a fixed channel chosen from a list, the
 * value of a named parameter, or the first value of a named column. Type selects which string
 * property is meaningful, and name collection, validation, XML read and save, equality, display
 * and runtime lookup all branch on Type and use only that mode's property. In XML all three modes
 * share one "Value" attribute, holding the channel ID, parameter name or column name, with the
 * channel name stored separately for the list mode. GetTextValue resolves the channel at run time,
 * and SafeGetTextValue wraps it to return null on failure.
 */
namespace Morph.CSContracts.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    public class SlackBotChannelSelection : IXmlPersistable
    {
        public SlackBotChannelSelection()
        {
        }

        public SlackBotChannelSelectionType Type { get; set; }
        public string ParameterName { get; set; } = string.Empty;
        public string ColumnName { get; set; } = string.Empty;
        public string ChannelName { get; set; } = string.Empty;
        public string ChannelId { get; set; } = string.Empty;

        /// <summary>
        /// Only the column mode contributes a name; other modes leave the list untouched, even if
        /// ColumnName still holds an earlier value.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                names.Add(this.ColumnName);
            }
        }

        /// <summary>
        /// Only the parameter mode contributes a name, mirroring CollectColumnNames.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                names.Add(this.ParameterName);
            }
        }

        /// <summary>
        /// The list mode needs no checks. In column mode the return value reflects only the
        /// required-string check; column existence is checked only when MetaDataset.IsCalculated
        /// returns true for the given metaDataset, and a failure there is reported through res
        /// without changing the result. Types outside the three known ones return true.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, string fieldName, ParameterCollection parameters, MetaDataset? metaDataset = null)
        {
            if (this.Type == SlackBotChannelSelectionType.PickFromList)
            {
                return true;
            }

            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                return ValidationUtil.ValidateRequiredParameterProperty(res, this.ParameterName, @"Parameter Name", parameters);
            }

            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                if (!ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, @"Column", false))
                {
                    return false;
                }

                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset?.Dataset, this.ColumnName);
                }
            }

            return true;
        }

        public void Read(XElement data)
        {
            // A missing Type attribute falls back to PickFromList. Properties not belonging to the
            // read mode are not reset, so they keep whatever they held before Read.
            this.Type = XmlUtil.GetXAttributeEnumValue(data, nameof(this.Type), SlackBotChannelSelectionType.PickFromList);
            if (this.Type == SlackBotChannelSelectionType.PickFromList)
            {
                this.ChannelName = XmlUtil.GetXAttributeValue(data, nameof(this.ChannelName));
                // The channel ID is stored under the shared "Value" attribute rather than one
                // named ChannelId; Save writes it the same way.
                this.ChannelId = XmlUtil.GetXAttributeValue(data, "Value");
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                this.ParameterName = XmlUtil.GetXAttributeValue(data, "Value");
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                this.ColumnName = XmlUtil.GetXAttributeValue(data, "Value");
            }
        }

        public XElement Save(string name)
        {
            var output = new XElement(name);

            // Type is written first, then only the attributes for that mode; values belonging to
            // the other modes are left out of the XML.
            output.Add(XmlUtil.CreateAttribute(nameof(this.Type), this.Type));

            if (this.Type == SlackBotChannelSelectionType.PickFromList)
            {
                output.Add(
                    XmlUtil.CreateAttribute(nameof(this.ChannelName), this.ChannelName),
                    XmlUtil.CreateAttribute("Value", this.ChannelId));
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                output.Add(XmlUtil.CreateAttribute("Value", this.ParameterName));
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                output.Add(XmlUtil.CreateAttribute("Value", this.ColumnName));
            }

            return output;
        }

        public SlackBotChannelSelection Clone()
        {
            // https://stackoverflow.com/questions/3639748/clone-or-copy-a-c-sharp-object
            // MemberwiseClone" does a shallow copy, but there's no need to do a deep copy because
            // all of the members are strings, which are immutable and also reference types.
            return (SlackBotChannelSelection)this.MemberwiseClone();
        }

        /// <summary>
        /// Two selections are equal only if their Type matches and the property or properties used
        /// by that Type match; unused properties are ignored, so a list selection compares
        /// ChannelId and ChannelName but not ParameterName. An unknown Type is never equal, even to
        /// the same instance.
        /// </summary>
        public bool Equals(SlackBotChannelSelection? other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Type != other.Type)
            {
                return false;
            }

            if (this.Type == SlackBotChannelSelectionType.PickFromList)
            {
                return
                    this.ChannelId == other.ChannelId
                    && this.ChannelName == other.ChannelName;
            }

            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                return
                    this.ParameterName == other.ParameterName;
            }

            if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                return
                    this.ColumnName == other.ColumnName;
            }

            return false;
        }


        /// <summary>
        /// Produces display text per mode; for example a list selection named general with ID C1
        /// gives "general (C1)". Unknown types give an empty string.
        /// </summary>
        public string ToString(string wrap = "")
        {
            return this.Type switch
            {
                SlackBotChannelSelectionType.PickFromList => $@"{this.ChannelName} ({this.ChannelId})",
                SlackBotChannelSelectionType.ChannelNameAsParameter => $@"{this.ParameterName.ParameterName()}",
                SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue => $@"Name of first value from {this.ColumnName.ColumnName()}",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Get a textual value we can use when sending a message to the channel
        /// </summary>
        /// <param name="parameters">A ParameterCollection that might be referenced: GetTextValue() may be called during the execution of an action. Any ChannelNameAsParameter type channel selection will use this collection to find the named parameter to read from.</param>
        /// <param name="metaDataset">Will be non null if called from an action that has a table as an input. ChannelNameAsFirstColumnValue uses the column identified to read the first value from in this Dataset.</param>
        /// <param name="returnName">True to return the Channel's name, false to return the Channel's ID</param>
        /// <returns></returns>
        /// <exception cref="Exception">The named parameter could not be found.</exception>
        public string? GetTextValue(ParameterCollection parameters, MetaDataset? metaDataset = null, bool returnName = false)
        {
            // Stays null when the type is unknown, or when the named parameter exists but is
            // neither text-evaluated nor evaluated.
            string? output = null;

            if (this.Type == SlackBotChannelSelectionType.PickFromList)
            {
                output = returnName ? this.ChannelName : this.ChannelId;
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)
            {
                // A missing parameter is an error, not a null result; callers that must not throw
                // use SafeGetTextValue.
                Morph.CSContracts.Parameters.ParameterBase? parameterPair = parameters.FindByName(this.ParameterName);

                if (parameterPair == null)
                {
                    throw new Exception("Missing or unevaulated parameter: " + this.ParameterName);
                }

                // Evaluated text takes priority over converting an evaluated value to a string.
                if (parameterPair.IsEvaluatedText)
                {
                    output = parameterPair.EvaluatedTextValue;
                }
                else if (parameterPair.IsEvaluated)
                {
                    output = parameterPair.EvaluatedValueToString();
                }
            }
            else if (this.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)
            {
                // The returnName flag has no effect here or in the parameter mode; in both the
                // resolved text is returned as is. A cell that holds nothing yields an empty
                // string instead of null.
                Cell cell = MetaDataset.GetFirstValue(metaDataset, this.ColumnName);
                output = cell.IsNothing ? string.Empty : cell.ToString();
            }

            return output;
        }

        /// <summary>
        /// Swallows any exception from GetTextValue, including the missing-parameter one, and
        /// returns null. It always gets the channel ID form in list mode because returnName is left
        /// at false.
        /// </summary>
        public string? SafeGetTextValue(ParameterCollection parameters, MetaDataset? metaDataset = null)
        {
            try
            {
                return this.GetTextValue(parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }
    }
}
