/*
 * Contract for a socket transport: connect by host and port, send and receive byte arrays, step
 * its state, close, and report errors as text.
 */
using System;

namespace Studio.Socket
{
    public interface ISocket
    {
        void Connect(String host, Int32 port);

        Boolean IsConnected();
        void Send(Byte[] buffer);

        Byte[] Recv();

        void ProcessState();

        void Close();

        String Error();
    }
}
