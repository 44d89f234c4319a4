/*
 * Maps message text between the model's plain-text/HTML union and a DTO made of content plus a
 * type tag. ToDto picks the type from the union case. ToModel rebuilds the case from the tag and
 * passes the content through TrimmedOrEmptyString before storing it.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

using System;

using Morph.Server.Dto.V1.WebAutomation;
using Morph.Server.FSLogic.Models.WebTasks;
using static Morph.FSContracts.OptionExt;

public static class MessageTextDtoMapper
{
    public static MessageTextDto ToDto(MessageText messageText)
    {
        if (messageText == null)
        {
            throw new ArgumentNullException(nameof(messageText));
        }

        // Each union case carries its content in a differently named field: text for plain text,
        // html for HTML.
        if (messageText is MessageText.PlainText plainText)
        {
            return new MessageTextDto
            {
                Content = plainText.text,
                Type = MessageTextTypeDto.PlainText,
            };
        }

        if (messageText is MessageText.Html html)
        {
            return new MessageTextDto
            {
                Content = html.html,
                Type = MessageTextTypeDto.Html,
            };
        }

        throw new NotSupportedException();
    }

    public static MessageText ToModel(MessageTextDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        switch (dto.Type)
        {
            // Content is normalised only on the way in, since ToDto copies it unchanged. A type
            // tag outside these two cases throws NotSupportedException.
            case MessageTextTypeDto.PlainText: return MessageText.NewPlainText(dto.Content.TrimmedOrEmptyString());
            case MessageTextTypeDto.Html: return MessageText.NewHtml(dto.Content.TrimmedOrEmptyString());
        }

        throw new NotSupportedException();
    }
}
