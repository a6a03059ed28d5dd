/*
 * WaitAsync takes a free slot at once or queues a pending task. Release gives its slot straight to
 * the oldest waiter, or back to the count when none wait. One lock on the queue guards both.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class AsyncSemaphore
{
	private static readonly Task completedTask = TaskEx.FromResult(true);

	private readonly Queue<TaskCompletionSource<bool>> waiters =
		new Queue<TaskCompletionSource<bool>>();

	private int currentCount;

	public AsyncSemaphore(int initialCount)
	{
		if (initialCount < 0)
		{
			throw new ArgumentOutOfRangeException("initialCount");
		}
		currentCount = initialCount;
	}

	public Task WaitAsync()
	{
		Task task;
		lock (waiters)
		{
			if (currentCount > 0)
			{
				--currentCount;
				task = completedTask;
			}
			else
			{
				var waiter = new TaskCompletionSource<bool>();
				waiters.Enqueue(waiter);
				task = waiter.Task;
			}
		}

		return task;
	}

	public void Release()
	{
		TaskCompletionSource<bool> task = null;
		lock (waiters)
		{
			if (waiters.Count > 0)
			{
				task = waiters.Dequeue();
			}
			else
			{
				++currentCount;
			}
		}
		if (task != null)
		{
			// The task is completed outside the lock, so continuations that run synchronously here
			// never hold it.
			task.SetResult(true);
		}
	}
}
