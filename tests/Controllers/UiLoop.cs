using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Tests.Controllers
{
	/// <summary>
	/// A UI thread for the view models: one thread with a SynchronizationContext that runs posted work in
	/// order. Run(body) starts the body on that thread and waits until its task ends (or times out).
	/// CreateCopy gives a separate context on the same queue: under Mono the context flows onto pool
	/// threads, and an identical one there would make awaits continue inline off the loop thread.
	/// </summary>
	public sealed class UiLoop : IDisposable
	{
		private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
		private readonly Thread _thread;
		private Exception _error;

		public UiLoop()
		{
			_thread = new Thread(() =>
			{
				SynchronizationContext.SetSynchronizationContext(new Context(this));
				foreach (var (work, state) in _queue.GetConsumingEnumerable())
				{
					try { work(state); }
					catch (Exception e) { _error = _error ?? e; } // e.g. from an async void method
				}
			}) { IsBackground = true, Name = "UiLoop" };
			_thread.Start();
		}

		public void Run(Func<Task> body, int seconds = 60) => Run(async () => { await body(); return 0; }, seconds);

		/// <summary>
		/// Runs the body on the loop thread; its result, or its exception, or TimeoutException. An exception
		/// thrown by other posted work meanwhile (an async void method) fails the run too.
		/// </summary>
		public T Run<T>(Func<Task<T>> body, int seconds = 60)
		{
			var started = new TaskCompletionSource<Task<T>>();
			_queue.Add((_ =>
			{
				try { started.SetResult(body()); }
				catch (Exception e) { started.SetException(e); }
			}, null));
			var task = started.Task.Unwrap();
			if (!task.ContinueWith(_ => { }).Wait(TimeSpan.FromSeconds(seconds)))
				throw new TimeoutException($"UiLoop.Run did not end in {seconds} s");
			var error = Interlocked.Exchange(ref _error, null);
			if (error != null) throw new AggregateException("Posted work failed", error);
			return task.GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			_queue.CompleteAdding();
			_thread.Join(5000);
		}

		private sealed class Context : SynchronizationContext
		{
			private readonly UiLoop _loop;

			public Context(UiLoop loop) { _loop = loop; }

			public override void Post(SendOrPostCallback d, object state)
			{
				try { _loop._queue.Add((d, state)); }
				catch (InvalidOperationException) { } // the loop has ended
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == _loop._thread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					Post(s => { try { d(s); } finally { done.Set(); } }, state);
					done.Wait();
				}
			}

			public override SynchronizationContext CreateCopy() => new Context(_loop);
		}
	}
}
