/*
 * Stores string values in a tree addressed by a path of up to four string keys, where each level
 * is a Node whose children sit in a SortedList. SET walks the path from the root, creating missing
 * nodes, and writes the value at the last node reached. GET walks the same path without creating
 * anything and returns that node's value, or null when any step is missing. In both, the first
 * null key ends the path, so later keys are ignored and a call with no keys addresses the root
 * itself.
 */
using System;
using System.Collections.Generic;

namespace EBookingServer.PCDR
{
    public class MTree
    {
        /// <summary>
        /// Shared starting point for every GET and SET; its own Value is what SET(val) writes and
        /// GET(null) reads.
        /// </summary>
        Node root = new Node();
        /// <summary>
        /// Fills five paths of different depth, then reads them back; the last read returns null
        /// because "x" was never set. The results are not kept.
        /// </summary>
        public static void TEST()
        {
            MTree tree = new MTree();
            tree.SET("a", "1");
            tree.SET("b", "1", "2");
            tree.SET("c", "1", "2", "3");
            tree.SET("d", "1", "2", "3", "4");
            tree.SET("e", "11", "22", "33", "44");
            tree.GET("1");
            tree.GET("1", "2");
            tree.GET("1", "2", "3");
            tree.GET("1", "2", "3", "4");
            tree.GET("11", "22", "33", "44");
            tree.GET("x", "xxx");
        }
        public string GET(string i0)
        {
            return this.GET(i0, null, null, null);
        }
        public string GET(string i0, string i1)
        {
            return this.GET(i0, i1, null, null);
        }
        public string GET(string i0, string i1, string i2)
        {
            return GET(i0, i1, i2, null);
        }
        public string GET(string i0, string i1, string i2, string i3)
        {
            Node node = root;
            if (i0 != null)
            {
                // On a failed lookup TryGetValue sets node to null, so a missing first key yields
                // a null result without an explicit else.
                if (node != null && node.Children.TryGetValue(i0, out node))
                {
                    if (i1 != null)
                    {
                        if (node.Children.TryGetValue(i1, out node))
                        {
                            if (i2 != null)
                            {
                                if (node.Children.TryGetValue(i2, out node))
                                {
                                    if (i3 != null)
                                    {
                                        if (!node.Children.TryGetValue(i3, out node))
                                        {
                                            node = null;
                                        }
                                    }
                                }
                                else
                                    node = null;
                            }
                        }
                        else
                            node = null;
                    }
                }
            }
            String retval;
            if (node == null)
                retval = null;
            else
                retval = node.Value;
            return retval;
        }
        public void SET(string val)
        {
            SET(val, null, null, null, null);
        }
        public void SET(string val, string i0)
        {
            SET(val, i0, null, null, null);
        }
        public void SET(string val, string i0, string i1)
        {
            SET(val, i0, i1, null, null);
        }
        public void SET(string val, string i0, string i1, string i2)
        {
            SET(val, i0, i1, i2, null);
        }
        public void SET(string val, string i0, string i1, string i2, string i3)
        {
            Node node = root;
            // Example: SET("v", "a", null, "c") stops at the null, so "v" is stored on node "a"
            // and "c" is never used.
            foreach (string key in new string[] { i0, i1, i2, i3 })
            {
                if (key == null)
                    break;
                Node nd;
                // Checking before Add keeps an existing subtree and its values when a longer path
                // is set, as TEST does when "1" gains the child "2".
                if (!node.Children.TryGetValue(key, out nd))
                    node.Children.Add(key, nd = new Node());
                node = nd;
            }
            node.Value = val;
        }
    }
    class Node
    {
        public String Value;
        public SortedList<String, Node> Children = new SortedList<String, Node>();
    }
}
