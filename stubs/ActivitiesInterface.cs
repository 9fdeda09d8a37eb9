// Stand-in for the workflow host's activity interface (ActivitiesInterface): the base activity,
// its content, exit codes, user actions, purposes and log events, with the members Security calls.
using System;

namespace ActivitiesInterface
{
    public enum ExitCode
    {
        None,
        Failure,
        Aborted,
        ConnectionToDeviceFailed,
    }

    public enum UserAction
    {
        None,
        Retry,
        Cancel,
    }

    /// <summary>
    /// Why an activity ended; the host reads it from Done.
    /// </summary>
    public abstract class ActivityPurpose
    {
    }

    public class SuccessPurpose : ActivityPurpose
    {
    }

    public class CancelPurpose : ActivityPurpose
    {
    }

    public class RetryPurpose : ActivityPurpose
    {
    }

    public class TerminatedPurpose : ActivityPurpose
    {
    }

    public class FailurePurpose : ActivityPurpose
    {
    }

    public interface IActivityContent
    {
        ExitCode LastExitCode { get; set; }

        /// <summary>
        /// Set by the host when the user answers; a change raises StorageChangedEvent.
        /// </summary>
        UserAction UserAction { get; set; }

        bool RetryFailedComPorts { get; set; }

        event EventHandler StorageChangedEvent;
    }

    public class LoggableEventArgs : EventArgs
    {
        public enum Levels
        {
            Error,
            Medium,
        }

        public LoggableEventArgs(string message, Levels level)
        {
            Message = message;
            Level = level;
        }

        public string Message { get; private set; }
        public Levels Level { get; private set; }
    }

    /// <summary>
    /// A workflow step: the host calls Run and waits for Done.
    /// </summary>
    public abstract class Activity
    {
        protected Activity(IActivityContent activityContent, bool waitForUserInput)
        {
            WaitForUserInput = waitForUserInput;
        }

        public event Action<ActivityPurpose> Done;

        /// <summary>
        /// Raised when the activity waits for the user; the host answers by setting the content's
        /// UserAction before it returns.
        /// </summary>
        public event EventHandler UserInteractionRequested;

        public event EventHandler<LoggableEventArgs> LoggableEvent;

        public abstract string Name { get; }

        protected bool WaitForUserInput { get; private set; }

        protected bool Terminating { get; private set; }

        public void Run()
        {
            ResetActivity();
            RunActivity();
        }

        public void Terminate()
        {
            Terminating = true;
        }

        protected abstract void ResetActivity();

        protected abstract void RunActivity();

        protected void InvokeDone(ActivityPurpose purpose)
        {
            Done?.Invoke(purpose);
        }

        protected void FinishAsUnsuccessful()
        {
            InvokeDone(new FailurePurpose());
        }

        protected void WaitForUserToCompleteInteraction()
        {
            UserInteractionRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void InvokeLoggableEvent(string message, LoggableEventArgs.Levels level)
        {
            LoggableEvent?.Invoke(this, new LoggableEventArgs(message, level));
        }
    }
}
