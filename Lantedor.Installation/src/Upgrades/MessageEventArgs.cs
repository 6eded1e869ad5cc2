/*
 * Carries one text message for an event handler, and the message can be replaced after
 * construction.
 */
using System;

namespace Lantedor.Installation.Upgrades
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
