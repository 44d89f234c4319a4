/*
 * Counts events over a sliding time window using a fixed ring of buckets, each covering a span of
 * minutes in the UTC time of day. IncrementCounter picks the bucket for the current minute,
 * restarts it if its last update came from an earlier pass around the ring, and returns the window
 * total. CurrentValue sums the buckets touched within the window. ToXml and FromXml carry the
 * durations and each bucket's count and last-modified time.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class TimeBuckets
    {
        private readonly long _bucketDurationMinutes;
        private readonly long _windowLenghtMinutes;

        private readonly BucketItem[] _bucketItems;

        private class BucketItem
        {
            public DateTime LastModified { get; private set; }

            private long _count;

            public long GetCount(DateTime lastModifiedSince) => LastModified >= lastModifiedSince ? _count : 0;

            public void Increment(DateTime lastModifiedSince, DateTime currentDateTime)
            {
                if (LastModified >= lastModifiedSince)
                {
                    _count++;
                }
                else
                {
                    // A bucket last touched before the cutoff holds a count from an earlier pass,
                    // so it restarts at 1 instead of adding to that count.
                    _count = 1;
                }

                this.LastModified = currentDateTime;
            }

            public XElement ToXml(string elName)
            {
                var el = new XElement(elName);

                el.Add(new XAttribute("Count", $"{_count}"));
                XmlUtil.AddDateTimeAttribute(el, "Modified", LastModified);

                return el;
            }

            public static BucketItem FromXml(XElement el)
            {
                if (el == null)
                {
                    throw new ArgumentNullException(nameof(el));
                }
                var b = new BucketItem();

                b._count = Int64.Parse(XmlUtil.GetXAttributeValue(el, "Count"));
                b.LastModified = XmlUtil.GetXAttributeDateTimeValue(el, "Modified").ToUniversalTime();

                return b;
            }
        }

        private static BucketItem[] GenerateBuckets(TimeSpan bucketDuration, TimeSpan windowLength)
        {
            // The bucket count is the window divided by the bucket length, rounded up: a 60-minute
            // window with 5-minute buckets gets 12, and a 7-minute window gets 2.
            var result = new BucketItem[(int)Math.Ceiling(windowLength.TotalMinutes / bucketDuration.TotalMinutes)];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = new BucketItem();
            }

            return result;
        }

        private TimeBuckets(long bucketDurationMinutes, long windowLengthMinutes, BucketItem[] bucketItems)
        {
            _bucketDurationMinutes = bucketDurationMinutes;
            _windowLenghtMinutes = windowLengthMinutes;
            _bucketItems = bucketItems;
        }

        public TimeBuckets(TimeSpan bucketDuration, TimeSpan windowLength) : this(
            (long)bucketDuration.TotalMinutes,
            (long)windowLength.TotalMinutes,
            GenerateBuckets(bucketDuration, windowLength))
        {
        }

        /// <summary>
        /// Minutes since UTC midnight divided by the bucket length: at 13:27 with 5-minute buckets,
        /// 807 / 5 = 161.
        /// </summary>
        private long BucketHash(DateTime dateTimeUtc, long bucketDurationMinutes) =>
            ((dateTimeUtc.Hour * 60) + dateTimeUtc.Minute) / bucketDurationMinutes;

        public long IncrementCounter(DateTime currentDateTimeUtc)
        {
            // The cutoff is one bucket shorter than the window. With a 60-minute window and
            // 5-minute buckets, at 13:27 the cutoff is 12:32; the same slot's previous span ended
            // by 12:30, so its count restarts, while writes since 13:25 keep adding.
            var lastModifiedWindow = currentDateTimeUtc
                .AddMinutes(-_windowLenghtMinutes)
                .AddMinutes(_bucketDurationMinutes);

            // 161 % 12 = 5, so 13:27 lands in slot 5.
            var bucketHash = this.BucketHash(currentDateTimeUtc, _bucketDurationMinutes) % _bucketItems.Length;
            this._bucketItems[bucketHash].Increment(lastModifiedWindow, currentDateTimeUtc);

            return this.CurrentValue(currentDateTimeUtc);
        }

        public long CurrentValue(DateTime currentDateTimeUtc)
        {
            // The full window applies here, so a bucket written 58 minutes ago still counts.
            var lastModifiedSince = currentDateTimeUtc.AddMinutes(-_windowLenghtMinutes);
            var result = 0L;
            for (var index = 0; index < _bucketItems.Length; index++)
            {
                var bucketItem = _bucketItems[index];
                result += bucketItem.GetCount(lastModifiedSince);
            }

            return result;
        }

        public XElement ToXml(string elName) => new XElement(elName,
            new XAttribute("BucketMins", $"{_bucketDurationMinutes}"),
            new XAttribute("WindowMins", $"{_windowLenghtMinutes}"),
            _bucketItems.Select(b => b.ToXml("Bucket")));

        public static TimeBuckets FromXml(XElement el)
        {
            if (el == null)
            {
                throw new ArgumentNullException(nameof(el));
            }

            var bmins = Int64.Parse(XmlUtil.GetXAttributeValue(el, "BucketMins"));
            var wmins = Int64.Parse(XmlUtil.GetXAttributeValue(el, "WindowMins"));

            // The bucket count comes from the child elements and is not recomputed from the
            // durations.
            var buckets = el.Elements().Select(BucketItem.FromXml).ToArray();

            return new TimeBuckets(bmins, wmins, buckets);
        }
    }
}
