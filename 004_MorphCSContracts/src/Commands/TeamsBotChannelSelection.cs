/*
 * Describes how a Teams channel is chosen: picked from a list, given as a URL, taken from a
 * parameter, or taken from the first value of a query column. Type selects which string field is
 * meaningful, and the other methods branch on it, so Read, Save, Equals, ToString and GetTextValue
 * use only the field for the current type. Save writes that field under a shared "id" attribute,
 * plus "team" for list picks, and Read maps it back by type. At run time GetTextValue resolves the
 * selection to a string, and SafeGetTextValue turns any failure into null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class TeamsBotChannelSelection : IXmlPersistable
    {
        /// <summary>
        /// Starts at the enum's zero value; Read uses PickFromList when the type attribute is
        /// missing.
        /// </summary>
        private TeamsBotChannelSelectionType _type;
        private string _parameterName = String.Empty;
        private string _columnName = String.Empty;
        private string _channelName = String.Empty;
        private string _channelUrl = string.Empty;
        private string _channelId = string.Empty;


        public TeamsBotChannelSelection()
        {
        }


        public TeamsBotChannelSelectionType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        public string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }


        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }


        public string ChannelName
        {
            get { return _channelName; }
            set { _channelName = value; }
        }


        public string ChannelUrl
        {
            get { return _channelUrl; }
            set { _channelUrl = value; }
        }


        public string ChannelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }


        /// <summary>
        /// Adds the column only in first-column mode, so callers can gather every column this
        /// selection depends on.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                names.Add(ColumnName);
            }
        }


        /// <summary>
        /// Reports the parameter dependency only in parameter mode; the other modes add nothing.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                names.Add(ParameterName);
            }
        }


        /// <summary>
        /// Returns false when the field the current type needs is missing, or in parameter mode
        /// when the required-parameter check fails; messages are added to res.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset? metaDataset = null)
        {
            if (Type == TeamsBotChannelSelectionType.PickFromList)
            {
                return ValidationUtil.ValidateRequiredStringProperty(res, ChannelName, "Team", false);
            }
            else if (Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                return ValidationUtil.ValidateRequiredStringProperty(res, ChannelUrl, "Channel Url", false);
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                return ValidationUtil.ValidateRequiredParameterProperty(res, ParameterName, "Channel Id parameter", parameters);
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                if (!ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Query Column", false))
                {
                    return false;
                }

                // Column existence is checked only once the input dataset has been calculated;
                // this check adds to res and does not change the return value.
                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName);
                }
            }
            // Reached after a passing column-name check, or for a Type outside the four handled
            // values, which gets no validation.
            return true;
        }


        public void Read(XElement data)
        {
            // Fields of the other modes are not reset, so reading into a reused instance leaves
            // their earlier values in place.
            Type = data.GetXAttributeEnumValue("type", TeamsBotChannelSelectionType.PickFromList);
            if (Type == TeamsBotChannelSelectionType.PickFromList)
            {
                ChannelName = data.GetXAttributeValue("team", true, false);
                ChannelId = data.GetXAttributeValue("id", true, false);
            }
            else if (Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                // URL, parameter name and column name share the "id" attribute, so the type must
                // be read first to know which field it fills.
                ChannelUrl = data.GetXAttributeValue("id", true, false);
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                ParameterName = data.GetXAttributeValue("id", true, false);
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                ColumnName = data.GetXAttributeValue("id", true, false);
            }
        }


        public XElement Save(string name)
        {
            var result = new XElement((XName)name);

            // The type attribute is always written, because Read needs it to interpret "id".
            result.Add(XmlUtil.CreateAttribute("type", Type));
            if (Type == TeamsBotChannelSelectionType.PickFromList)
            {
                result.Add(
                    XmlUtil.CreateAttribute("team", ChannelName),
                    XmlUtil.CreateAttribute("id", ChannelId));
            }
            else if (Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                result.Add(XmlUtil.CreateAttribute("id", ChannelUrl));
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                result.Add(XmlUtil.CreateAttribute("id", ParameterName));
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                result.Add(XmlUtil.CreateAttribute("id", ColumnName));
            }

            return result;
        }


        public TeamsBotChannelSelection Clone()
        {
            // A shallow copy is enough because every field is an enum or an immutable string.
            return (TeamsBotChannelSelection)this.MemberwiseClone();
        }


        public bool Equals(TeamsBotChannelSelection? other)
        {
            if (other is null)
            {
                return false;
            }

            // Different modes never compare equal, even when their stored strings match.
            if (Type != other.Type)
            {
                return false;
            }

            // Only the fields the current mode uses are compared, so leftover values in unused
            // fields do not affect equality.
            if (Type == TeamsBotChannelSelectionType.PickFromList)
            {
                return ChannelId == other.ChannelId && ChannelName == other.ChannelName;
            }
            else if (Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                return ChannelUrl == other.ChannelUrl;
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                return ParameterName == other.ParameterName;
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                return ColumnName == other.ColumnName;
            }
            // A Type outside the four handled values is never equal, even to an instance with the
            // same settings.
            return false;
        }


        /// <summary>
        /// Produces display text; wrap surrounds only the URL form, so a quote passed as wrap
        /// returns the URL between two quotes.
        /// </summary>
        public string ToString(string wrap = "")
        {
            switch (Type)
            {
                case TeamsBotChannelSelectionType.PickFromList:
                    // Shows the name and then the id, so a team named Sales with id 42 gives
                    // "Sales (42)".
                    return ChannelName + " (" + ChannelId + ")";
                case TeamsBotChannelSelectionType.ChannelUrl:
                    return wrap + ChannelUrl + wrap;
                case TeamsBotChannelSelectionType.IdAsParameter:
                    return ContractsUtil.ParameterName(ParameterName);
                case TeamsBotChannelSelectionType.IdAsFirstColumnValue:
                    return "First value of " + ContractsUtil.ColumnName(ColumnName);
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Resolves the selection to a string: a list pick returns the id, or the name when
        /// returnName is set, and URL mode returns the URL.
        /// </summary>
        public string? GetTextValue(ParameterCollection parameters, MetaDataset? metaDataset = null, bool returnName = false)
        {
            string? result = null;
            if (Type == TeamsBotChannelSelectionType.PickFromList)
            {
                result = returnName ? ChannelName : ChannelId;
            }
            else if (Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                result = ChannelUrl;
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                // A missing parameter throws; SafeGetTextValue is the variant that turns this into
                // null.
                var pb = parameters.FindByName(ParameterName);
                if (pb is null)
                {
                    throw new Exception("Could not find parameter '" + ParameterName);
                }
                // Evaluated text is preferred; a parameter that is neither evaluated text nor
                // evaluated leaves the result null.
                if (pb.IsEvaluatedText)
                {
                    result = pb.EvaluatedTextValue;
                }
                else if (pb.IsEvaluated)
                {
                    result = pb.EvaluatedValueToString();
                }
            }
            else if (Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                // metaDataset is taken as non-null in this mode; an empty first cell yields an
                // empty string rather than null.
                var cell = MetaDataset.GetFirstValue(metaDataset!, ColumnName);
                result = cell.IsNothing ? string.Empty : cell.ToString();
            }
            // Null is also returned for a Type outside the four handled values.
            return result;
        }


        /// <summary>
        /// Same as GetTextValue with returnName false, except that any exception, such as a missing
        /// parameter, yields null.
        /// </summary>
        public string? SafeGetTextValue(ParameterCollection parameters, MetaDataset? metaDataset = null)
        {
            try
            {
                return GetTextValue(parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }
    }
}
