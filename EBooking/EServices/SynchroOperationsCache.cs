/*
 * Detects repeated synchronisation requests within a sliding 10-second window. Each check compares
 * the operation name and the compact JSON of the request's input parameters with entries recorded
 * recently.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EBooking.EServices
{
	public class SynchroOperationsCache
    {
        public struct Atom
        {
            public String Json;
            public String Operation;
        }
        /// <summary>
        /// Window length in milliseconds, i.e. 10 seconds.
        /// </summary>
        const int PERIOD = 10000;
        public bool Exists(ISynchroParam create)
        {
			JObject writableContent = create.GenerateInputParameter(String.Empty);
			bool res = false;

			Atom atom = new Atom();
            atom.Json = writableContent.ToString(Newtonsoft.Json.Formatting.None);
            atom.Operation = create.EsOperationName;

            var oldestTime = DateTime.Now.AddMilliseconds((-1) * PERIOD);

			//delete ones out of date interval (10sec)
            while(cache.Count > 0  && cache.Peek().Key < oldestTime)
            {
                cache.Dequeue();
            }

			//iterate all list and find message
            foreach(var cacheRecord in cache)
            {
                // Atom is a struct, so Equals compares both string fields by value; the loop keeps
                // scanning after a match.
                if(atom.Equals(cacheRecord.Value))
                    res = true;
            }

            // Every call is recorded, duplicates included. For example, identical requests at 0 s
            // and 8 s make the second return true, and a third at 15 s also returns true because
            // the 8 s entry is still inside the window.
            cache.Enqueue(new KeyValuePair<DateTime,Atom>(DateTime.Now, atom));
			return res;
        }

        private Queue<KeyValuePair<DateTime, Atom>> cache = new Queue<KeyValuePair<DateTime, Atom>>();
	}
}
