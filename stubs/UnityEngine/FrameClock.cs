// Engine stand-in only: Unity's frames keep pace with the wall clock, the stand-in's run as fast as they can. UniRx's
// time-based operators (Delay, Throttle, ...) compare due times with their scheduler's Now; so that they agree with
// the frame loop, the default time-based scheduler is Scheduler.MainThread telling time by the frame clock (Time.time).
using System;
using UniRx;

namespace UnityEngine
{
    sealed class FrameClockScheduler : IScheduler, ISchedulerPeriodic, ISchedulerQueueing
    {
        static readonly DateTimeOffset s_Origin = DateTimeOffset.UtcNow;
        static IScheduler MainThread { get { return Scheduler.MainThread; } }

        public DateTimeOffset Now { get { return s_Origin.AddSeconds(Time.time); } }
        public IDisposable Schedule(Action action) { return MainThread.Schedule(action); }
        public IDisposable Schedule(TimeSpan dueTime, Action action) { return MainThread.Schedule(dueTime, action); }
        public IDisposable SchedulePeriodic(TimeSpan period, Action action) { return ((ISchedulerPeriodic)MainThread).SchedulePeriodic(period, action); }
        public void ScheduleQueueing<T>(ICancelable cancel, T state, Action<T> action) { ((ISchedulerQueueing)MainThread).ScheduleQueueing(cancel, state, action); }
    }
}
