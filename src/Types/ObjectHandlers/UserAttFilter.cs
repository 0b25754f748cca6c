/*
 * Filters Grasshopper goo by the user strings stored in their object attributes. The constructor
 * caches each distinct goo's attributes, plus its values for the filter keys. The FilterList
 * overloads compare those values against the given filter values. FilterKeyValueList does the same
 * for a data tree using its own keys and keeps the tree's paths. Every goo passed to a filter must
 * also have been passed to the constructor, or the dictionary lookup throws.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using SelreTo.Utilities;

namespace SelreTo.Types.ObjectHandlers
{
    abstract class UserAttFilter
    {
        /// <summary>
        /// Holds one entry per distinct goo; a null attributes value makes every user-string lookup
        /// for that goo yield null.
        /// </summary>
        protected Dictionary<IGH_Goo, ObjectAttributes> ObjectAttributeDict = new Dictionary<IGH_Goo, ObjectAttributes>();
        /// <summary>
        /// Holds one value per filter key for each goo, in key order, so index 0 belongs to the
        /// first key.
        /// </summary>
        protected Dictionary<IGH_Goo, List<string>> UserStringDictionary = new Dictionary<IGH_Goo, List<string>>();

        protected List<string> _filterKeys = new List<string>();

        protected UserAttFilter(IEnumerable<IGH_Goo> sourceGoos, List<string> filterKeys)
        {
            foreach (IGH_Goo ighGoo in sourceGoos)
            {
                // Repeated goo are skipped because Dictionary.Add would throw on a second insert.
                if (ObjectAttributeDict.ContainsKey(ighGoo))
                    continue;

                ObjectAttributeDict.Add(ighGoo, Attributes.GetAttributes(ighGoo));
                UserStringDictionary.Add(ighGoo, new List<string>());

                // A null attributes object adds a null entry, so each list's length matches the
                // number of filter keys.
                foreach (string s in filterKeys)
                    UserStringDictionary[ighGoo].Add(ObjectAttributeDict[ighGoo]?.GetUserString(s));
            }

            _filterKeys = filterKeys;
        }

        /// <summary>
        /// Values are paired with keys by index, and any values beyond the key count are ignored; a
        /// goo is kept only when every key matches.
        /// </summary>
        internal virtual List<IGH_Goo> FilterList(List<IGH_Goo> sourceGoo, List<string> filterValues, bool invert = false, bool caseSensitive = false)
        {
            if (filterValues.Count < _filterKeys.Count)
                throw new ArgumentException("If more than one key is provided, then the number of filter values must be the same");

            var output = new List<IGH_Goo>();

            // Only a case-sensitive search with no '*' or '?' uses plain Equals; for example, "A*"
            // with caseSensitive true still goes through IsTextMatch.
            bool useAdvancedMatch = !caseSensitive || filterValues.Any(val => val.Contains("*") || val.Contains("?"));

            foreach (var ighGoo in sourceGoo)
            {
                bool include = true;
                var userStrings = _filterKeys.Select(key => ObjectAttributeDict[ighGoo]?.GetUserString(key)).ToList();

                if (userStrings.Where((val, index) => !(useAdvancedMatch
                    ? Attributes.IsTextMatch(val, filterValues[index], caseSensitive)
                    : filterValues[index].Equals(val))).Any())
                {
                    include = false;
                }

                // This keeps a goo when its match result differs from invert, which behaves as an
                // exclusive-or.
                if (include && !invert || !include && invert)
                    output.Add(ighGoo);
            }
            return output;
        }

        /// <summary>
        /// This overload compares against the value cached at construction for the first key, not a
        /// fresh lookup.
        /// </summary>
        internal virtual List<IGH_Goo> FilterList(List<IGH_Goo> sourceGoo, string filterValue, bool invert = false, bool caseSensitive = false)
        {
            if (_filterKeys.Count > 1)
                throw new ArgumentOutOfRangeException("If more than one key is provided, the number of values must match.");

            var output = new List<IGH_Goo>();
            bool usingAdvancedMatch = filterValue.Contains("*") || filterValue.Contains("?") || !caseSensitive;


            foreach (var ighGoo in sourceGoo)
            {
                bool success = usingAdvancedMatch ? Attributes.IsTextMatch(UserStringDictionary[ighGoo][0], filterValue, caseSensitive) : filterValue.Equals(UserStringDictionary[ighGoo][0]);
                if (success && !invert || !success && invert)
                    output.Add(ighGoo);
            }

            return output;
        }

        /// <summary>
        /// The keys here are independent of _filterKeys, but the attributes still come from the
        /// constructor's cache.
        /// </summary>
        internal GH_Structure<IGH_Goo> FilterKeyValueList<T>(GH_Structure<IGH_Goo> sourceGoo, List<string> searchKeys, List<string> searchValues, bool allowVariableCase = false, bool invert = false, bool checkWildCard = false)
        {
            if (searchKeys.Count != searchValues.Count) throw new ArgumentException("If more than one key is provided, then the number of filter values must be the same");

            var retainedGoo = new GH_Structure<IGH_Goo>();

            foreach (GH_Path path in sourceGoo.Paths)
            {
                foreach (var ighGoo in sourceGoo.get_Branch(path))
                {
                    bool success = true;
                    var testValue = searchKeys.Select(key => ObjectAttributeDict[(IGH_Goo)ighGoo]?.GetUserString(key)).ToList();

                    // With checkWildCard true and allowVariableCase false, matching is
                    // wildcard-aware but case-sensitive; with both false, the values must equal
                    // the search values exactly and in order.
                    if (checkWildCard | allowVariableCase)
                    {
                        if (testValue.Where((t, i) => !Attributes.IsTextMatch(t, searchValues[i], !allowVariableCase)).Any())
                            success = false;
                    }
                    else
                    {
                        success = testValue.SequenceEqual(searchValues);
                    }

                    // Kept goo are appended under their original path, so branches whose items are
                    // all removed do not appear in the result.
                    if (success && !invert || !success && invert)
                        retainedGoo.Append((IGH_Goo)ighGoo, path);

                }
            }

            return retainedGoo;
        }
    }

    class SimpleFilter : UserAttFilter
    {
        /// <summary>
        /// The tree is handed to the base constructor as a flat sequence of its items, so branch
        /// structure plays no part in the cache.
        /// </summary>
        public SimpleFilter(GH_Structure<IGH_Goo> sourceTree, List<string> filterKeys) : base(sourceTree, filterKeys)
        {
        }
    }

    class DefaultFilter : UserAttFilter
    {
        public DefaultFilter(IEnumerable<IGH_Goo> sourceGoos, List<string> filterKeys) : base(sourceGoos, filterKeys)
        {
        }
    }
}
