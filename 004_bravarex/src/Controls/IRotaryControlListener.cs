using System.Linq;

#nullable enable

namespace bravarex.Controls
{
    /// <summary>
    /// Abstracts away events from the rotary control to make it easier to implement listeners in a view with less boilerplate.
    /// </summary>
    public interface IRotaryControlListener
    {
        /// <summary>
        /// Gets called when the rotary control has changed from on to off.
        /// </summary>
        void StateChanged(bool aState);

        /// <summary>
        /// Gets called when the user has pressed on the rotary control.
        /// </summary>
        void IncrementStep();

        /// <summary>
        /// Gets called when the user has pressed down on the rotary control.
        /// </summary>
        void DecrementStep();
    }
}
