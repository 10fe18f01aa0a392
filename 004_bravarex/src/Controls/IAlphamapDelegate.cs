using AndroidX.RecyclerView.Widget;

namespace bravarex.Controls
{
    /// <summary>
    /// Slightly rewires function on an alphamap indicator.
    /// This interface controls how an alphamap indicator will behave at runtime.
    /// </summary>
    public interface IAlphamapDelegate
    {
        /// <summary>
        /// Gets a handle to the view in the control this delegate controls.
        /// (As in, the thing the user interacts with)
        /// </summary>
        /// <remarks>
        /// This method can be called anywhere if implemented on the main thread.
        /// </remarks>
        AlphamapHandle GetHandleView();

        /// <summary>
        /// Gets called when the user has dragged the handle for this control
        /// indicating a jump to a certain spot in the content view, usually a
        /// <see cref="RecyclerView"/>.
        /// </summary>
        /// <param name="alphamapIndex">
        /// The index indicating how far in to jump. Indices are ordinal and 0-indexed.
        /// </param>
        /// <param name="alphamapCharacter">
        /// The effective healthy-version of the character to jump to.
        /// Useful for communicating sorting.
        /// </param>
        void OnAlphamapJumpRequested(int alphamapIndex, string alphamapCharacter);
    }
}
