using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// The output stream mailboxes of the running sessions, by output stream id, each kept for a day at most.
    /// </summary>
    public class RunSessionOutputStreamsStorage : IRunSessionOutputStreamsStorage
    {
        private readonly ITTLConcurrentDictionary<string, RunSessionOutputStreamMailbox> _mailboxes;
        private readonly TimeSpan _defaultTtl = TimeSpan.FromHours(24);

        public RunSessionOutputStreamsStorage(ITTLConcurrentDictionary<string, RunSessionOutputStreamMailbox> mailboxes)
        {
            _mailboxes = mailboxes ?? throw new ArgumentNullException(nameof(mailboxes));
        }

        public async Task Save(string outputStreamId, Stream stream, CancellationToken cancellationToken)
        {
            if (outputStreamId == null) throw new ArgumentNullException(nameof(outputStreamId));
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            if (_mailboxes.TryGetValue(outputStreamId, out var mailbox))
            {
                mailbox.SetOutputStream(stream);
                await mailbox.WaitConsumption(cancellationToken).ConfigureAwait(false);
            }
        }

        public bool TryRemove(string outputStreamId)
        {
            if (outputStreamId == null) throw new ArgumentNullException(nameof(outputStreamId));
            return _mailboxes.TryRemoveItem(outputStreamId, out _);
        }

        public RunSessionOutputStreamMailbox CreateMailbox()
        {
            var id = $"resmb_{ConvertHelper.ToBase64StringUrlSafe(RandomNumberGenerator.GetBytes(32))}";
            var mailbox = new RunSessionOutputStreamMailbox(id, this);
            _mailboxes.AddOrUpdate(id, mailbox, DateTime.UtcNow.Add(_defaultTtl));
            return mailbox;
        }
    }
}
