/*
 * Wraps Reactive Extensions observables of XmlElement and of string in COM-visible classes so that
 * COM clients can subscribe to them. Each wrapper stores the inner stream and an optional name. It
 * forwards Subscribe straight to the inner stream and hands back that stream's disposable
 * unchanged. Construction and subscription are traced on entry and exit through a per-class
 * switch, and the name serves as both the ToString result and the hash code.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace EBooking
{
    /// <summary>
    /// The fixed Guid gives the COM class a stable identity across builds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("567DB498-EB98-4089-88B1-CB31224BF701")]
    public class ComObservableXmlElementWrap : IObservable<XmlElement>
    {
        /// <summary>
        /// Switch named after this class in lower case, on by default through the value "1". In the
        /// trace lines, "+" marks entry to a member and "-" marks exit from it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComObservableXmlElementWrap).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComObservableXmlElementWrap).ToString(), "1");
        private IObservable<XmlElement> inner;
        /// <summary>
        /// Optional label; it stays null when the one-argument constructor is used.
        /// </summary>
        private string name;

        /// <summary>
        /// The inner stream is not checked for null, so a null inner fails only later, when
        /// Subscribe calls it.
        /// </summary>
        public ComObservableXmlElementWrap(IObservable<XmlElement> inner)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableXmlElementWrap|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), inner));
            this.inner = inner;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableXmlElementWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so two pairs of entry and exit lines are
        /// traced before the name is stored.
        /// </summary>
        public ComObservableXmlElementWrap(IObservable<XmlElement> inner, string name) : this(inner)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableXmlElementWrap|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), inner, name));
            this.name = name;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableXmlElementWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Named wrappers hash by name, so two wrappers with the same name hash alike. Equals is
        /// not overridden, so they still compare by reference.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.name != null)
                return this.name.GetHashCode();
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Adds no buffering or thread switching: notifications reach the observer exactly as the
        /// inner stream delivers them. Disposing the returned object unsubscribes from the inner
        /// stream.
        /// </summary>
        public IDisposable Subscribe(IObserver<XmlElement> observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableXmlElementWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), this.name, observer));
            IDisposable dispose = inner.Subscribe(observer);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableXmlElementWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), this.name, dispose));
            return dispose;
        }

        /// <summary>
        /// Returns null for a wrapper built without a name.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }
    }

    /// <summary>
    /// Same structure as ComObservableXmlElementWrap, but for string streams, with its own Guid and
    /// trace switch.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("853C4FF0-87C4-43EB-BF2C-09DEF1F596BB")]
    public class ComObservableStringWrap : IObservable<string>
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComObservableStringWrap).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComObservableStringWrap).ToString(), "1");
        private IObservable<string> inner;
        private string name;

        public ComObservableStringWrap(IObservable<string> inner)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableStringWrap|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), inner));
            this.inner = inner;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableStringWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public ComObservableStringWrap(IObservable<string> inner, string name) : this(inner)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableStringWrap|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), inner, name));
            this.name = name;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableStringWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public override int GetHashCode()
        {
            if (this.name != null)
                return this.name.GetHashCode();
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Forwards the subscription unchanged, tracing the observer on entry and the returned
        /// disposable on exit.
        /// </summary>
        public IDisposable Subscribe(IObserver<string> observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+cgmclientlib.ComObservableStringWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), name, observer));
            IDisposable dispose = inner.Subscribe(observer);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-cgmclientlib.ComObservableStringWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), name, dispose));
            return dispose;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
