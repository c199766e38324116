/*
 * Wraps an enumerator over server-side items and presents each one as an output item by passing
 * the current element through server2client. Movement, reset and disposal go straight to the inner
 * enumerator. ListWrapper creates one of these for each enumeration.
 */
namespace EbookingSupport
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class Enumerator<ServerType, OutputType> : IEnumerator<OutputType>, IEnumerator
    {
        private Converter<OutputType, ServerType> client2server;
        private IEnumerator<ServerType> inner;
        private Converter<ServerType, OutputType> server2client;

        public Enumerator(IEnumerator<ServerType> inner, Converter<OutputType, ServerType> client2server,
            Converter<ServerType, OutputType> server2client)
        {
            this.inner = inner;
            this.client2server = client2server;
            this.server2client = server2client;
        }

        /// <summary>
        /// The conversion runs on every read of Current, so reading it twice calls server2client
        /// twice.
        /// </summary>
        public object Current => this.server2client(this.inner.Current);

        OutputType IEnumerator<OutputType>.Current => this.server2client(this.inner.Current);

        public void Dispose()
        {
            this.inner.Dispose();
        }

        public bool MoveNext()
        {
            return this.inner.MoveNext();
        }

        public void Reset()
        {
            this.inner.Reset();
        }
    }
}
