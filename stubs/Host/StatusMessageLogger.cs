// Stand-in for the host program's status message logger (IStatusMessageLogger): it keeps messages, tells the
// subscribed IStatusMessageEventSink2 clients of new, acknowledged and deleted ones, and counts the unacknowledged
// messages of a type.
using System.Collections.Generic;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;

namespace Lornevia.Host.Stubs
{
  public class StatusMessage : IStatusMessage
  {
    public StatusMessage(int type, string text)
    {
      Type = type;
      MessageText = text;
    }

    public int Type { get; private set; }
    public string MessageText { get; private set; }
    public bool Acknowledged { get; set; }
  }

  public class StatusMessageLogger : IStatusMessageLogger
  {
    private readonly Dictionary<IStatusMessageEventSink2, uint> clients = new Dictionary<IStatusMessageEventSink2, uint>();
    private readonly List<StatusMessage> messages = new List<StatusMessage>();

    public void AddEventClient(object client, uint messageTypeMask, object reserved)
    {
      clients[(IStatusMessageEventSink2)client] = messageTypeMask;
    }

    public void RemoveEventClient(object client)
    {
      clients.Remove((IStatusMessageEventSink2)client);
    }

    public void GetMessageCountNotAcknowledged(uint messageType, object reserved, out int count)
    {
      count = messages.Count(m => (uint)m.Type == messageType && !m.Acknowledged);
    }

    public StatusMessage Add(int type, string text)
    {
      var message = new StatusMessage(type, text);
      messages.Add(message);
      Tell(type, sink => sink.NotifyNewMessage(message));
      return message;
    }

    public void Acknowledge(StatusMessage message)
    {
      message.Acknowledged = true;
      Tell(message.Type, sink => sink.NotifyMessageAcknowledged(message));
    }

    /// <summary>Deletes a message; null tells the clients that messages were deleted without naming one.</summary>
    public void Delete(StatusMessage message)
    {
      messages.Remove(message);
      Tell(message == null ? -1 : message.Type, sink => sink.NotifyMessageDeleted(message));
    }

    private void Tell(int type, System.Action<IStatusMessageEventSink2> call)
    {
      foreach (var client in clients.ToArray())
        if ((client.Value & (uint)type) != 0)
          call(client.Key);
    }
  }
}
