/*
 * Stand-in for the phone's scheduler (Microsoft.Phone.Scheduler in the Windows Phone 7.5 SDK):
 * reminders, periodic tasks, ScheduledActionService and the background agent's base class.
 * Actions are kept in memory by name, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Scheduler
{
    public enum RecurrenceInterval
    {
        None,
        Weekly
    }

    public abstract class ScheduledAction
    {
        internal ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public DateTime BeginTime { get; set; }

        public DateTime ExpirationTime { get; set; }

        /// <summary>True while the action is held by ScheduledActionService.</summary>
        public bool IsScheduled { get; internal set; }
    }

    public abstract class ScheduledNotification : ScheduledAction
    {
        internal ScheduledNotification(string name)
            : base(name)
        {
        }

        public string Title { get; set; }

        public string Content { get; set; }

        public RecurrenceInterval RecurrenceType { get; set; }
    }

    public sealed class Reminder : ScheduledNotification
    {
        public Reminder(string name)
            : base(name)
        {
        }

        public Uri NavigationUri { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        internal ScheduledTask(string name)
            : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name)
            : base(name)
        {
        }
    }

    public static class ScheduledActionService
    {
        private static readonly List<ScheduledAction> actions = new List<ScheduledAction>();

        /// <summary>The action with that name, or null.</summary>
        public static ScheduledAction Find(string name)
        {
            return actions.FirstOrDefault(a => a.Name == name);
        }

        public static void Add(ScheduledAction action)
        {
            if (actions.Any(a => a.Name == action.Name))
            {
                throw new InvalidOperationException("BNS Error: An action named " + action.Name + " already exists.");
            }
            actions.Add(action);
            action.IsScheduled = true;
        }

        public static void Remove(string name)
        {
            ScheduledAction action = actions.FirstOrDefault(a => a.Name == name);
            if (action == null)
            {
                throw new InvalidOperationException("BNS Error: No action named " + name + " exists.");
            }
            actions.Remove(action);
            action.IsScheduled = false;
        }

        /// <summary>Host: the scheduled actions, in the order they were added.</summary>
        public static IEnumerable<ScheduledAction> GetActions()
        {
            return actions.ToArray();
        }
    }

    /// <summary>Base of the background agent that the phone runs for a scheduled task.</summary>
    public abstract class ScheduledTaskAgent
    {
        private bool completed;

        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>The agent tells the phone it has finished its work.</summary>
        protected void NotifyComplete()
        {
            completed = true;
        }

        /// <summary>Host: runs the agent for the task; true if it called NotifyComplete.</summary>
        public bool Invoke(ScheduledTask task)
        {
            completed = false;
            OnInvoke(task);
            return completed;
        }
    }
}
