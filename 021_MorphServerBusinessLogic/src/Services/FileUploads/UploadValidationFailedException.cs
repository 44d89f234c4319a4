/*
 * Exception that carries the parameter errors found when an upload fails validation.
 */
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class UploadValidationFailedException : Exception
{
    public MorphParameterError[] Errors { get; }

    public UploadValidationFailedException(string message, MorphParameterError[] errors) 
        : base(message)
    {
        Errors = errors;
    }
}
