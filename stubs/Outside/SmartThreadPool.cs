// Stand-in for Amib.Threading's SmartThreadPool (not served here): queues work items, each run on a pool thread.
namespace Amib.Threading
{
    public enum WorkItemPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest,
    }

    public interface IWorkItemResult
    {
    }

    public class SmartThreadPool
    {
        private sealed class WorkItemResult(Task task) : IWorkItemResult
        {
            public Task Task { get; } = task;
        }

        /// <summary>Runs the action on a pool thread; the priority does not reorder anything here.</summary>
        public IWorkItemResult QueueWorkItem(Action callback, WorkItemPriority priority) =>
            new WorkItemResult(Task.Factory.StartNew(callback, TaskCreationOptions.LongRunning));
    }
}
