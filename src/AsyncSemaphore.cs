using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class AsyncSemaphore
{
	/// <summary>
	/// One completed task shared by every call that finds a free slot at once.
	/// </summary>
	private static readonly Task connectTask = TaskEx.FromResult(true);

	private readonly Queue<TaskCompletionSource<bool>> connections =
		new Queue<TaskCompletionSource<bool>>();

	private int connectionCounter;

	public AsyncSemaphore(int numConnections)
	{
		if (numConnections < 0)
		{
			throw new ArgumentOutOfRangeException("numConnections");
		}
		connectionCounter = numConnections;
	}

	public Task WaitAsync()
	{
		Task task;
		lock (connections)
		{
			if (connectionCounter > 0)
			{
				--connectionCounter;
				task = connectTask;
			}
			else
			{
				var connection = new TaskCompletionSource<bool>();
				connections.Enqueue(connection);
				task = connection.Task;
			}
		}

		return task;
	}

	/// <summary>
	/// A queued caller is handed the slot directly, first in first out; the count rises only when
	/// nobody waits.
	/// </summary>
	public void Release()
	{
		TaskCompletionSource<bool> task = null;
		lock (connections)
		{
			if (connections.Count > 0)
			{
				task = connections.Dequeue();
			}
			else
			{
				++connectionCounter;
			}
		}
		if (task != null)
		{
			// Completed outside the lock, since continuations may run inline on this thread.
			task.SetResult(true);
		}
	}
}
