/*
 * Resource filter that requires the X-Protection-Otp-Type and X-Protection-Otp-Value headers to
 * match fixed expected values. A missing header or any mismatch sets a 403 result, which skips the
 * rest of the pipeline.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public class ProtectionTokenRequiredAttribute : Attribute, IResourceFilter, IOrderedFilter
{
    public void OnResourceExecuting( ResourceExecutingContext context )
    {
        var forbidden = ErrorResponseBuilder.Forbidden( "Accessing to endpoint requires a well formed request." );
        var headers = context.HttpContext.Request.Headers;

        if ( headers.TryGetValue( "X-Protection-Otp-Type", out var otpType )
             && headers.TryGetValue( "X-Protection-Otp-Value", out var otpValue ) )
        {
            // The comparison is exact and case-sensitive, and a header sent with several values
            // never equals the single expected string.
            if ( otpType != "StaticV1" || otpValue != "<protection-otp-value>" )
            {
                context.Result = forbidden;
            }
        }
        else
        {
            context.Result = forbidden;
        }
    }

    public void OnResourceExecuted( ResourceExecutedContext context )
    {
    }

    int IOrderedFilter.Order => FiltersOrder.ProtectionTokenRequired;
}
