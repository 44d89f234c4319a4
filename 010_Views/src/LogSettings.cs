/*
 * Holds an optional log level and an optional timestamp and converts them to and from an XML
 * element with one attribute each. An attribute is written only when its value is set, and read
 * back only when present and non-empty.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Serilog.Events;

public sealed class LogSettings
{
    private LogEventLevel? _logEventLevel;
    private System.DateTime? _mostRecentHistoryDuring;

    public LogSettings()
    {
    }

    public LogEventLevel? GetLevel()
    {
        return _logEventLevel;
    }

    public void SetLevel(LogEventLevel? value)
    {
        _logEventLevel = value;
    }

    public System.DateTime? GetTimestamp()
    {
        return _mostRecentHistoryDuring;
    }

    public void SetTimestamp(System.DateTime? value)
    {
        _mostRecentHistoryDuring = value;
    }

    #region Methods


    /// <summary>
    /// Ignores the instance it is called on and returns a new object; a null element gives one with
    /// both values unset.
    /// </summary>
    public LogSettings FromXml(XElement xml)
    {
        if ( xml == null )
        {
            return new LogSettings();
        }

        var history = new LogSettings();
        var eventLevel = XmlUtil.GetXAttributeValue(xml, ResourceStrings.ResolveString(548583259), true, false);
        if ( !string.IsNullOrEmpty(eventLevel) )
        {
            // Enum.Parse here is case-sensitive and throws on a name that isn't a LogEventLevel,
            // which ends the whole read.
            history.SetLevel((LogEventLevel)(System.Enum.Parse(typeof(LogEventLevel), eventLevel)));
        }

        var mostRecent = XmlUtil.GetXAttributeValue(xml, ResourceStrings.ResolveString(548583236), true, false);

        if ( !string.IsNullOrEmpty(mostRecent) )
        {
            // Parsed with the invariant culture that ToXml writes with, so reading doesn't depend
            // on the user's locale.
            history.SetTimestamp(
                System.DateTime.Parse(mostRecent, System.Globalization.CultureInfo.InvariantCulture));
        }

        return history;
    }

    /// <summary>
    /// Appends a new child to the given element rather than returning one, so calling it twice adds
    /// two children.
    /// </summary>
    public void ToXml(XElement result)
    {
        var xml = new XElement(ResourceStrings.ResolveString(548585221));
        if ( GetLevel().HasValue )
        {
            xml.Add(XmlUtil.CreateAttribute(ResourceStrings.ResolveString(548583259), GetLevel().Value.ToString()));
        }

        if ( GetTimestamp().HasValue )
        {
            xml.Add(
                XmlUtil.CreateAttribute(
                    ResourceStrings.ResolveString(548583236),
                    GetTimestamp().Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        result.Add(xml);
    }

    #endregion
}
