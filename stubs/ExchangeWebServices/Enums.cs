// Stand-in for the Exchange Web Services managed client (not served by NuGet): the members the
// e-mail code calls, talking EWS SOAP over HTTPS to the server named by ExchangeService.Url.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1,
        Exchange2015,
        Exchange2016,
    }

    public enum WellKnownFolderName
    {
        Calendar,
        Contacts,
        DeletedItems,
        Drafts,
        Inbox,
        Journal,
        Notes,
        Outbox,
        SentItems,
        Tasks,
        MsgFolderRoot,
        Root,
        JunkEmail,
        ArchiveMsgFolderRoot,
    }

    public enum LogicalOperator
    {
        And,
        Or,
    }

    public enum BodyType
    {
        HTML,
        Text,
        Best,
    }

    public enum SortDirection
    {
        Ascending,
        Descending,
    }

    public enum MapiPropertyType
    {
        ApplicationTime,
        Binary,
        Boolean,
        CLSID,
        Currency,
        Double,
        Error,
        Float,
        Integer,
        Long,
        Null,
        Object,
        Short,
        String,
        SystemTime,
    }

    public enum ItemTraversal
    {
        Shallow,
        SoftDeleted,
        Associated,
    }

    public enum FolderTraversal
    {
        Shallow,
        Deep,
        SoftDeleted,
    }

    public enum DeleteMode
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems,
    }

    public enum ConflictResolutionMode
    {
        NeverOverwrite,
        AutoResolve,
        AlwaysOverwrite,
    }

    public enum MessageDisposition
    {
        SaveOnly,
        SendOnly,
        SendAndSaveCopy,
    }

    public enum SendInvitationsOrCancellationsMode
    {
        SendToNone,
        SendOnlyToAll,
        SendOnlyToChanged,
        SendToAllAndSaveCopy,
        SendToChangedAndSaveCopy,
    }

    public enum SendCancellationsMode
    {
        SendToNone,
        SendOnlyToAll,
        SendToAllAndSaveCopy,
    }

    public enum AffectedTaskOccurrence
    {
        AllOccurrences,
        SpecifiedOccurrenceOnly,
    }

    public enum ServiceResult
    {
        Success,
        Warning,
        Error,
    }

    public enum ConnectingIdType
    {
        PrincipalName,
        SID,
        SmtpAddress,
    }

    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties,
    }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0,
        EwsRequest = 1,
        EwsResponse = 2,
        EwsResponseHttpHeaders = 4,
        EwsRequestHttpHeaders = 8,
        All = 15,
    }

    /// <summary>The response codes of EWS the e-mail code tests for, and the others as one value.</summary>
    public enum ServiceError
    {
        NoError,
        ErrorItemNotFound,
        ErrorCorruptData,
        ErrorFolderNotFound,
        ErrorAccessDenied,
        ErrorInvalidIdMalformed,
        ErrorNonExistentMailbox,
        ErrorServerBusy,
        ErrorInternalServerError,
        ErrorInvalidRequest,
        ErrorInvalidOperation,
        ErrorImpersonateUserDenied,
        Other,
    }
}
