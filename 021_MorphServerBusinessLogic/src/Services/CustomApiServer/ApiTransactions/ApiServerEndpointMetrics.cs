/*
 * Tracks request statistics for one endpoint: a count of requests held in time buckets over a
 * sliding window, and the latest request and failure timestamps. Every read and write of the three
 * mutable fields happens under one lock, so a snapshot from GetCalculated or ToXml never mixes old
 * and new values. GetCalculated asks the buckets for the count as seen at the given moment. ToXml
 * and FromXml persist the state together with a version attribute, and FromXml rejects any
 * document whose version differs.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using System;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ApiServerEndpointMetrics
    {
        /// <summary>
        /// Written as an attribute by ToXml and checked by FromXml, so a change to the XML layout
        /// needs a new value here.
        /// </summary>
        private const int Version = 1;
        private const string XmlElementName = "Metrics";
        /// <summary>
        /// Guards the bucket counter and both timestamps together.
        /// </summary>
        private readonly object _lock = new object();
        private TimeBuckets _requestLast24H;
        private FSharpOption<DateTime> _lastRequest = FSharpOption<DateTime>.None;
        private FSharpOption<DateTime> _lastFailure = FSharpOption<DateTime>.None;

        internal ApiServerEndpointMetrics(TimeSpan bucketDuration, TimeSpan windowLength)
        {
            _requestLast24H = new TimeBuckets(bucketDuration, windowLength);
        }

        /// <summary>
        /// Defaults to 30-minute buckets spanning a 24-hour window.
        /// </summary>
        public ApiServerEndpointMetrics() : this(TimeSpan.FromMinutes(30), TimeSpan.FromHours(24))
        {
        }

        public CustomEndpointMetrics GetCalculated(DateTime dateTime)
        {
            lock (_lock)
            {
                return new CustomEndpointMetrics(
                    last24H: _requestLast24H.CurrentValue(dateTime),
                    lastRequest: _lastRequest,
                    lastFailure: _lastFailure);
            }
        }

        public void IncrementLastRequest(DateTime dateTimeUtc)
        {
            lock (_lock)
            {
                // The timestamp only moves forward: an event reported late with an earlier time,
                // such as 10:00 arriving after 10:05, leaves 10:05 in place but is still counted
                // below.
                if (_lastRequest.IsNone() || (_lastRequest.IsSome() && _lastRequest.Value < dateTimeUtc))
                {
                    _lastRequest = new FSharpOption<DateTime>(dateTimeUtc);
                }

                _requestLast24H.IncrementCounter(dateTimeUtc);
            }
        }

        public void IncrementLastFailure(DateTime dateTimeUtc)
        {
            lock (_lock)
            {
                if (_lastFailure.IsNone() || (_lastFailure.IsSome() && _lastFailure.Value < dateTimeUtc))
                {
                    _lastFailure = new FSharpOption<DateTime>(dateTimeUtc);
                }

                // A failure also counts as a request, so it advances the last-request time and the
                // window counter as well. Calling both increment methods for one request would
                // count it twice.
                if (_lastRequest.IsNone() || (_lastRequest.IsSome() && _lastRequest.Value < dateTimeUtc))
                {
                    _lastRequest = new FSharpOption<DateTime>(dateTimeUtc);
                }

                _requestLast24H.IncrementCounter(dateTimeUtc);
            }
        }

        public XDocument ToXml()
        {
            var result = new XElement(XmlElementName);
            // Reads all fields in one locked section so the XML reflects a single consistent
            // state.
            lock (_lock)
            {
                result.AddAttribute(nameof(Version), Version);
                result.AddRoundtripDateTimeElement("LastRequest", this._lastRequest.AsNullable());
                result.AddRoundtripDateTimeElement("LastFailure", this._lastFailure.AsNullable());
                result.Add(this._requestLast24H.ToXml("Last24H"));
            }
            return new XDocument(
                result
                );
        }

        public static ApiServerEndpointMetrics FromXml(XDocument doc)
        {
            if (doc?.Root == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            var node = doc.Root;

            var ver = node.GetXAttributeIntValue(nameof(Version));
            // A missing or different version stops loading with an exception instead of reading
            // fields in an unknown layout.
            if (ver != Version) throw new Exception("Wrong ApiServerEndpointMetrics xml version");

            // The parameterless constructor first builds default buckets, and the deserialized
            // ones then replace them. An absent date element becomes None.
            return new ApiServerEndpointMetrics
            {
                _lastRequest = node.GetXElementRoundtripDateTimeValue("LastRequest").SomeIfNotNullNullable(),
                _lastFailure = node.GetXElementRoundtripDateTimeValue("LastFailure").SomeIfNotNullNullable(),
                _requestLast24H = TimeBuckets.FromXml(node.Element("Last24H")),
            };
        }
    }
}
