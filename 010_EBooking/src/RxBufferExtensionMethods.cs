using System;
using System.Collections.Generic;
using System.Concurrency;
using System.Disposables;
using System.Linq;

namespace EBooking
{
	public static class RxBufferExtensionMethods
	{
		public static IObservable<TSource[]> BufferWithTimeout<TSource>(this IObservable<TSource> source, TimeSpan timeout)
		{
			return BufferWithTimeout<TSource>(source, timeout, (IScheduler)Scheduler.TaskPool);
		}

		public static IObservable<TSource[]> BufferWithTimeout<TSource>(this IObservable<TSource> source, TimeSpan timeout, IScheduler scheduler)
		{
			return Observable.CreateWithDisposable<TSource[]>(observer =>
			{
				var lockObject = new object();
				var buffer = new List<TSource>();
				var timeoutDisposable = new MutableDisposable();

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
						timeoutDisposable.Disposable = scheduler.Schedule(flushBuffer, timeout);
					},
					observer.OnError,
					() =>
					{
						flushBuffer();
						observer.OnCompleted();
					});

				return new CompositeDisposable(subscription, timeoutDisposable);
			});
		}
	}
}
