/*
 * A System.Linq.Dynamic.Core type provider that lets dynamic LINQ expressions use ExpandoObject.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Dynamic.Core.CustomTypeProviders;

namespace Client.Helpers
{
    public class MyCustomTypeProvider : DefaultDynamicLinqCustomTypeProvider
    {
        public MyCustomTypeProvider() : base(true)
        {
        }

        /// <summary>
        /// Returns a new set instead of extending the base result, so ExpandoObject is the only
        /// custom type reported.
        /// </summary>
        public override HashSet<Type> GetCustomTypes()
        {
            //Allow Expandos in dynamic expressions
            HashSet<Type> set = new HashSet<Type>();

            set.Add(typeof(ExpandoObject));

            return set;
        }
    }
}
