/*
 * Supplies F# function objects (FSharpFunc subclasses) that map, filter and build data for syncing
 * web-space ACL entries. Some map user DTOs to ACL items, and several turn validation errors into
 * gateway sync errors by field name. Factories build keyed JSON Patch requests for role,
 * suspension and disabled changes, and there are filters and an error mapper for per-email patch
 * responses. Patch paths come from F# quotations rebuilt from type lists and byte payloads, then
 * converted to LINQ lambdas for JsonPatchDocument. ValidationErrorMessagesSequence is a resumable
 * state machine that flattens nested validation messages for BatchUpsertAclEmailErrorMapper. Each
 * stateless function exposes a reusable SharedInstance, while the three that capture an argument
 * store it in a public field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;

namespace AuthorizationStateMachines
{

    /// <summary>
    /// Container for the nested function types. It also serves as the context type passed to every
    /// Deserialize40 call below when patch-path quotations are rebuilt.
    /// </summary>
    static class AclQuotationHost
    {
        /// <summary>
        /// Function from a WebSpaceUserDto to a WebSpaceAclItem, closed over one gateway web-space
        /// name. Every DTO mapped by one instance is tied to that same web space.
        /// </summary>
        [Serializable]
        internal sealed class AclItemMapper : FSharpFunc<WebSpaceUserDto, WebSpaceAclItem>
        {
            /// <summary>
            /// Captured at construction and passed unchanged to every Invoke call; nothing else
            /// writes it here.
            /// </summary>
            public GatewayWebSpaceFqn gatewayWebSpaceFqn;
            [DebuggerNonUserCode]
            internal AclItemMapper(GatewayWebSpaceFqn gatewayWebSpaceFqn)
                    {
                this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
                    }
            /// <summary>
            /// Delegates all mapping work to GatewayWebSpaceUserItemDtoMapper, supplying the
            /// captured web-space name together with the DTO.
            /// </summary>
            public override WebSpaceAclItem Invoke(WebSpaceUserDto dto)
            {
                return GatewayWebSpaceUserItemDtoMapper.ToWebSpaceAclItem(gatewayWebSpaceFqn, dto);
            }
        }

        /// <summary>
        /// Classifies one validation error: the field "value" becomes an email validation error,
        /// and any other field is kept as a generic sync error under its own name.
        /// </summary>
        [Serializable]
        internal sealed class AclEmailValueErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            /// <summary>
            /// Holds no state, so a single shared instance serves every caller.
            /// </summary>
            internal static readonly AclEmailValueErrorMapper SharedInstance = new AclEmailValueErrorMapper();
            internal AclEmailValueErrorMapper() {}
            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto errorDto)
            {
                // The comparison ignores case: a Field of "Value" or "VALUE" lowers to "value" and
                // takes the email branch. Field must be non-null, because ToLowerInvariant is
                // called on it directly.
                var b = errorDto.Field.ToLowerInvariant();
                if (b == "value")
                {
                    // Only the messages are kept in this branch; the field name is dropped because
                    // the error type itself marks it as the email value.
                    return new GatewayWebSpaceAclEmailValidationError(errorDto.ErrorsMessages.ToArray());
                }
                else
                {
                    return new GatewaySyncValidationError(errorDto.Field, errorDto.ErrorsMessages.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds, for a given email, a patch request keyed by that email that sets the captured
        /// role. The same role applies to every email this instance is invoked with.
        /// </summary>
        [Serializable]
        internal sealed class RolePatchRequestFactory : FSharpFunc<string, PatchRequest<UpdateWebSpaceUserDto>>
        {
            /// <summary>
            /// Role written into every patch this instance builds; it is set once in the
            /// constructor.
            /// </summary>
            public 
               WebSpaceUserRole roleDto;
            [DebuggerNonUserCode]
            internal RolePatchRequestFactory(WebSpaceUserRole roleDto)
                    {
                this.roleDto = roleDto;
                    }
            /// <summary>
            /// The email is used twice: as the request Key and as the value of the first Replace
            /// operation.
            /// </summary>
            public override PatchRequest<UpdateWebSpaceUserDto> Invoke(string email)
            {
                // Each Replace takes a LINQ lambda converted from a deserialized quotation, and
                // JsonPatchDocument turns that lambda into the operation's path. The two
                // operations are applied in the order they are chained: first a string member is
                // replaced with the email, then a WebSpaceUserRole member is replaced with
                // roleDto.
                return new PatchRequest<UpdateWebSpaceUserDto>
                    {
                        Key = email,
                        Item = new JsonPatchDocument<UpdateWebSpaceUserDto>().Replace<string>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[7]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (string),
                          typeof (Func<,>),
                          typeof (string),
                          typeof (Tuple<,>),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 5, 69, 109, 97, 105, 108, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 215, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 0, 1, 0, 12, 10, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 20, 125, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 69, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 125, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 85, 1, 1, 2, 9, 1, 0, 0, 0, 0, 0, 0}))), email).Replace<WebSpaceUserRole>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, WebSpaceUserRole>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, WebSpaceUserRole>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[7]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (WebSpaceUserRole),
                          typeof (Func<,>),
                          typeof (Tuple<,>),
                          typeof (string),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 49, 1, 1, 120, 1, 4, 82, 111, 108, 101, 1, 1, 51, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 215, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 3, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 6, 1, 1, 1, 2, 7, 1, 0, 1, 1, 2, 8, 1, 1, 1, 2, 7, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 0, 1, 0, 12, 10, 1, 1, 2, 7, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 8, 1, 1, 1, 2, 7, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 7, 1, 0, 0, 0, 1, 0, 20, 126, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 69, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 126, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 84, 1, 1, 2, 9, 1, 0, 0, 0, 0, 0, 0}))), roleDto)
                    };
            }
        }

        /// <summary>
        /// Predicate over email-to-response pairs that keeps only the entries whose response
        /// reports IsSuccess.
        /// </summary>
        [Serializable]
        internal sealed class IsSuccessfulPatchFilter : FSharpFunc<KeyValuePair<string, PatchWebSpaceUserByEmailResponse>, bool>
        {
            internal static readonly IsSuccessfulPatchFilter SharedInstance = new IsSuccessfulPatchFilter();
            internal IsSuccessfulPatchFilter() {}
            /// <summary>
            /// The key is ignored; only the response decides the result. A null Value throws here
            /// rather than returning false.
            /// </summary>
            public override bool Invoke(KeyValuePair<string, PatchWebSpaceUserByEmailResponse> x) =>
                      x.Value.IsSuccess;
        }

        /// <summary>
        /// Predicate over email-to-response pairs that returns true when the response carries a
        /// non-null Error, so it selects the failed entries.
        /// </summary>
        [Serializable]
        internal sealed class HasNoErrorFilter : FSharpFunc<KeyValuePair<string, PatchWebSpaceUserByEmailResponse>, bool>
        {
            internal static readonly HasNoErrorFilter SharedInstance = new HasNoErrorFilter();
            internal HasNoErrorFilter() {}
            public override bool Invoke(KeyValuePair<string, PatchWebSpaceUserByEmailResponse> x) =>
                      x.Value.Error != null;
        }

        /// <summary>
        /// Turns one failed email-to-response pair into a BatchUpsertWebSpaceAclEmailError that
        /// keeps the email and lists every message that explains the failure.
        /// </summary>
        [Serializable]
        internal sealed class BatchUpsertAclEmailErrorMapper : FSharpFunc<KeyValuePair<string, PatchWebSpaceUserByEmailResponse>, BatchUpsertWebSpaceAclEmailError>
        {
            internal static readonly BatchUpsertAclEmailErrorMapper SharedInstance = new BatchUpsertAclEmailErrorMapper();
            internal BatchUpsertAclEmailErrorMapper() {}
            public override BatchUpsertWebSpaceAclEmailError Invoke(KeyValuePair<string, PatchWebSpaceUserByEmailResponse> x)
            {
                var email = x.Key;
                // Error must be non-null here. Both branches read it, and the else branch
                // dereferences it for Message.
                var fsharpOption = x.Value.Error;
                string[] fsharpMessages;
                // A validation failure can hold many fields, each with many messages, so all of
                // them are flattened. Any other error type gives just its one Message.
                if (fsharpOption is ValidationErrorResponse item)
                {
                    var validationErrorResponse = item;
                    // The sequence is built in its start state (0) with no enumerators yet, and
                    // ArrayModule.OfSeq drives it to the end. Example: ValidationErrors [{a: [m1,
                    // m2]}, {b: []}, {c: [m3]}] gives ["m1", "m2", "m3"].
                    fsharpMessages = ArrayModule.OfSeq<string>(new ValidationErrorMessagesSequence(validationErrorResponse, null, null, 0, null));
                }
                else
                {
                    var str = x.Value.Error.Message;
                    fsharpMessages = new string[1]{ str };
                }

                var messages = fsharpMessages;
                return new BatchUpsertWebSpaceAclEmailError(email , messages);
            }
        }

        /// <summary>
        /// Lazy sequence that yields every message of every ValidationErrorDto in the response, in
        /// order. The outer enumerator walks the errors and the inner one walks the current error's
        /// messages. State codes: 0 not started, 1 outer open between errors, 2 inner just opened,
        /// 3 a message was just yielded, 4 finished.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ValidationErrorMessagesSequence : GeneratedSequenceBase<string>
        {
            /// <summary>
            /// Source of the errors; GetFreshEnumerator reuses it, so every enumeration reads the
            /// same response.
            /// </summary>
            public ValidationErrorResponse validationErrorResponse;
            /// <summary>
            /// Outer enumerator over ValidationErrors. It is created on the first GenerateNext and
            /// disposed and nulled by Finish.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<ValidationErrorDto> @enum;
            /// <summary>
            /// Inner enumerator over the current error's ErrorsMessages. It is replaced for each
            /// error and disposed by CloseMessages.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<string> enum0;
            /// <summary>
            /// Resume point read by GenerateNext, Close and CheckClose, using the codes listed on
            /// the class.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int state;
            /// <summary>
            /// Last yielded message, exposed through LastGenerated. It is reset to null when the
            /// sequence ends or is closed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string current;


            /// <summary>
            /// Every field is passed in so a fresh copy can start at state 0 with null enumerators,
            /// as both callers in this file do.
            /// </summary>
            public ValidationErrorMessagesSequence(ValidationErrorResponse validationErrorResponse, IEnumerator<ValidationErrorDto> @enum, IEnumerator<string> enum0, int state, string current)
            {
                this.validationErrorResponse = validationErrorResponse;
                this.@enum = @enum;
                this.enum0 = enum0;
                this.state = state;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 after storing the next message in current, and 0 when the sequence is
            /// exhausted. The switch resumes from the saved state, and the while loop then moves to
            /// the next error and tries its messages.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<string> next)
            {
                switch (state)
                {
                    // State 1 on entry goes straight to finishing: the outer enumerator is
                    // disposed and 0 is returned.
                    case 1:
                        return Finish();
                    // Inner enumerator was opened but nothing was yielded from it, so it is closed
                    // before the outer loop continues.
                    case 2:
                        CloseMessages();
                        break;
                    // Resumes inside the current error's messages. Only when they run out is the
                    // inner enumerator closed and the next error taken.
                    case 3:
                        if (TryYieldNextMessage())
                        {
                            return 1;
                        }
                        CloseMessages();
                        break;
                    // Already finished: nothing more is yielded, and current stays cleared.
                    case 4:
                        current = null;
                        return 0;
                    // State 0, the first call: the outer enumerator is opened and marked as open
                    // (state 1) before the loop reads from it.
                    default:
                        @enum = ((IEnumerable<ValidationErrorDto>) validationErrorResponse.ValidationErrors).GetEnumerator();
                        state = 1;
                        break;
                }

                // Errors with no messages are skipped here. Their inner enumerator is opened,
                // found empty, closed, and the loop moves on without returning.
                while (@enum.MoveNext())
                {
                    var errorDto = @enum.Current;
                    // State 2 is set before the first MoveNext, so Close knows an inner enumerator
                    // exists even if that MoveNext throws.
                    enum0 = ((IEnumerable<string>) errorDto.ErrorsMessages).GetEnumerator();
                    state = 2;
                    if (TryYieldNextMessage())
                    {
                        return 1;
                    }
                    CloseMessages();
                }

                // Outer enumerator exhausted: all enumerators are released and the end is
                // reported.
                return Finish();
            }

            /// <summary>
            /// Advances the inner enumerator. On success it records the message and sets state 3 so
            /// the next GenerateNext resumes inside the same error.
            /// </summary>
            private bool TryYieldNextMessage()
            {
                if (!enum0.MoveNext())
                {
                    return false;
                }

                var message = enum0.Current;
                state = 3;
                current = message;
                return true;
            }

            /// <summary>
            /// State returns to 1 before Dispose runs, so a throwing Dispose is not retried for the
            /// inner enumerator and Close moves on to the outer one.
            /// </summary>
            private void CloseMessages()
            {
                state = 1;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<string>>(enum0);
                enum0 = null;
            }

            /// <summary>
            /// Ends the sequence by disposing the outer enumerator and clearing current. It always
            /// returns 0, which GenerateNext passes back as "no more items".
            /// </summary>
            private int Finish()
            {
                state = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ValidationErrorDto>>(@enum);
                @enum = null;
                state = 4;
                current = null;
                return 0;
            }

            /// <summary>
            /// Releases whatever enumerators are still open for the current state. Each step moves
            /// the state forward before its Dispose call, so the loop ends even when Dispose
            /// throws. The last exception caught is rethrown once state reaches 4.
            /// </summary>
            public override void Close()
            {
                System.Exception previous = null;
                while (state != 4)
                {
                    try
                    {
                        // States 2 and 3 mean an inner enumerator is live and must be disposed
                        // first. State 0 has nothing open, so it skips both disposals.
                        if (state != 0 && state != 1)
                        {
                            state = 1;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<string>>(enum0);
                        }

                        // Reached straight from state 1, or after the inner disposal above. State
                        // is set to 4 before disposing the outer enumerator so that a throw still
                        // ends the loop.
                        if (state == 1)
                        {
                            state = 4;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ValidationErrorDto>>(@enum);
                        }

                        state = 4;
                        current = null;
                    }
                    catch (System.Exception ex)
                    {
                        // Non-Exception objects thrown from other languages arrive wrapped in
                        // RuntimeWrappedException; the wrapped object is recorded when it can be
                        // cast to Exception.
                        previous = ex is RuntimeWrappedException wrapped ? (System.Exception) wrapped.WrappedException : ex;
                    }
                }

                // Disposal errors surface only after every enumerator has been given a chance to
                // close.
                if (previous != null)
                {
                    throw previous;
                }
            }

            /// <summary>
            /// True only while enumeration has started and not finished (states 1 to 3), which is
            /// when Close has something to release.
            /// </summary>
            public override bool CheckClose => state != 0 && state != 4;

            [DebuggerNonUserCode]
            public override string LastGenerated => current;

            /// <summary>
            /// Each new enumeration starts a separate state machine at state 0 over the same
            /// response, so concurrent enumerations do not share enumerators.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<string> GetFreshEnumerator() => new ValidationErrorMessagesSequence(validationErrorResponse, null, null, 0, null);
        }

        /// <summary>
        /// Same classification as the "value" mapper, but the field "data", in any case, becomes
        /// the email validation error. Field must be non-null.
        /// </summary>
        [Serializable]
        internal sealed class AclEmailDataErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly AclEmailDataErrorMapper SharedInstance = new AclEmailDataErrorMapper();
            internal AclEmailDataErrorMapper() {}
            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto errorDto)
            {
                var b = errorDto.Field.ToLowerInvariant();
                if (b == "data")
                {
                    return new GatewayWebSpaceAclEmailValidationError(errorDto.ErrorsMessages.ToArray());
                }
                else
                {
                    return new GatewaySyncValidationError(errorDto.Field, errorDto.ErrorsMessages.ToArray());
                }
            }
        }

        /// <summary>
        /// Maps a validation error whose field is "ids", in any case, to an email validation error
        /// with only its messages. Other fields stay generic sync errors named by field.
        /// </summary>
        [Serializable]
        internal sealed class AclIdsErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly AclIdsErrorMapper SharedInstance = new AclIdsErrorMapper();
            internal AclIdsErrorMapper() {}
            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto errorDto)
            {
                var b = errorDto.Field.ToLowerInvariant();
                if (b == "ids")
                {
                    return new GatewayWebSpaceAclEmailValidationError(errorDto.ErrorsMessages.ToArray());
                }
                else
                {
                    return new GatewaySyncValidationError(errorDto.Field, errorDto.ErrorsMessages.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds, for a given ACL id, a patch request that suspends that entry. It sets or removes
        /// the reason depending on the captured optional reason.
        /// </summary>
        [Serializable]
        internal sealed class SuspensionPatchRequestFactory : FSharpFunc<string, PatchRequest<UpdateWebSpaceUserDto>>
        {
            /// <summary>
            /// F# option: null stands for None, meaning no reason was supplied, and a non-null
            /// value holds the reason string.
            /// </summary>
            public FSharpOption<string> suspensionReason;

            [DebuggerNonUserCode]
            internal SuspensionPatchRequestFactory(FSharpOption<string> suspensionReason)
                    {
                this.suspensionReason = suspensionReason;
                    }

            /// <summary>
            /// The ACL id becomes the request Key. The patch document is built in steps and
            /// assigned to Item at the end.
            /// </summary>
            public override PatchRequest<UpdateWebSpaceUserDto> Invoke(string aclId)
            {
                PatchRequest<UpdateWebSpaceUserDto> patchRequest = new PatchRequest<UpdateWebSpaceUserDto>
                {
                    Key = aclId
                };
                // First a test operation that a bool member equals false, then a replace that sets
                // a bool member to true. Under JSON Patch rules, a failed test stops the whole
                // document from applying, so the order of these two operations matters.
                var patch = new JsonPatchDocument<UpdateWebSpaceUserDto>().Test<bool>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[8]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (bool),
                          typeof (Func<,>),
                          typeof (bool),
                          typeof (Tuple<,>),
                          typeof (string),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 11, 73, 115, 83, 117, 115, 112, 101, 110, 100, 101, 100, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 1, 55, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 217, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 12, 12, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 20, 128, 218, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 58, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 128, 218, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 80, 1, 1, 2, 10, 1, 0, 0, 0, 0, 0, 0}))), false).Replace<bool>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[8]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (bool),
                          typeof (Func<,>),
                          typeof (bool),
                          typeof (Tuple<,>),
                          typeof (string),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 11, 73, 115, 83, 117, 115, 112, 101, 110, 100, 101, 100, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 1, 55, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 217, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 12, 12, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 20, 128, 219, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 61, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 128, 219, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 83, 1, 1, 2, 10, 1, 0, 0, 0, 0, 0, 0}))), true);
                FSharpOption<string> fsharpOption;
                JsonPatchDocument<UpdateWebSpaceUserDto> patchDocument;
                // Null is F# None, so the else branch runs when no reason was given. A Some value
                // is unwrapped for the Replace below.
                if (suspensionReason != null)
                {
                    fsharpOption = suspensionReason;
                    var value = fsharpOption.Value;
                    // A reason was supplied, so a string member is replaced with it. The operation
                    // is appended after the test and replace above.
                    patchDocument = patch.Replace<string>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof(AclQuotationHost), new System.Type[7]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (string),
                          typeof (Func<,>),
                          typeof (string),
                          typeof (Tuple<,>),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 16, 83, 117, 115, 112, 101, 110, 115, 105, 111, 110, 82, 101, 97, 115, 111, 110, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 217, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 0, 1, 0, 12, 10, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 20, 128, 222, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 63, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 128, 222, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 90, 1, 1, 2, 9, 1, 0, 0, 0, 0, 0, 0}))), value);
                }
                else
                {
                    // No reason was supplied, so a remove operation for a string member is
                    // appended instead of a replace.
                    patchDocument = patch.Remove<string>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, string>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[7]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (string),
                          typeof (Func<,>),
                          typeof (string),
                          typeof (Tuple<,>),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 16, 83, 117, 115, 112, 101, 110, 115, 105, 111, 110, 82, 101, 97, 115, 111, 110, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 217, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 0, 1, 0, 12, 10, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 8, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 20, 128, 224, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 62, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 128, 224, 1, 1, 2, 9, 1, 0, 0, 0, 1, 0, 20, 87, 1, 1, 2, 9, 1, 0, 0, 0, 0, 0, 0}))));
                }
                // The document is attached only after one of the two branches has appended its
                // final operation.
                patchRequest.Item = patchDocument;
                return patchRequest;
            }
        }

        /// <summary>
        /// Same "ids" classification as AclIdsErrorMapper: a case-insensitive "ids" field gives an
        /// email validation error, and other fields are kept by name. Field must be non-null.
        /// </summary>
        [Serializable]
        internal sealed class AclIdsErrorMapperB : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly AclIdsErrorMapperB SharedInstance = new AclIdsErrorMapperB();
            internal AclIdsErrorMapperB() {}
            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto errorDto)
            {
                var b = errorDto.Field.ToLowerInvariant();
                if (b == "ids")
                {
                    return new GatewayWebSpaceAclEmailValidationError(errorDto.ErrorsMessages.ToArray());
                }
                else
                {
                    return new GatewaySyncValidationError(errorDto.Field, errorDto.ErrorsMessages.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds a patch request keyed by an ACL id with a single operation that replaces a bool
        /// member with false. It captures nothing, so one shared instance serves all ids.
        /// </summary>
        [Serializable]
        internal sealed class DisabledPatchRequestFactory : FSharpFunc<string, PatchRequest<UpdateWebSpaceUserDto>>
        {
            internal static readonly DisabledPatchRequestFactory SharedInstance = new DisabledPatchRequestFactory();
            internal DisabledPatchRequestFactory() {}
            /// <summary>
            /// Unlike the suspension factory, this adds no test operation, so the replace applies
            /// whatever the member's current value is.
            /// </summary>
            public override PatchRequest<UpdateWebSpaceUserDto> Invoke(string aclId)
            {
                return new PatchRequest<UpdateWebSpaceUserDto>
                    {
                        Key = aclId,
                        Item = new JsonPatchDocument<UpdateWebSpaceUserDto>().Replace<bool>(Microsoft.FSharp.Linq.RuntimeHelpers.LeafExpressionConverter.QuotationToLambdaExpression<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<Func<UpdateWebSpaceUserDto, bool>>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof (AclQuotationHost), new System.Type[8]
                        {
                          typeof (UpdateWebSpaceUserDto),
                          typeof (bool),
                          typeof (Func<,>),
                          typeof (bool),
                          typeof (Tuple<,>),
                          typeof (string),
                          typeof (Tuple<,,,,>),
                          typeof (int)
                        }, Array.Empty<System.Type>(), Array.Empty<Microsoft.FSharp.Quotations.FSharpExpr>(), new byte[]{1, 1, 50, 1, 0, 1, 1, 48, 1, 1, 51, 1, 1, 120, 1, 11, 73, 115, 83, 117, 115, 112, 101, 110, 100, 101, 100, 1, 1, 49, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 1, 55, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 104, 68, 58, 92, 103, 104, 97, 45, 114, 117, 110, 110, 101, 114, 45, 50, 92, 95, 119, 111, 114, 107, 92, 109, 97, 105, 110, 92, 109, 97, 105, 110, 92, 77, 111, 114, 112, 104, 92, 77, 111, 114, 112, 104, 46, 83, 101, 114, 118, 101, 114, 46, 70, 83, 76, 111, 103, 105, 99, 92, 87, 101, 98, 72, 111, 111, 107, 115, 92, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 115, 92, 87, 101, 98, 83, 112, 97, 99, 101, 65, 99, 108, 83, 121, 110, 99, 67, 108, 105, 101, 110, 116, 46, 102, 115, 0, 128, 217, 5, 0, 33, 1, 1, 2, 0, 1, 1, 1, 2, 2, 1, 0, 1, 1, 2, 3, 1, 0, 0, 0, 1, 2, 4, 1, 2, 2, 1, 0, 0, 0, 25, 2, 1, 5, 1, 2, 6, 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 7, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 0, 1, 0, 12, 11, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 9, 1, 1, 1, 2, 8, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 12, 12, 1, 1, 2, 8, 1, 0, 0, 0, 1, 0, 20, 129, 40, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 49, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 129, 40, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 71, 1, 1, 2, 10, 1, 0, 0, 0, 0, 0, 0}))), false)
                    };
            }
        }

        /// <summary>
        /// Another "ids" classifier with the same rules: a case-insensitive "ids" field maps to an
        /// email validation error holding only its messages, and any other field maps to a generic
        /// sync error under its name.
        /// </summary>
        [Serializable]
        internal sealed class AclIdsErrorMapperC : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly AclIdsErrorMapperC SharedInstance = new AclIdsErrorMapperC();
            internal AclIdsErrorMapperC() {}
            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto errorDto)
            {
                var b = errorDto.Field.ToLowerInvariant();
                if (b == "ids")
                {
                    return new GatewayWebSpaceAclEmailValidationError(errorDto.ErrorsMessages.ToArray());
                }
                else
                {
                    return new GatewaySyncValidationError(errorDto.Field, errorDto.ErrorsMessages.ToArray());
                }
            }
        }
    }
}
