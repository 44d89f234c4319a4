/*
 * Maps file manager and file transfer connector exceptions to error responses, then defers to the
 * base chain for everything else. Missing connectors, unsupported connectors or partitions, and
 * missing files or folders all become general errors carrying the formatted exception message.
 * Files that already exist and conflicting folders become Conflict responses.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.FileManager.Exceptions;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public class FileManagerApiErrorExceptionHandler : ApiErrorExceptionHandlerBase, IApiErrorExceptionHandler
{
    public FileManagerApiErrorExceptionHandler(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe) : base(eventBusPipe)
    {
    }
    
    public override bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext, System.Exception exception, out ObjectResult objectResult)
    {
        if (exception is ConnectorNotFoundException)
        {
            objectResult = Helper.ErrorResponseBuilder.GeneralError(FormatMessage(configuration, exception.Message));
            return true;
        }
        
        if (exception is ConnectorNotSupportedException || exception is PartitionsNotSupportedException)
        {
            objectResult = Helper.ErrorResponseBuilder.GeneralError(FormatMessage(configuration, exception.Message));
            return true;
        }
        
        // Missing files and folders are reported as general errors here, not NotFound. A
        // FileNotFoundException therefore gets a different response through this handler than
        // through the extended one.
        if (exception is System.IO.FileNotFoundException || exception is ServerFileNotFoundException || exception is ServerFolderNotFoundException)
        {
            objectResult = Helper.ErrorResponseBuilder.GeneralError(FormatMessage(configuration, exception.Message));
            return true;
        }

        if (exception is ServerFileAlreadyExistsException || exception is ServerFolderConflictException)
        {
            objectResult = Helper.ErrorResponseBuilder.Conflict(FormatMessage(configuration, exception.Message));
            return true;
        }
        
        return base.TryHandleException(configuration, actionContext, exception, out objectResult);
    }
    
    public bool IsDefault => false;
}
