/*
 * Hands one XML result from a producer calling SetResult to a consumer waiting in ToStream, with a
 * timeout. It owns the subscription and the wait event, and Dispose releases both.
 */
using System.Xml.Linq;
using System.IO;
using System.Threading;
using System;

namespace EBooking
{
    class WaitListResult : IDisposable
	{
        readonly ManualResetEvent resultReadyEvent = new ManualResetEvent(false);
        XElement doc;
        object docLock = new object();
        IDisposable subscription;

        public WaitListResult(IDisposable subscription)
		{
            this.subscription = subscription;
		}

        public void Dispose()
		{
            subscription.Dispose();
            resultReadyEvent.Dispose();
		}

        public void SetResult(XElement doc)
		{
			lock(docLock)
			{
                this.doc = doc;
                resultReadyEvent.Set();
			}
		}

        /// <summary>
        /// On timeout this returns false and writes nothing, and the lock keeps the document from
        /// being replaced while it is being saved.
        /// </summary>
        public bool ToStream(Stream fronta, int timeoutMs)
		{
            var isok = resultReadyEvent.WaitOne(timeoutMs);
			lock (docLock)
			{
				if (isok)
				{
                    doc.Save(fronta);
				}
			}
            return isok;
		}
	}
}
