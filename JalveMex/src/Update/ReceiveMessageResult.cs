/*
 * Holds one read's bytes and, from AsyncTcpClient, the receiving TcpClient.
 */
using System;

namespace JalveMex.Update
{
   public class ReceiveMessageResult
    {
       public byte[] Data { get; set; }
       public Object Handler { get; set; }
    }
}
