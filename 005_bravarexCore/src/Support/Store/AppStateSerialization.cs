/*
 * Wraps JSON conversion of app state so that failures come back as a false result or a null string
 * instead of an exception, with the exception logged when a log is given.
 */
using System;
using meldaTo;
using Newtonsoft.Json;

namespace bravarex.Core.Support.Store
{
    public static class AppStateSerialization
    {
        public static bool DeserializeFromJson<TAppState>(out TAppState loadedState, string jsonState, Action<Exception> errorCallback, ILog log = null) where TAppState : class, IAppState
        {
            // Null or empty input returns false with loadedState null, without logging or invoking
            // errorCallback, so the callback alone does not reveal every false result.
            if (!string.IsNullOrEmpty(jsonState))
            {
                TAppState deserializedWrapper;
                try
                {
                    deserializedWrapper = SupportJsonSerialization.Deserialize<TAppState>(jsonState);
                }
                catch (Exception e)
                {
                    log?.With(nameof(AppStateSerialization), nameof(DeserializeFromJson)).Write("Failed to deserialise app state from JSON", e);
                    errorCallback?.Invoke(e);
                    loadedState = null;
                    return false;
                }

                loadedState = deserializedWrapper;
                return true;
            }

            loadedState = null;
            return false;
        }

        public static string SerialiseToJson<TAppState>(TAppState state, Formatting formatting, ILog log = null) where TAppState : class, IAppState
        {
            try
            {
                return SupportJsonSerialization.Serialize(state, formatting);
            }
            catch (Exception e)
            {
                log?.Write("Failed to correctly serialise app state.", e);
                // Null is how the caller learns that serialization failed, because the exception
                // is not rethrown.
                return null;
            }
        }
    }
}
