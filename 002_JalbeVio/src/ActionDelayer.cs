/*
 * Runs callbacks after a delay measured in frame time by starting a coroutine on the shared
 * CoroutineManager instance. Each public DelayAction overload forwards to a CoDelayAction
 * coroutine and fills the callbacks it does not take with null. The coroutine has two timed phases
 * of equal length. During the first, onDelayingEnter gets the elapsed time each frame, then
 * delayedFunction runs once. A second phase, with onDelayingExit called each frame, follows only
 * when onDelayingExit or onEnd is given, and onEnd runs after it. Overloads taking a single args
 * array pass that same array to every callback.
 */
using System.Collections;

namespace JalbeVio
{
	/// <summary>
	/// Provides a simple action Delayer for Coroutines
	/// </summary>
	public static class ActionDelayer
	{
        #region Delegates
        /// <summary>
        /// Per-frame callback that receives the elapsed time of the current phase, the phase length
        /// and the caller's arguments; on the last call the elapsed value can be greater than
        /// delayTime.
        /// </summary>
        public delegate void ActionOnTimer(float timer, float delayTime, object[] objs);
        /// <summary>
        /// One-shot callback run at the end of a phase with the caller's arguments.
        /// </summary>
        public delegate void ActionToDo(object[] objs);
        #endregion

        #region Public Methods
        /// <summary>
        /// The call returns at once and the delayed work happens over later frames; the coroutine
        /// handle is discarded, so the caller gets nothing to stop it with.
        /// </summary>
        public static void DelayAction(float delayTime, ActionToDo delayedFunction, object[] delayedFunctionArgs)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(
                CoDelayAction(delayTime, null, null, delayedFunction, delayedFunctionArgs, null, null, null, null));
        }
        public static void DelayAction(float delayTime, ActionToDo delayedFunction, object[] delayedFunctionArgs, ActionToDo onEnd, object[] endArgs)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(
                CoDelayAction(delayTime, null, null, delayedFunction, delayedFunctionArgs, null, null, onEnd, endArgs));
        }
        /// <summary>
        /// Every callback's arguments come from the single args array; because onEnd is passed, a
        /// second wait of delayTime with no per-frame callback separates delayedFunction from
        /// onEnd.
        /// </summary>
        public static void DelayAction(float delayTime, ActionToDo delayedFunction, ActionToDo onEnd, object[] args)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(
                CoDelayAction(delayTime, null, delayedFunction, null, onEnd, args));
        }
        public static void DelayAction(float delayTime, ActionOnTimer onDelayingEnter, object[] onDelayingEnterArgs, ActionToDo delayedFunction, object[] delayedFunctionArgs, ActionOnTimer onDelayingExit, object[] onDelayingExitArgs, ActionToDo onEnd, object[] endArgs)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(
                CoDelayAction(delayTime, onDelayingEnter, onDelayingEnterArgs, delayedFunction, delayedFunctionArgs, onDelayingExit, onDelayingExitArgs, onEnd, endArgs));
        }
        public static void DelayAction(float delayTime, ActionOnTimer onDelayingEnter, ActionToDo delayedFunction, ActionOnTimer onDelayingExit, ActionToDo onEnd, object[] args)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(
                CoDelayAction(delayTime, onDelayingEnter, delayedFunction, onDelayingExit, onEnd, args));
        }
        #endregion

        #region Delay Coroutines
        static IEnumerator CoDelayAction(float delayTime, ActionToDo delayedFunction, object[] delayedFunctionArgs)
        {
             // Passing null as the third argument selects the (delayTime, delayedFunction, onEnd,
             // args) overload, so onEnd is null and no second phase runs; Unity runs the yielded
             // enumerator as a nested coroutine before this one ends.
             yield return CoDelayAction(delayTime, delayedFunction, null, delayedFunctionArgs);
        }
        static IEnumerator CoDelayAction(float delayTime, ActionToDo delayedFunction, object[] delayedFunctionArgs, ActionToDo onEnd, object[] endArgs)
        {
            yield return CoDelayAction(delayTime, null, null, delayedFunction, delayedFunctionArgs, null, null, onEnd, endArgs);
        }
        static IEnumerator CoDelayAction(float delayTime, ActionToDo delayedFunction, ActionToDo onEnd, object[] args)
        {
            yield return CoDelayAction(delayTime, null, delayedFunction, null, onEnd, args);
        }
        static IEnumerator CoDelayAction(float delayTime, ActionOnTimer onDelayingEnter, object[] onDelayingEnterArgs, ActionToDo delayedFunction, object[] delayedFunctionArgs, ActionOnTimer onDelayingExit, object[] onDelayingExitArgs, ActionToDo onEnd, object[] endArgs)
        {
            // Example: delayTime 1 with frames of 0.4 s gives timer values 0.4, 0.8 and 1.2, so
            // onDelayingEnter is called three times and delayedFunction runs on the next frame.
            // With a delayTime of zero or less the loop is skipped and delayedFunction runs during
            // the DelayAction call itself.
            float timer = 0f;
            while (timer < delayTime)
            {
                timer += UnityEngine.Time.deltaTime;
                if (onDelayingEnter != null) onDelayingEnter(timer, delayTime, onDelayingEnterArgs);
                // Yielding 0 waits one frame, so each pass adds exactly one frame's deltaTime.
                yield return 0;
            }
            if (delayedFunction != null) delayedFunction(delayedFunctionArgs);
            // When both exit-phase callbacks are null the second phase is skipped and the
            // coroutine ends right after delayedFunction.
            if (onDelayingExit != null || onEnd != null)
            {
                // The timer restarts so the exit phase lasts another full delayTime.
                timer = 0f;
                while (timer < delayTime)
                {
                    timer += UnityEngine.Time.deltaTime;
                    if (onDelayingExit != null) onDelayingExit(timer, delayTime, onDelayingExitArgs);
                    yield return 0;
                }
                if (onEnd != null) onEnd(endArgs);
            }
        }
        /// <summary>
        /// Same two-phase sequence as the overload above, but every callback receives the one
        /// shared args array.
        /// </summary>
        static IEnumerator CoDelayAction(float delayTime, ActionOnTimer onDelayingEnter, ActionToDo delayedFunction, ActionOnTimer onDelayingExit, ActionToDo onEnd, object[] args)
        {
            float timer = 0f;
            while (timer < delayTime)
            {
                timer += UnityEngine.Time.deltaTime;
                if (onDelayingEnter != null) onDelayingEnter(timer, delayTime, args);
                yield return 0;
            }
            if (delayedFunction != null) delayedFunction(args);
            if (onDelayingExit != null || onEnd != null)
            {
                timer = 0f;
                while (timer < delayTime)
                {
                    timer += UnityEngine.Time.deltaTime;
                    if (onDelayingExit != null) onDelayingExit(timer, delayTime, args);
                    yield return 0;
                }
                if (onEnd != null) onEnd(args);
            }
        }

        #endregion
    }
}
