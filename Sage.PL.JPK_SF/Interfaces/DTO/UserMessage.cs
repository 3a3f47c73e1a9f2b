/*
 * A message for the user with its severity and allowed answers, plus the event args that carry it
 * from a view model's UserMessage event to the view, which picks the message box icon from Type.
 */
using System;

namespace Sage.PL.JPK_SF.Interfaces.DTO
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public enum PossibleActions
    {
        OK
    }

    public class UserMessage
    {
        public string Text { get; }
        public MessageType Type { get; }
        public PossibleActions Actions { get; }

        public UserMessage(string text, MessageType type, PossibleActions actions)
        {
            Text = text;
            Type = type;
            Actions = actions;
        }
    }

    public class UserMessageEventArgs : EventArgs
    {
        public UserMessage Message { get; }

        public UserMessageEventArgs(UserMessage message)
        {
            Message = message;
        }
    }
}
