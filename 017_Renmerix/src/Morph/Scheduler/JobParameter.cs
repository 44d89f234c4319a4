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
        internal string ml;

        /// <summary>
        /// The value, as text.
        /// </summary>
        internal string mm;

        /// <summary>
        /// A note on the parameter; empty when none.
        /// </summary>
        internal string mn;

        public JobParameter(string name, string value, string description)
        {
            ml = name;
            mm = value;
            mn = description ?? string.Empty;
        }

        public JobParameter(string name, string value) : this(name, value, string.Empty)
        {
        }

        public string Key => ml;
        public string Name => ml;
        public string Value => mm;
        public string Description => mn;

        /// <summary>
        /// The parameter as "name=value".
        /// </summary>
        public string StringValue => $"{ml}={mm}";

        public XElement XmlSerialize()
            => new XElement(XName.Get("Parameter"),
                new XAttribute(XName.Get("Name"), ml ?? string.Empty),
                new XAttribute(XName.Get("Value"), mm ?? string.Empty),
                new XAttribute(XName.Get("Description"), mn ?? string.Empty));

        /// <summary>
        /// Reads what XmlSerialize wrote; a missing Name or Value throws, a missing Description is
        /// empty.
        /// </summary>
        public static JobParameter XmlDeserialize(XElement element)
            => new JobParameter(
                element.Attribute(XName.Get("Name")).Value,
                element.Attribute(XName.Get("Value")).Value,
                element.Attribute(XName.Get("Description"))?.Value ?? string.Empty);

        public JobParameter Clone() => new JobParameter(ml, mm, mn);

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
