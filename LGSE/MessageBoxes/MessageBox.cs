using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LGSE.MessageBoxes
{
    /// <summary>
    /// The answers a message box takes.
    /// </summary>
    public enum MessageBoxButtons
    {
        /// <summary>
        /// No answer: the box stays until its owner sets Delete.
        /// </summary>
        None,
        /// <summary>
        /// A answers.
        /// </summary>
        OK,
        /// <summary>
        /// A answers OK, B answers Cancel.
        /// </summary>
        OKCancel
    }

    /// <summary>
    /// A titled message shown by the MessageBoxManager. When answered it raises ButtonPressed with the
    /// pad button and goes.
    /// </summary>
    public class MessageBox
    {
        public delegate void buttonPressed(object sender, Buttons button);

        public event buttonPressed ButtonPressed;

        internal readonly string Title, Message;
        internal readonly MessageBoxButtons Buttons;
        internal readonly Color Color;

        /// <summary>
        /// Set once the box has been shown for an update, so the press that opened it cannot answer it.
        /// </summary>
        internal bool isReady;

        /// <summary>
        /// Set by the owner to take the box away without an answer.
        /// </summary>
        public bool Delete { get; set; }

        public MessageBox(string title, string message, MessageBoxButtons buttons)
            : this(title, message, buttons, new Color(78, 146, 224))
        {
        }

        public MessageBox(string title, string message, MessageBoxButtons buttons, Color color)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            Color = color;
        }

        internal void Answer(Buttons button)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(this, button);
            }
        }
    }
}
