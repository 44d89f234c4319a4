// The Invoke bodies of the attachment steps declared in MailAttachmentWorkflow.cs: download the parts
// of a message summary, name them, keep the wanted ones and write each to a file in the target folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MimeKit;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Ply;

internal static partial class MailAttachmentWorkflow
{
    /// <summary>Writes the decoded content of the part into the stream.</summary>
    internal static Ply<Unit> WritePartToStream(CancellationToken cancelToken, MimePart part, Stream stream)
    {
        TaskAwaiter awaiter = part.Content.DecodeToAsync(stream, cancelToken).GetAwaiter();
        return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitVoidResult(awaiter));
    }

    /// <summary>
    /// The name mapper of one message: a name given before gets " (2)", " (3)" ... before its
    /// extension, so two parts of one message never write the same file.
    /// </summary>
    internal static FSharpFunc<string, string> UniqueNameMapper()
    {
        HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        return FSharpFunc<string, string>.FromConverter(name =>
        {
            lock (used)
            {
                string candidate = name;
                for (int n = 2; !used.Add(candidate); n++)
                {
                    candidate = Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name);
                }
                return candidate;
            }
        });
    }

    internal sealed partial class SummaryFetchComputation
    {
        /// <summary>Downloads the message's attachment parts; Subject is the folder they go to.</summary>
        public override Ply<string[]> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>> awaiter = DownloadAttachmentsAsync(CancelToken, UniqueNameMapper(), Folder, Summary).GetAwaiter();
            return TplPrimitives.Binder<string[]>.Await<TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>>, FSharpOption<Tuple<MimeEntity, string>[]>>(ref awaiter, new FetchResultContinuation(CancelToken, IncludeInline, Subject, Summary, awaiter));
        }
    }

    internal sealed partial class FetchResultContinuation
    {
        /// <summary>None (the download failed on an open folder) stores nothing.</summary>
        public override Ply<string[]> Invoke(Unit unit)
        {
            FSharpOption<Tuple<MimeEntity, string>[]> parts = Awaiter.GetResult();
            if (parts == null)
            {
                return new Ply<string[]>(Array.Empty<string>());
            }
            TaskAwaiter<string[]> awaiter = SaveAttachmentsAsync(CancelToken, IncludeInline, Subject, Summary, parts.Value).GetAwaiter();
            return TplPrimitives.Binder<string[]>.Await<TaskAwaiter<string[]>, string[]>(ref awaiter, new AwaitStringArray(awaiter));
        }
    }

    internal sealed partial class AwaitStringArray
    {
        public override Ply<string[]> Invoke(Unit unit)
        {
            return new Ply<string[]>(Awaiter.GetResult());
        }
    }

    internal sealed partial class FetchPartsInnerComputation
    {
        /// <summary>Downloads every attachment of the summary and names it.</summary>
        public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Unit unit)
        {
            PartTaskSelector selector = new PartTaskSelector(CancelToken, NameMapper, Folder, Summary);
            Task<Tuple<MimeEntity, string>>[] tasks = Summary.Attachments.Select(part => selector.Invoke(part)).ToArray();
            TaskAwaiter<Tuple<MimeEntity, string>[]> awaiter = Task.WhenAll(tasks).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<MimeEntity, string>[]>>.Await<TaskAwaiter<Tuple<MimeEntity, string>[]>, Tuple<MimeEntity, string>[]>(ref awaiter, new AwaitPartArray(awaiter));
        }
    }

    internal sealed partial class AwaitPartArray
    {
        public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Unit unit)
        {
            return new Ply<FSharpOption<Tuple<MimeEntity, string>[]>>(FSharpOption<Tuple<MimeEntity, string>[]>.Some(Awaiter.GetResult()));
        }
    }

    internal sealed partial class PartNameResolver
    {
        /// <summary>Downloads one body part of the message.</summary>
        public override Ply<Tuple<MimeEntity, string>> Invoke(Unit unit)
        {
            TaskAwaiter<MimeEntity> awaiter = Folder.GetBodyPartAsync(Summary.UniqueId, Part, CancelToken).GetAwaiter();
            return TplPrimitives.Binder<Tuple<MimeEntity, string>>.Await<TaskAwaiter<MimeEntity>, MimeEntity>(ref awaiter, new ResolvePartNameAwaiter(NameMapper, awaiter));
        }
    }

    internal sealed partial class ResolvePartNameAwaiter
    {
        public override Ply<Tuple<MimeEntity, string>> Invoke(Unit unit)
        {
            return ResolvePartName(NameMapper, Awaiter.GetResult());
        }
    }

    internal sealed partial class FetchPartsWithFilter
    {
        /// <summary>
        /// Keeps the wanted parts (all of them when IncludeInline) and writes each to the folder
        /// named by Subject.
        /// </summary>
        public override Ply<string[]> Invoke(Unit unit)
        {
            EntityNotBinaryFilter filter = new EntityNotBinaryFilter(IncludeInline);
            ResolvePartNameFromSummary store = new ResolvePartNameFromSummary(CancelToken, Subject, Summary);
            Task<string>[] tasks = Parts.Where(entry => filter.Invoke(entry)).Select(entry => store.Invoke(entry)).ToArray();
            TaskAwaiter<string[]> awaiter = Task.WhenAll(tasks).GetAwaiter();
            return TplPrimitives.Binder<string[]>.Await<TaskAwaiter<string[]>, string[]>(ref awaiter, new AwaitStringArrayResult(awaiter));
        }
    }

    internal sealed partial class AwaitStringArrayResult
    {
        public override Ply<string[]> Invoke(Unit unit)
        {
            return new Ply<string[]>(Awaiter.GetResult());
        }
    }

    internal sealed partial class PartNameComputation
    {
        /// <summary>
        /// Writes the entity to FallbackName in the folder NameMapper and gives the file's path: a
        /// MIME part its decoded content, an attached message the whole message.
        /// </summary>
        public override Ply<string> Invoke(Unit unit)
        {
            string path = Path.Combine(NameMapper, FallbackName);
            TaskAwaiter awaiter;
            if (Entity is MessagePart messagePart)
            {
                awaiter = messagePart.Message.WriteToAsync(path, CancelToken).GetAwaiter();
            }
            else if (Entity is MimePart mimePart)
            {
                awaiter = ((Task)TplPrimitives.runAsTask<Unit>(new SavePartToFile(CancelToken, path, mimePart))).GetAwaiter();
            }
            else
            {
                return new Ply<string>(Helper.systemfail<string>(StringLookup.LookupString(-1667699696)));
            }
            return TplPrimitives.Binder<string>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitStringResult(path, awaiter));
        }
    }

    internal sealed partial class AwaitStringResult
    {
        public override Ply<string> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return new Ply<string>(Value);
        }
    }

    internal sealed partial class AwaitVoidResult
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return TplPrimitives.zero;
        }
    }

    internal sealed partial class CloseFileStream
    {
        public override Unit Invoke(Unit unit)
        {
            Stream.Dispose();
            return null;
        }
    }
}
