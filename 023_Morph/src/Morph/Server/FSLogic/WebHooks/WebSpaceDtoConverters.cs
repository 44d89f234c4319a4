using System;
using System.Linq;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>A text of the gateway API (plain text or HTML) and the message text it stands for.</summary>
    internal static class TextDtoMapper
    {
        internal static TextDto ToDto(MessageText text)
        {
            switch (text)
            {
                case MessageText.Html html:
                    return new TextDto(html.html, TextTypeEnum.Html);
                case MessageText.PlainText plainText:
                    return new TextDto(plainText.text, TextTypeEnum.PlainText);
                default:
                    throw new ArgumentOutOfRangeException(nameof(text));
            }
        }

        /// <summary>A text of no type is plain text, as the DTO constructor takes it.</summary>
        internal static MessageText ToModel(TextDto dto) =>
            dto.Type == TextTypeEnum.Html ? MessageText.NewHtml(dto.Content ?? string.Empty) : MessageText.NewPlainText(dto.Content ?? string.Empty);
    }

    /// <summary>The domain lists of the gateway API and the domain records of a web space.</summary>
    internal static class DomainListConverter
    {
        internal static DomainRestrictionDto[] ToDto(WebSpaceDomainRecord[] items) =>
            (items ?? Array.Empty<WebSpaceDomainRecord>()).Select(item => new DomainRestrictionDto(item.DomainName)).ToArray();

        internal static WebSpaceDomainRecord[] ToModel(DomainRestrictionDto[] items) =>
            (items ?? Array.Empty<DomainRestrictionDto>()).Select(item => new WebSpaceDomainRecord(item.DomainName)).ToArray();
    }

    /// <summary>The domain restriction of a web space as the gateway request takes it: blocked domains, mode, allowed domains.</summary>
    internal sealed class DomainRestrictionDto2<TBlackList, TMode, TWhiteList>
    {
        internal DomainRestrictionDto2(TBlackList blackListDomains, TMode mode, TWhiteList whiteListDomains)
        {
            this.blackListDomains = blackListDomains;
            this.mode = mode;
            this.whiteListDomains = whiteListDomains;
        }

        internal TBlackList blackListDomains { get; }

        internal TMode mode { get; }

        internal TWhiteList whiteListDomains { get; }
    }

    /// <summary>The domain restriction of a web space as the gateway answers it: blocked domains, mode, allowed domains.</summary>
    internal sealed class DomainRestrictionRecord<TBlackList, TMode, TWhiteList>
    {
        internal DomainRestrictionRecord(TBlackList blackList, TMode mode, TWhiteList whiteList)
        {
            this.blackList = blackList;
            this.mode = mode;
            this.whiteList = whiteList;
        }

        internal TBlackList blackList { get; }

        internal TMode mode { get; }

        internal TWhiteList whiteList { get; }

        public override string ToString() => $"{{blackList = {blackList}; mode = {mode}; whiteList = {whiteList}}}";
    }
}
