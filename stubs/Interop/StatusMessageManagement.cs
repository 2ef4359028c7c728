// Stand-in declarations for the larger system's status message interfaces (an interop assembly that is not
// available here). Only the members the library calls or implements are declared.
using System;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
  public interface IStatusMessage
  {
    int Type { get; }
    string MessageText { get; }
  }

  public interface IStatusMessageEventSink2
  {
    void NotifyNewMessage(IStatusMessage pIStatusMessage);
    void NotifyMessageAcknowledged(IStatusMessage pIStatusMessage);
    void NotifyMessageDeleted(IStatusMessage pIStatusMessage);
  }

  [Guid("5E0F6A31-7C2B-4D38-9A61-2C0B6E4F1A01")]
  public interface IStatusMessageLogger
  {
    void AddEventClient(object client, uint messageTypeMask, object reserved);
    void RemoveEventClient(object client);
    void GetMessageCountNotAcknowledged(uint messageType, object reserved, out int count);
  }

  public interface IStatusMessageSoundGenerator
  {
    void GenerateSound(string file);
    void Reset();
  }
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
}

namespace Lornevia.CommonAndInterfaces.Interop.EngineeringUnit
{
}
