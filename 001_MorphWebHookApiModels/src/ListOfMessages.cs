/*
 * Message queue contracts: messages with encrypted payloads and state timestamps, pop and list
 * responses, acknowledgement requests and per-message mark results. A consumer turns received
 * MessageDto items into Ack or Nack entries on a MarkMessageRequest. The outcome comes back as
 * MarkResult items in a MarkResponse. MessagePayload is the base that typed payload classes tag
 * through Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.WebHook.ApiModels
{
    public class EndpointResponse
    {
        public string MessageId { get; set; }
        public DateTime PushDateTime { get; set; }
        public EndpointError Error { get; set; }
    }

    public class EndpointError
    {
        public string ErrorMessage { get; set; }
    }
    
    public class ListResponseDto<T>
    {
        public List<T> Data { get; set; }
    }

    public class HasMessagesResponse
    {
        public bool MessageFound { get; set; }
        public string Id { get; set; }
        public string ClientId { get; set; }
        public string WebHookId { get; set; }
        public string PublicKeyHash { get; set; }
        public DateTime PushDateTime { get; set; }
    }
    
    public class MarkMessageRequest
    {
        public MessageAcknowledged[] Messages { get; set; }

        /// <summary>
        /// Appends rather than replaces, so repeated calls, or a mix with AddNack, build up entries
        /// in call order. Empty input leaves an existing array unchanged but turns a null one into
        /// an empty array.
        /// </summary>
        public void AddAck(IEnumerable<MessageDto> messages)
        {
            var ackItems = messages.Select(m => new MessageAcknowledged()
            {
                MessageId = m.Id, 
                Result = AcknowledgedResult.Ack
            });

            Messages = Messages == null 
                ? ackItems.ToArray() 
                : Messages.Concat(ackItems).ToArray();
        }
        
        /// <summary>
        /// Works like AddAck but marks each message Nack; both methods write into the same Messages
        /// array.
        /// </summary>
        public void AddNack(IEnumerable<MessageDto> messages)
        {
            var ackItems = messages.Select(m => new MessageAcknowledged()
            {
                MessageId = m.Id, 
                Result = AcknowledgedResult.Nack
            });

            Messages = Messages == null 
                ? ackItems.ToArray() 
                : Messages.Concat(ackItems).ToArray();
        }
    }

    public class MarkResponse: ListResponseDto<MarkResult>
    {
        /// <summary>
        /// Starts with an empty list, so callers can add results without a null check.
        /// </summary>
        public MarkResponse()
        {
            Data = new List<MarkResult>();
        }
    }

    public class MarkResult
    {
        public MarkResult() {}
        
        /// <summary>
        /// error defaults to null for results that carry no message.
        /// </summary>
        public MarkResult(string messageId, MarkResultEnum result, string error = null)
        {
            MessageId = messageId;
            Result = result;
            ErrorMessage = error;
        }

        public string MessageId { get; set; }
        public MarkResultEnum Result { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class MessageAcknowledged
    {
        public string MessageId { get; set; }
        public AcknowledgedResult Result { get; set; }
    }

    public class MessageDto
    {
        public string Id { get; set; }
        public string ClientId { get; set; }
        public string WebHookId { get; set; }

        public byte[] Payload { get; set; }
        public byte[] PayloadEncryptionKey { get; set; }
        public string PublicKeyHash { get; set; }
        public DateTime PushDateTime { get; set; }
        public DateTime? PopDateTime { get; set; }
        public DateTime? HandledDateTime { get; set; }
        public MessageState State { get; set; }
    }

    public class MessagesResponse: ListResponseDto<MessageDto>
    {
    }

    public class PopResponse
    {
        /// <summary>
        /// Defaults to Ok, so a response built without setting Status reports success.
        /// </summary>
        public PopStatus Status { get; set; } = PopStatus.Ok;
        public List<MessageDto> Data { get; set; }
        /// <summary>
        /// Holds a full exception object instead of the flat error bodies used elsewhere.
        /// </summary>
        public System.Exception ExceptionDetails { get; set; }
    }
    
    public class MessagePayload
    {
        public string Type { get; set; }
        public DateTime? PushDateTime { get; set; }
    }
}
