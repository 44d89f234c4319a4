/*
 * Loads up to five items from a fixed syndication feed on a long-running background task into an
 * observable collection. Tags are stripped from each title, and each item keeps the first link of
 * its entry. The collection instance is created once and kept, so anything holding GetItems sees
 * the refreshed contents. GetLastUpdated returns the feed's own last-updated time from the latest
 * completed load.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

internal sealed class NewsFeedLoader
{
    /// <summary>
    /// Removes every span from "&lt;" to the next "&gt;", so "&lt;b&gt;Hi&lt;/b&gt;" becomes "Hi".
    /// </summary>
    private static readonly Regex NewsRegex = new Regex("<[^>]*>");
    private ObservableCollection<ContentRecord> _newsItems;

    public NewsFeedLoader()
    {
        SetItems(new ObservableCollection<ContentRecord>());
    }

    public ObservableCollection<ContentRecord> GetItems()
    {
        return _newsItems;
    }

    private void SetItems(ObservableCollection<ContentRecord> value)
    {
        _newsItems = value;
    }

    private DateTime _lastUpdatedTime;

    public DateTime GetLastUpdated()
    {
        return _lastUpdatedTime;
    }

    private void SetLastUpdated(DateTime value)
    {
        _lastUpdatedTime = value;
    }

    public void StartRefresh()
    {
        Task.Factory.StartNew(UpdateFromRssFeedImpl, TaskCreationOptions.LongRunning);
    }

    public void ClearItems()
    {
        GetItems().Clear();
    }

    private void UpdateFromRssFeedImpl()
    {
        try
        {
            SyndicationFeed feed;
            using (var reader = XmlReader.Create("http://www.news-feed.example/feed"))
            {
                feed = SyndicationFeed.Load(reader);
                reader.Close();
            }
            // ToList builds every record before the collection is cleared, so a failure while
            // reading or parsing leaves the earlier items in place.
            var newsItems = feed.Items.Take(5).Select(b =>
            {
                var item = new ContentRecord();
                item.SetTimestamp(b.PublishDate.DateTime);
                item.Text = NewsRegex.Replace(b.Title.Text, String.Empty);
                // Entries without links get a null source.
                item.SetSourceUri(b.Links != null && b.Links.Count > 0 ? b.Links[0].Uri : null);
                return item;
            }).ToList();

            GetItems().Clear();
            foreach (var n in newsItems)
            {
                GetItems().Add(n);
            }

            SetLastUpdated(feed.LastUpdatedTime.DateTime);
        }
        catch
        {
        }

    }
}
