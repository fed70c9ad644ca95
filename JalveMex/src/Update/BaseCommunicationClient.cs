/*
 * Abstract transport used by the update services. Subclasses connect, close and send bytes, and
 * report through two public callback fields: one for received data and one for link state.
 */
using System;
using System.Text;

namespace JalveMex.Update
{
  public  abstract class BaseCommunicationClient
    {
      public volatile bool connectErrorSendData;

      public ReceiveMessageCallback MessageReveived;
      public ConnectDeviceCallback DeviceConnected;
      public abstract void Connect();
      public abstract void Close();
      public abstract void SendMessage(byte[] data);
      public abstract int ConnectTimeCout { get; set; }
      public abstract bool Connected { get; }

      /// <summary>
      /// Turns each byte into two upper-case hex digits and a space, so {0x0A, 0xFF} gives "0A FF
      /// ".
      /// </summary>
      public string ConvertBytesToString(byte[] bytes)
      {
          var result = new StringBuilder();
          foreach (byte t in bytes)
          {
              var str = Convert.ToString(t, 16);
              str = str.PadLeft(2, '0').ToUpper();
              result.Append(str + " ");
          }
          return result.ToString();
      }
    }
}
