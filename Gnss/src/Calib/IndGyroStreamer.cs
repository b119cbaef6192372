/*
 * Collects aV messages from a session into an observable list, counts them, and can decode them or
 * join their bodies. LinkBlock builds an ActionBlock that passes each message to ProcessMessage
 * and links it to the session's raw source with completion propagation. AvList fills only after
 * that link is made, and Clear empties it and resets the counter.
 */
using System;
using DorvoTor;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using Gnss.Greis;
namespace Gnss.Calib
  {
  public class IndGyroStreamer : NonEpochStreamer
    {
    public override string[] NonEpochMessages { get { return new []{"aV"}; } }
    public AvMessage[] Avs
      {
      get
        {
        // Decodes again on every read, so each access builds a new array from the current AvList.
        return AvList.Select(m => m.GetWrappedMessage())
                     .Select(m => GnssMsgDecoder.DecodeAvMessage(m.Body, m.Header))
                     .ToArray();
        }
      }
    public ObservableCollection<IGnssMessage> AvList { get; } = new ObservableCollection<IGnssMessage>();
    public int MessagesCount { get; set; }

    protected override IDisposable LinkBlock(IGnssSession session)
      {
      ActionBlock = new ActionBlock<IGnssMessage>(x=>ProcessMessage(x));

      return session.TelnerenRawSource.LinkTo(ActionBlock, new DataflowLinkOptions{PropagateCompletion = true}, x=>
        {
        var wMes = x as WrapGnssMessage;
        // Only wrapped messages with Id 4 reach this block; any other message, wrapped or not, is
        // filtered out.
        return wMes != null && wMes.Id == 4;
        });
      }

    protected override void ProcessMessage(IGnssMessage message)
      {
      AvList.Add(message);
      MessagesCount++;
      }

    public override void Clear()
      {
      AvList.Clear();
      MessagesCount = 0;
      }

    public byte[] GetRawMessages()
      {
      // Drops the first byte of each body before joining: bodies of 5 and 3 bytes give a 6-byte
      // result, and an empty list gives an empty array.
      var avBodies = AvList.Select(m => m.Body.Skip(1).ToArray()).ToArray();
      var bytes = new byte[avBodies.Sum(a=>a.Count())];
      var offset = 0;
      foreach (var avBody in avBodies)
        {
        System.Buffer.BlockCopy(avBody, 0, bytes, offset, avBody.Length);
        offset += avBody.Length;
        }
      return bytes;
      }
    }
  }
