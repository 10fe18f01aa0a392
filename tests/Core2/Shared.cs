namespace Tests.Core2
{
    /// <summary>The app's services in MvvmCross' container, shared with the other tests: the one there, else this one.</summary>
    internal static class Shared
    {
        public static T Get<T>(T aFallback) where T : class
        {
            lock (typeof(Shared))
            {
                if (MvvmCross.Mvx.IoCProvider.TryResolve(out T found)) return found;
                MvvmCross.Mvx.IoCProvider.RegisterSingleton(aFallback);
                return aFallback;
            }
        }
    }
}
