/*
 * Builds a name-to-number dictionary from the public static fields of cEnumerator, with
 * underscores in field names turned into spaces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Mail;
using System.Reflection;

namespace Data
{
    public class cEnumerator
    {
        public cEnumerator()
        {

        }

        public static Dictionary<string, int> GetItems()
        {
            Dictionary<string, int> items = new Dictionary<string, int>();
            cEnumerator obj = new cEnumerator();
            var fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Static);
            // Add throws on names that match once underscores become spaces, and the cast throws
            // for non-int fields.
            foreach (var field in fields) items.Add(field.Name.Replace("_", " "), (int)field.GetValue(obj));
            return items;
        }
    }
}
