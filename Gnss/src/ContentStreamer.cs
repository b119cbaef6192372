/*
 * Collects the bodies of id-100 wrapped messages from a session's raw message source into a list
 * and exposes them joined as UTF-8 text. LinkBlock clears earlier content and links a fresh action
 * block. A message whose body is four bytes or shorter ends collection by completing the block and
 * unlinking, and IsCompleted lets callers await that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Gnss.Greis;
using DorvoTor;
using Utilities;
using static Utilities.Logger;

namespace Gnss
{
    public class ContentStreamer : MessageStreamerBase
    {
        private ActionBlock<IGnssMessage> _actionBlock;

        public string Content => string.Join("" , ContentBytes.Select(b =>
        {
            return Encoding.UTF8.GetString(b);
        }));

        public List<byte[]> ContentBytes { get; private set; } = new List<byte[]>();
        protected override IDisposable LinkBlock(IGnssSession session)
        {
            Clear();

            _actionBlock = new ActionBlock<IGnssMessage>(x => ProcessMessage(x));
            var linkOptions = new DataflowLinkOptions { PropagateCompletion = true };
            return session.TelnerenRawSource.LinkTo(_actionBlock, linkOptions, x => x is WrapGnssMessage wrapped && wrapped.Id == 100); 
        }
        public ContentStreamer()
        {
        }

        private void ProcessMessage(IGnssMessage message)
        {
            var dataMessage = message as WrapGnssMessage;
            if (dataMessage == null)
                return;
            // A body of four bytes or fewer has nothing left after the two-byte trim, so it ends
            // collection instead of adding an entry.
            if (dataMessage.Body.Length <= 4)
            {
                Complete();
                return;
            }

            // Drops two leading bytes and keeps Lenght minus four. For example, Lenght 10 keeps
            // bytes 2 to 7. The count comes from the message's Lenght, not Body.Length.
            var bytes = message.Body.Skip(2)
                .Take(message.Lenght - 4)
                .ToArray();
            ContentBytes.Add(bytes);
        }

        private void Clear()
        {
            ContentBytes.Clear();
        }

        public override Task Complete()
        {
            _actionBlock.Complete();
            Unlink();
            return Task.FromResult((object) null);
        }

        public override void Unlink()
        {
            // Removes the link from the session's tracking collections, then disposes it here,
            // because the session only forgets the link.
            if (IsLinked)
            {
                if (Session!=null)
                    Session.UnlinkMessageBlockAsync(Linked);
                Linked.Dispose();
                Linked = null;
            }
        }

       

        public async Task IsCompleted()
        {
            if (_actionBlock != null)
                await _actionBlock.Completion;

        }

    }
}
