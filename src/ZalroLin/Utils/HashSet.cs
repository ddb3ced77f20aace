/*
 * Defines a set built on Dictionary<T, bool> whose Add ignores items already present. A console
 * Main fills two such sets with objects made from the same string and prints how many entries each
 * set holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalroLin.Utils
{
    public class HashSet<T> : Dictionary<T, bool>
    {
        /// <summary>
        /// Duplicates are decided by T's Equals and GetHashCode. Every stored value is false.
        /// </summary>
        public void Add(T item)
        {
            if (!ContainsKey(item))
                Add(item, false);
        }
    }


    static class HashSetTest
    {

        [STAThread]
        static void Main(string[] args)
        {
            HashSet<ZalroLin.Model.Component> componentiInstallati = new HashSet<ZalroLin.Model.Component>();
            for (int i = 0; i < 10; i++)
            {
                componentiInstallati.Add(new ZalroLin.Model.Component("aaa"));
            }
            Console.WriteLine(componentiInstallati.Count);
            HashSet<ZalroLin.Model.Module> list = new HashSet<ZalroLin.Model.Module>();
            for (int i = 0; i < 100; i++)
            {
                list.Add(new ZalroLin.Model.Module("aaa"));
            }
            Console.WriteLine(list.Count);
        }

    }
}
