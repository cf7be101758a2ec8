/*
 * Caps how many of its queued tasks run at once by keeping them in one shared list and starting at
 * most a fixed number of thread-pool workers to drain it. QueueTask adds a task and starts a
 * worker only while the worker count is under the limit, and every list access and count change
 * happens under a lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Communication.EndPoints
{
    /// <summary>
    /// Runs queued tasks on the thread pool, at most maxDegreeOfParallelism at a time, in queue
    /// order. Each busy pool thread keeps taking tasks until the queue is empty.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// This per-thread flag is set only while a worker loop runs, so inlining can tell whether
        /// the calling thread already counts against the limit.
        /// </summary>
        [ThreadStatic]
        private static bool currentThreadIsProcessingItems;

        private readonly LinkedList<Task> tasks = new LinkedList<Task>();
        private readonly int maxDegreeOfParallelism;
        private int runningWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        protected override void QueueTask(Task task)
        {
            lock (tasks)
            {
                tasks.AddLast(task);
                // With a limit of 2, three tasks queued at once start two workers, and the third
                // waits in the list until whichever worker finishes first picks it up.
                if (runningWorkers < maxDegreeOfParallelism)
                {
                    runningWorkers++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => ProcessTasks(), null);
                }
            }
        }

        private void ProcessTasks()
        {
            currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (tasks)
                    {
                        if (tasks.Count == 0)
                        {
                            // The count drops inside the same lock that saw the list empty, so a
                            // task queued right after finds a free slot and starts a worker.
                            runningWorkers--;
                            break;
                        }
                        task = tasks.First.Value;
                        tasks.RemoveFirst();
                    }
                    TryExecuteTask(task);
                }
            }
            finally
            {
                currentThreadIsProcessingItems = false;
            }
        }

        /// <summary>
        /// Inlining is allowed only on a thread already running this scheduler's tasks, so the
        /// limit holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!currentThreadIsProcessingItems) return false;
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (tasks)
            {
                return tasks.Remove(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (tasks)
            {
                return tasks.ToArray();
            }
        }
    }
}
