/*
 * Presents an IList of server items as an IList of output items without copying them. Reads pass
 * each element through server2client, while writes and lookups first turn the given output item
 * into a server item with client2server. All storage and changes stay in the wrapped list, and
 * enumeration goes through Enumerator.
 */
namespace EbookingSupport
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ListWrapper<ServerType, OutputType> : IList<OutputType>, ICollection<OutputType>, IEnumerable<OutputType>, IEnumerable
    {
        private Converter<OutputType, ServerType> client2server;
        private IList<ServerType> iList;
        private Converter<ServerType, OutputType> server2client;

        public ListWrapper(IList<ServerType> iList, Converter<OutputType, ServerType> client2server,
            Converter<ServerType, OutputType> server2client)
        {
            // A null list is replaced by a new empty List, so the wrapper never holds null;
            // changes then live only behind this wrapper.
            this.iList = iList ?? new List<ServerType>();
            this.server2client = server2client;
            this.client2server = client2server;
        }

        public int Count => this.iList.Count;

        public bool IsReadOnly => this.iList.IsReadOnly;

        public OutputType this[int index]
        {
            get => this.server2client(this.iList[index]);
            set => this.iList[index] = this.client2server(value);
        }

        public void Add(OutputType item)
        {
            this.iList.Add(this.client2server(item));
        }

        public void Clear()
        {
            this.iList.Clear();
        }

        /// <summary>
        /// Contains, IndexOf and Remove search for the converted server item, so they match only
        /// when the server type's equality treats that converted value as equal to a stored one.
        /// </summary>
        public bool Contains(OutputType item)
        {
            return this.iList.Contains(this.client2server(item));
        }

        public void CopyTo(OutputType[] array, int arrayIndex)
        {
            // Copies into a temporary server array first, then converts each element into array
            // from arrayIndex on; array needs room for Count elements from that index. Example: 3
            // items with arrayIndex 2 fill positions 2 to 4.
            ServerType[] array2 = new ServerType[this.iList.Count];
            this.iList.CopyTo(array2, 0);
            for (int i = 0; i < array2.Length; i++)
            {
                array[i + arrayIndex] = this.server2client(array2[i]);
            }
        }

        public IEnumerator<OutputType> GetEnumerator()
        {
            return new Enumerator<ServerType, OutputType>(this.iList.GetEnumerator(), this.client2server,
                this.server2client);
        }

        public int IndexOf(OutputType item)
        {
            return this.iList.IndexOf(this.client2server(item));
        }

        public void Insert(int index, OutputType item)
        {
            this.iList.Insert(index, this.client2server(item));
        }

        public bool Remove(OutputType item)
        {
            return this.iList.Remove(this.client2server(item));
        }

        public void RemoveAt(int index)
        {
            this.iList.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator<ServerType, OutputType>(this.iList.GetEnumerator(), this.client2server,
                this.server2client);
        }
    }
}
