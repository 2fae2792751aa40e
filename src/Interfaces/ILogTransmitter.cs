/*
 * Contract for reporting log output at message, warning and error levels; errors accept a text, an
 * exception, or both.
 */
using System;

namespace OntologyTool.Core.Interfaces
{
    public interface ILogTransmitter
    {
        void SendMessage(string message);
        void SendWarning(string message);
        void SendError(string message);
        void SendError(Exception exception);
        void SendError(Exception exception, string message);
    }
}
