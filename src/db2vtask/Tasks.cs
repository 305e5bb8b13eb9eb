using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace IBM.Data.Tools.db2vtask
{
	/// <summary>
	/// What a task reports: one result DataSet.
	/// </summary>
	public class TaskResult
	{
		public DataSet Data;

		public TaskResult(DataSet data)
		{
			this.Data = data;
		}
	}

	/// <summary>
	/// The listener a task is created for.
	/// </summary>
	public interface ITaskListener
	{
		bool HandleTaskResult(object sender, TaskResult result);
	}

	/// <summary>
	/// Further receivers of a task's results.
	/// </summary>
	public interface IResultObserver
	{
		bool HandleTaskResult(object sender, TaskResult result);
	}

	public abstract class TaskResultListener : ITaskListener, IResultObserver
	{
		public abstract bool HandleTaskResult(object sender, TaskResult result);
	}

	/// <summary>
	/// Runs queued work in order on one worker thread, which ends when the queue is empty. The worker
	/// is a foreground thread, so queued work finishes before the process ends.
	/// </summary>
	public class TaskController
	{
		private static TaskController instance = new TaskController();
		private Queue work = new Queue();
		private volatile Thread worker;

		public static TaskController GetInstance()
		{
			return instance;
		}

		public void Run(ThreadStart job)
		{
			lock (work)
			{
				work.Enqueue(job);
				if (worker == null)
				{
					worker = new Thread(new ThreadStart(Work));
					worker.Start();
				}
			}
		}

		/// <summary>
		/// Waits until all queued work has run.
		/// </summary>
		public void Wait()
		{
			Thread running;
			while ((running = worker) != null)
				running.Join();
		}

		private void Work()
		{
			while (true)
			{
				ThreadStart job;
				lock (work)
				{
					if (work.Count == 0)
					{
						worker = null;
						return;
					}
					job = (ThreadStart)work.Dequeue();
				}

				try
				{
					job();
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
		}
	}
}
