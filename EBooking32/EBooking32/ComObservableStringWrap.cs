/*
 * Wraps an Rx subject so that strings pushed in through OnNext reach every observer attached
 * through Subscribe. Entry and exit of each call are traced when the class's boolean switch is on.
 * Dispose completes the subject and drops it, after which Subscribe returns null.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

namespace EBooking32
{
	/// <summary>
	/// pouzivano spolecne ze strany COM komponenty a C#
	/// </summary>
    [ComVisible(true), Guid("FD7B450B-BF8C-49C5-8D5C-5E59C872E085")]
    public class ComObservableStringWrap : IObservable<string>
    {
        /// <summary>
        /// Set to null by Dispose; Subscribe checks for that.
        /// </summary>
        private Subject<string> inner = new Subject<string>();

        public ComObservableStringWrap(string name)
        {
	        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ComObservableStringWrap|{DateTime.Now:o}|{inner}|{name}");
            this.name = name;
	        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ComObservableStringWrap|{DateTime.Now:o}");
        }

        public override int GetHashCode()
        {
	        // Wrappers with equal names hash alike; a null name falls back to the reference-based
	        // hash.
	        return name != null ? name.GetHashCode() : base.GetHashCode();
        }

        public void OnNext(string s)
        {
	        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ComObservableStringWrap.OnNext|{DateTime.Now:o}|{name}|{s}");
            inner.OnNext(s);
	        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ComObservableStringWrap.OnNext|{DateTime.Now:o}|{name}|{s}");
        }

        public IDisposable Subscribe(IObserver<string> observer)
        {
	        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ComObservableStringWrap.Subscribe|{DateTime.Now:o}|{name}|{observer}");

            IDisposable retVal = null;
            if (inner != null)
            {
                // Disposing the returned value detaches this observer from the subject.
                retVal = inner.Subscribe(observer);
            }

			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ComObservableStringWrap.Subscribe|{DateTime.Now:o}|{name}|{retVal}");
	        return retVal;
        }

        public override string ToString()
        {
            return name;
        }

        public void Dispose()
        {
            if (inner == null)
            {
                return;
            }
            // Observers get OnCompleted before the subject is released; a second Dispose returns
            // early.
            inner.OnCompleted();
            inner = null;
        }

        
		/// <summary>
		/// The switch is named by the lowercased class name and defaults to "1", so tracing is on
		/// unless configuration overrides it.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComObservableStringWrap).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComObservableStringWrap), "1");
        private readonly string name;
    }
}
