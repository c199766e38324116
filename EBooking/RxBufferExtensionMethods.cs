/*
 * Groups values from an observable into arrays that are emitted once the source has been quiet for
 * the timeout. Each value is added to a shared list under a lock, and assigning a new scheduled
 * flush to the SerialDisposable cancels the pending one, so the timer restarts on every value. For
 * example, with a 200 ms timeout and values at 0, 100 and 150 ms, one array of three is emitted at
 * about 350 ms.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Linq;
using System.Reactive.Linq;

namespace EBooking
{
	public static class RxBufferExtensionMethods
	{
		public static IObservable<TSource[]> BufferWithTimeout<TSource>(this IObservable<TSource> source, TimeSpan timeout)
		{
			return BufferWithTimeout<TSource>(source, timeout, (IScheduler)TaskPoolScheduler.Default);
		}

		public static IObservable<TSource[]> BufferWithTimeout<TSource>(this IObservable<TSource> source, TimeSpan timeout, IScheduler scheduler)
		{
			return Observable.Create<TSource[]>(observer =>
			{
				var lockObject = new object();
				var buffer = new List<TSource>();
				var timeoutDisposable = new SerialDisposable();

				Action flushBuffer = () =>
				{
					TSource[] values;
					lock (lockObject)
					{
						values = buffer.ToArray();
						buffer.Clear();
					}
					observer.OnNext(values);
				};

				var subscription = source.Subscribe(
					value =>
					{
						lock (lockObject)
						{
							buffer.Add(value);
						}
						timeoutDisposable.Disposable = scheduler.Schedule(timeout, flushBuffer);
					},
					observer.OnError,
					() =>
					{
						// On completion the remaining values are flushed before OnCompleted, which
						// may emit an empty array if nothing is pending.
						flushBuffer();
						observer.OnCompleted();
					});

				return new CompositeDisposable(subscription, timeoutDisposable);
			});
		}
	}
}
