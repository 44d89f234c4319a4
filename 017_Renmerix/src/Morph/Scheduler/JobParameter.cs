using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// A named parameter value given to a job's project when it runs.
    /// </summary>
    [Serializable]
    public class JobParameter
    {
        /// <summary>
        /// The name.
        /// </summary>
        internal string _name;

        /// <summary>
        /// The value, as text.
        /// </summary>
        internal string _value;

        /// <summary>
        /// A note on the parameter; empty when none.
        /// </summary>
        internal string _description;

        public JobParameter(string name, string value, string description)
        {
            _name = name;
            _value = value;
            _description = description ?? string.Empty;
        }

        public JobParameter(string name, string value) : this(name, value, string.Empty)
        {
        }

        public string Key => _name;
        public string Name => _name;
        public string Value => _value;
        public string Description => _description;

        /// <summary>
        /// The parameter as "name=value".
        /// </summary>
        public string StringValue => $"{_name}={_value}";

        public XElement XmlSerialize()
            => new XElement(XName.Get("Parameter"),
                new XAttribute(XName.Get("Name"), _name ?? string.Empty),
                new XAttribute(XName.Get("Value"), _value ?? string.Empty),
                new XAttribute(XName.Get("Description"), _description ?? string.Empty));

        /// <summary>
        /// Reads what XmlSerialize wrote; a missing Name or Value throws, a missing Description is
        /// empty.
        /// </summary>
        public static JobParameter XmlDeserialize(XElement element)
            => new JobParameter(
                element.Attribute(XName.Get("Name")).Value,
                element.Attribute(XName.Get("Value")).Value,
                element.Attribute(XName.Get("Description"))?.Value ?? string.Empty);

        public JobParameter Clone() => new JobParameter(_name, _value, _description);

        public override string ToString() => StringValue;
    }

    /// <summary>
    /// A job's parameters, in their order.
    /// </summary>
    [Serializable]
    public class JobParameterCollection : ObservableCollection<JobParameter>
    {
        public JobParameterCollection()
        {
        }

        public JobParameterCollection(IEnumerable<JobParameter> parameters) : base(parameters)
        {
        }

        /// <summary>
        /// Adds the parameter that a Parameter element of a job file holds.
        /// </summary>
        public void Add(XElement parameterElement) => Add(JobParameter.XmlDeserialize(parameterElement));

        public JobParameterCollection Clone() => new JobParameterCollection(this.Select(p => p.Clone()));
    }
}
