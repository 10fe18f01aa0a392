/*
 * Reducer for the About settings. On PrepareForStartup it returns the instance given to its
 * constructor, and for any other action it returns the incoming state unchanged.
 */
using Core.Common.Redux;

namespace bravarex.Core.Settings.About.Store
{
    public class AboutReducer
    {
        private readonly AboutState state;

        public AboutReducer(AboutState state)
        {
            this.state = state;
        }

        public AboutState Reduce(AboutState state, Redux.IAction action)
        {
            switch (action)
            {
                case PrepareForStartup a:
                    return PrepareForStartup(state, a);
            }

            return state;
        }

        /// <summary>
        /// The incoming state is ignored, so every startup dispatch yields the same
        /// constructor-supplied object.
        /// </summary>
        private AboutState PrepareForStartup(AboutState state, PrepareForStartup action)
        {
            return this.state;
        }
    }
}
