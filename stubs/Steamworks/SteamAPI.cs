// Stand-in for Steamworks.NET (the Steam client API): start-up, and delivery of callbacks and call results.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static Queue<Action> pending = new Queue<Action>();
        private static ulong lastCall;

        public static bool Init()
        {
            return true;
        }

        public static void Shutdown()
        {
        }

        /// <summary>
        /// Delivers what was queued before this call; what the handlers queue waits for the next call.
        /// </summary>
        public static void RunCallbacks()
        {
            for (int n = pending.Count; n > 0; n--)
            {
                pending.Dequeue()();
            }
        }

        internal static SteamAPICall_t PostCallResult<T>(T result)
        {
            SteamAPICall_t handle = new SteamAPICall_t(++lastCall);
            pending.Enqueue(() => CallResult<T>.Deliver(handle, result));
            return handle;
        }

        internal static void PostCallback<T>(Func<T> result)
        {
            pending.Enqueue(() => Callback<T>.Deliver(result()));
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static Dictionary<ulong, CallResult<T>> waiting = new Dictionary<ulong, CallResult<T>>();
        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall;

        public CallResult(APIDispatchDelegate func = null)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                m_Func = func;
            }
            Cancel();
            m_hAPICall = hAPICall;
            waiting[hAPICall.m_SteamAPICall] = this;
        }

        public bool IsActive()
        {
            CallResult<T> callResult;
            return waiting.TryGetValue(m_hAPICall.m_SteamAPICall, out callResult) && callResult == this;
        }

        public void Cancel()
        {
            if (IsActive())
            {
                waiting.Remove(m_hAPICall.m_SteamAPICall);
            }
        }

        internal static void Deliver(SteamAPICall_t hAPICall, T result)
        {
            CallResult<T> callResult;
            if (waiting.TryGetValue(hAPICall.m_SteamAPICall, out callResult))
            {
                waiting.Remove(hAPICall.m_SteamAPICall);
                if (callResult.m_Func != null)
                {
                    callResult.m_Func(result, false);
                }
            }
        }
    }

    /// <summary>
    /// Stays registered for the rest of the run and receives every callback of its type.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static List<Callback<T>> registered = new List<Callback<T>>();
        private DispatchDelegate m_Func;

        public Callback(DispatchDelegate func)
        {
            m_Func = func;
            registered.Add(this);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        internal static void Deliver(T value)
        {
            foreach (Callback<T> callback in registered.ToArray())
            {
                callback.m_Func(value);
            }
        }
    }
}
