using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Desktop.Ui
{
	/// <summary>
	///   The latest item of a watch, and the answer then or up to the next one.
	/// </summary>
	public sealed class FollowedWatch<T>
	{
		private readonly Lock _gate        = new();
		private readonly List<Waiter> _waiting = [];
		private readonly IDispatcher _dispatcher;
		private readonly IStreamQuery<T> _query;
		private readonly Func<T, Task> _told;
		private readonly ILogger _log;
		private readonly Func<Exception, Task> _failed;
		private readonly CancellationToken _cancellationToken;

		private T _last;
		private Boolean _anyHanded;
		private Boolean _handedInThisFollowing;
		private Boolean _following;
		private Int32 _followingCount;

		internal FollowedWatch( IDispatcher dispatcher, IStreamQuery<T> query, Func<T, Task> told, ILogger log, Func<Exception, Task> failed, CancellationToken cancellationToken )
		{
			_dispatcher = dispatcher;
			_query      = query;
			_told       = told;
			_log        = log;
			_failed     = failed;
			_cancellationToken = cancellationToken;
		}

		/// <summary>
		///   What the watch last handed, or <paramref name="before" /> when it has
		///   handed nothing yet.
		/// </summary>
		public T LastOr( T before )
		{
			using var held = _gate.EnterScope();
			return _anyHanded
				? _last
				: before;
		}

		/// <summary>
		///   What the watch has handed by now, or what it hands next — whichever
		///   comes first. If the waiter gives up first, the watch keeps following;
		///   it belongs to the view, and nothing gave it up.
		/// </summary>
		public Task<T> LastAsync( CancellationToken cancellationToken )
		{
			var waiter = new Waiter();
			// Registered before the lock is taken: if the token is already canceled, GaveUp runs
			// here at once and completes Answer, so the check below sees it and the waiter is
			// never added.
			waiter.Stopped = cancellationToken.Register( () => GaveUp( waiter, cancellationToken ) );

			Task<T>     now       = null;
			Int32?      following = null;
			using (_gate.EnterScope())
			{
				// Only an item from the current following counts; after a failure the old item
				// stays readable through LastOr, but a waiter waits for a fresh one.
				if (_handedInThisFollowing)
					now = Task.FromResult( _last );
				else if (_cancellationToken.IsCancellationRequested)
					now = Task.FromCanceled<T>( _cancellationToken );
				else if (!waiter.Answer.Task.IsCompleted)
				{
					_waiting.Add( waiter );
					if (!_following)
						following = StartFollowing();
				}
			}

			// A waiter answered at once, or given up at once, no longer needs its registration;
			// one left in the list keeps it until answered.
			if (now is not null || waiter.Answer.Task.IsCompleted)
				waiter.Stopped.Dispose();
			// Started outside the lock, so the stream and any callbacks never run while the gate
			// is held.
			if (following is { } begun)
				_ = FollowAsync( begun );

			return now ?? waiter.Answer.Task;
		}

		/// <summary>
		///   Begins following, if nobody has.
		/// </summary>
		internal void Follow()
		{
			Int32 following;
			using (_gate.EnterScope())
				following = StartFollowing();

			_ = FollowAsync( following );
		}

		private Int32 StartFollowing()
		{
			_following            = true;
			_handedInThisFollowing = false;
			// The count tells each following apart, so later steps can check they still belong to
			// the latest one.
			return ++_followingCount;
		}

		private async Task FollowAsync( Int32 following )
		{
			await Watches.FollowAsync( _dispatcher, _query, TellAsync, _log, failure => FailAsync( following, failure ), _cancellationToken ).ConfigureAwait( false );

			List<Waiter> waiting;
			using (_gate.EnterScope())
			{
				// A newer following began after this one, so the waiters now belong to it;
				// answering them here would fail those that are still to be served.
				if (following != _followingCount)
					return; // another following took over

				_following = false;
				waiting = TakeWaiting();
			}

			// The watch is over: the waiters would wait for what this watch no
			// longer hands.
			foreach (var waiter in waiting)
			{
				if (_cancellationToken.IsCancellationRequested)
					waiter.Answer.TrySetCanceled( _cancellationToken );
				else
					waiter.Answer.TrySetException( new InvalidOperationException( $"The watch {_query.GetType().Name} ended before handing an item." ) );
				waiter.Stopped.Dispose();
			}
		}

		private async Task TellAsync( T item )
		{
			List<Waiter> waiting;
			using (_gate.EnterScope())
			{
				_last                  = item;
				_anyHanded             = true;
				_handedInThisFollowing = true;
				waiting                = TakeWaiting();
			}

			foreach (var waiter in waiting)
			{
				waiter.Answer.TrySetResult( item );
				waiter.Stopped.Dispose();
			}

			// Let the answered waiters go on before the item is told.
			if (waiting.Count > 0)
				await Task.Yield();
			await _told( item );
		}

		private async Task FailAsync( Int32 following, Exception failure )
		{
			var waiting = new List<Waiter>();
			using (_gate.EnterScope())
				if (following == _followingCount)
				{
					_following             = false;
					_handedInThisFollowing = false;
					waiting                = TakeWaiting();
				}

			// The next following may yet hand something; the last item stays.
			foreach (var waiter in waiting)
			{
				waiter.Answer.TrySetException( failure );
				waiter.Stopped.Dispose();
			}

			await _failed( failure );
		}

		private void GaveUp( Waiter waiter, CancellationToken cancellationToken )
		{
			// Removing under the lock means a waiter is answered either here or by TakeWaiting,
			// never left in the list; TrySet makes the second answer harmless.
			using (_gate.EnterScope())
				_waiting.Remove( waiter );

			waiter.Answer.TrySetCanceled( cancellationToken );
		}

		/// <summary>
		///   Everything waiting for what the watch will hand next, taken out for
		///   answering alone; a new waiter waits for the item after that one.
		/// </summary>
		private List<Waiter> TakeWaiting()
		{
			// A copy, so the waiters are answered outside the lock and a waiter added meanwhile
			// waits for the next item.
			var waiting = _waiting.ToList();
			_waiting.Clear();
			return waiting;
		}

		/// <summary>
		///   One waiter: the registration that lets it be taken back, filled when
		///   there is an answer, for it or for the whole following.
		/// </summary>
		private sealed class Waiter
		{
			public CancellationTokenRegistration Stopped { get; set; }

			public TaskCompletionSource<T> Answer { get; } = new();
		}
	}

	/// <summary>
	///   Following the item watches of a dispatcher.
	/// </summary>
	public static partial class Watches
	{
		/// <summary>
		///   Follows the watch until <paramref name="cancellationToken" /> is
		///   canceled, handing each item to <paramref name="told" /> and each
		///   failure to <paramref name="failed" />; the result holds its latest item.
		/// </summary>
		public static FollowedWatch<T> Follow<T>( IDispatcher dispatcher, IStreamQuery<T> query, Func<T, Task> told, ILogger log, Func<Exception, Task> failed, CancellationToken cancellationToken )
		{
			ArgumentNullException.ThrowIfNull( dispatcher );
			ArgumentNullException.ThrowIfNull( query );
			ArgumentNullException.ThrowIfNull( told );
			ArgumentNullException.ThrowIfNull( log );
			ArgumentNullException.ThrowIfNull( failed );

			var followed = new FollowedWatch<T>( dispatcher, query, told, log, failed, cancellationToken );
			followed.Follow();
			return followed;
		}

		/// <summary>
		///   Watches until <paramref name="cancellationToken" /> is canceled,
		///   handing each item to <paramref name="told" /> in the synchronization
		///   context the watch was started in. A failure of the watch or of
		///   <paramref name="told" /> ends it: <paramref name="log" /> says so, and
		///   <paramref name="failed" /> hears of it. Cancellation ends it quietly.
		/// </summary>
		public static async Task FollowAsync<T>( IDispatcher dispatcher, IStreamQuery<T> query, Func<T, Task> told, ILogger log, Func<Exception, Task> failed, CancellationToken cancellationToken )
		{
			// Captured before the first await: afterwards the code runs on pool threads, and told
			// must still reach the window's own context.
			var started = SynchronizationContext.Current is null
				? null
				: TaskScheduler.FromCurrentSynchronizationContext();
			try
			{
				var watch = dispatcher.Stream( query, cancellationToken );
				// Forces the rest off the caller's thread, so Follow and LastAsync return before
				// the stream yields anything.
				await Task.CompletedTask.ConfigureAwait( ConfigureAwaitOptions.ForceYielding );

				await foreach (var item in watch.WithCancellation( cancellationToken ).ConfigureAwait( false ))
					await InTheContextStarted( started, () => told( item ), cancellationToken ).ConfigureAwait( false );
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				return;
			}
			catch (Exception failure)
			{
				TheWatchFailed( log, query.GetType().Name, failure );
				// The watch may be given up while the failure is reported.
				try { await InTheContextStarted( started, () => failed( failure ), cancellationToken ).ConfigureAwait( false ); }
				catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
			}
		}

		private static Task InTheContextStarted( TaskScheduler started, Func<Task> work, CancellationToken cancellationToken )
		{
			if (started is { } scheduler)
				return Task.Factory.StartNew( work, cancellationToken, TaskCreationOptions.DenyChildAttach, scheduler ).Unwrap().WaitAsync( cancellationToken );

			// Without a context, work runs inline on the calling thread.
			return work();
		}

		[LoggerMessage(
			EventName = nameof(TheWatchFailed),
			Level     = LogLevel.Warning,
			Message   = "The watch {Watch} failed; the window keeps what it last showed of it, and says so." )]
		private static partial void TheWatchFailed( ILogger log, String watch, Exception exception );
	}
}
