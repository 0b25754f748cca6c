using System;
using System.Collections.Generic;
using System.Linq;

using SelreTo.Types;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;

using Rhino.DocObjects;
using Rhino.FileIO;

namespace SelreTo.Utilities
{
    /// <summary>
    /// Filters and sorts Grasshopper goo by Rhino attributes: bake name, layer path, geometry type,
    /// object name or user strings.
    /// </summary>
    internal static class Filter
    {
        public enum FilterType
        {
            Key,
            Layer,
            BakeName,
            Type,
            Names
        }




        /// <summary>
        /// Filters GeoGoo.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="geometricGoos"></param>
        /// <param name="filterType"></param>
        /// <param name="patternToMatch"></param>
        /// <param name="inverseList"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="returnNulls"></param>
        /// <param name="invertFilter"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static List<T> FilterGeoGoo<T>(IEnumerable<T> geometricGoos, FilterType filterType, string patternToMatch, out List<T> inverseList, bool caseSensitive = false, bool returnNulls = false, bool invertFilter = false) where T : class, IGH_GeometricGoo
        {
            // Declare the delegated method to handle the filter process.
            Func<T, string> filterPropertyDelegate;
            List<T> outList = new List<T>();
            inverseList = new List<T>();
           
            // Empty input returns before the switch, so an unsupported filter type only throws
            // when there are items to filter.
            if (!geometricGoos.Any())
                return outList;



            // FilterType.Key has no case here and throws like any other unsupported type.
            switch (filterType)
            {
                case FilterType.BakeName:
                    filterPropertyDelegate = (T obj) => Attributes.GetBakeName(Attributes.GetAttributes(obj));
                    break;
                case FilterType.Layer:
                    filterPropertyDelegate = (T obj) => Attributes.GetFullLayerPath(obj);
                    break;

                case FilterType.Type:
                    // The pattern is copied into its own local because the lambda captures
                    // variables, not values. Without the copy it would see the "True" assigned
                    // below.
                    string match = patternToMatch;
                    filterPropertyDelegate = (T obj) => Attributes.IsGeometryTypeMatch(obj, match).ToString();
                    // For Type, the delegate yields bool.ToString(), which is "True" or "False",
                    // so matching against "True" keeps the items whose geometry type matches.
                    patternToMatch = "True"; // Hack and force-fit.
                    break;

                case FilterType.Names:
                    filterPropertyDelegate = (T obj) => Attributes.GetAttributes(obj).Name;
                    break;


                default:
                    // Unknown type is passed.
                    throw new ArgumentOutOfRangeException(string.Format("Filter Type {0} has not been implemented", filterType));
            }

            // If the flag to return nulls is set, fill both lists.
            if (returnNulls)
            {
                // bi-directionally fill both lists
                foreach (var geo in geometricGoos)
                {
                    // fill the corresponding lists with values based on the invertFilter but always putting data in both lists with nulls
                    if (Attributes.IsTextMatch(filterPropertyDelegate(geo), patternToMatch, caseSensitive))
                    {
                        // With returnNulls, both lists grow by one entry per input item. They stay
                        // index-aligned with the input, and null marks the list the item was not
                        // sent to.
                        outList.Add(invertFilter ? null : geo);
                        inverseList.Add(invertFilter ? geo : null);
                    }
                    else
                    {
                        outList.Add(invertFilter ? geo : null);
                        inverseList.Add(invertFilter ? null : geo);
                    }

                }
            }

            else  // Old behavior - default
            {
                // Without returnNulls, each item lands in exactly one of the two lists, and input
                // order is preserved.
                foreach (var geo in geometricGoos)
                {
                    if (Attributes.IsTextMatch(filterPropertyDelegate(geo), patternToMatch, caseSensitive))
                    {
                        (invertFilter ? inverseList : outList).Add(geo);
                    }
                    else
                    {
                        (invertFilter ? outList : inverseList).Add(geo);
                    }
                }
            }

            return outList;
        }


        /// <summary>
        /// Reads the user string once per distinct goo, then walks the tree so both outputs keep
        /// the source paths. A goo that appears on several paths is appended at each of them.
        /// </summary>
        public static GH_Structure<IGH_Goo> BySingleKeyValue<T>(GH_Structure<IGH_Goo> sourceGoo, string searchKey, string searchValue, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo
        {

            GH_Structure<IGH_Goo> outTree = new GH_Structure<IGH_Goo>();
            inverseTree = new GH_Structure<IGH_Goo>();

            Dictionary<IGH_Goo, string> keyValueDictionary = new Dictionary<IGH_Goo, string>();
            foreach(var goo in sourceGoo)
            {
                if(!keyValueDictionary.ContainsKey(goo))
                {
                    keyValueDictionary.Add(goo, Attributes.GetUserString(goo, searchKey));
                }
            }

            foreach (var path in sourceGoo.Paths)
            {
                foreach (IGH_Goo goo in sourceGoo.get_DataList(path))
                {
                    // Comparing the result against invert flips the match when invert is true, so
                    // the two trees swap contents.
                    if (Attributes.IsTextMatch(keyValueDictionary[goo], searchValue, caseSensitive) != invert)
                    {
                        outTree.Append(goo, path);
                    }
                    else
                    {
                        inverseTree.Append(goo, path);
                    }

                }
            }

            return outTree;
        }





        /// <summary>
        /// Return all items that contain the same key and matching value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceGoo"></param>
        /// <param name="searchKeys"></param>
        /// <param name="searchValues"></param>
        /// <param name="inverseTree"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="invert"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static GH_Structure<IGH_Goo> ByKeyValueList<T>(GH_Structure<IGH_Goo> sourceGoo, List<string> searchKeys, List<string> searchValues, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo
        {
            // Two empty lists pass this check. With no keys the comparison loop never runs, so
            // every item counts as a match.
            if (searchValues.Count != searchKeys.Count)
                throw new ArgumentOutOfRangeException("If there is more than one key, then the number of values should match.");

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();
            inverseTree = new GH_Structure<IGH_Goo>();

            

            // As a speedup, assume only a single key will be provided. Return straight away.
            if (searchKeys.Count == 1 && searchValues.Count == 1)
            {
                outputTree = Filter.BySingleKeyValue<T>(sourceGoo, searchKeys[0], searchValues[0], out inverseTree, caseSensitive, invert);
                return outputTree;
            }

            Dictionary<IGH_Goo, string[]> keyValueDictionary = new Dictionary<IGH_Goo, string[]>();

            // Get the values - This is the slow part.

            foreach (IGH_Goo goo in sourceGoo)
            {
                if(keyValueDictionary.ContainsKey(goo))
                    continue;

                ObjectAttributes att = Attributes.GetAttributes(goo);
                
                // Values are stored in key order, so index i lines up with searchValues[i] below.
                string[] values = searchKeys.Select(key => att.GetUserString(key)).ToArray();
                
                keyValueDictionary.Add(goo, values);
            }


            foreach (GH_Path path in sourceGoo.Paths)
            {
                foreach (IGH_Goo goo in sourceGoo.get_DataList(path))
                {
                    
                    bool matchAll = true;
                    // All keys must match, and the first mismatch ends the check for that goo.
                    for (int i = 0; i < searchValues.Count; i++) 
                    {
                        if (Attributes.IsTextMatch(keyValueDictionary[goo][i], searchValues[i], caseSensitive))
                        {
                        }
                        else
                        {
                            matchAll = false;
                            break;
                        }
                    }

                      


                    if (matchAll != invert)
                    {
                        outputTree.Append(goo, path);
                    }
                    else
                    {
                        

                        inverseTree.Append(goo, path);
                    }

                }
            }




                return outputTree;
        }



        /// <summary>
        /// Dispatches on the shape of searchValues. One key with one value goes to the single-key
        /// filter, and one branch holding a value per key goes to the list filter.
        /// </summary>
        public static GH_Structure<IGH_Goo> ByKeyValueTree<T>(GH_Structure<IGH_Goo> sourceGoo, List<string> searchKeys, GH_Structure<GH_String> searchValues, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo
        {

            inverseTree = new GH_Structure<IGH_Goo>();
            GH_Structure<IGH_Goo> outTree = new GH_Structure<IGH_Goo>();

            // As a speedup, assume only a single key will be provided. Return straight away.
            if (searchKeys.Count == 1 && searchValues.DataCount == 1)
            {
                // Uses the first item in the value tree; the flag passed to get_FirstItem skips
                // null items.
                outTree = Filter.BySingleKeyValue<T>(sourceGoo, searchKeys[0], searchValues.get_FirstItem(true).ToString(), out inverseTree, caseSensitive, invert);
                return outTree;
            }

            if (searchValues.PathCount == 1)
            {
                List<GH_String> values = searchValues.Branches[0];

                // Several keys need exactly one value each; a single key may carry any number of
                // values.
                if(searchKeys.Count > 1 && (values.Count != searchKeys.Count))
                    throw new ArgumentException("If more than one key is used, the number of values must match");


                // If every key has a value, evaluate them as a list.
                if (values.Count == searchKeys.Count)
                {
                    // Contains a list of strings
                    List<string> searchValuesStrings = values
                        .Select(ghString => ghString.ToString())
                        .ToList();

                    outTree = Filter.ByKeyValueList<T>(sourceGoo, searchKeys, searchValuesStrings, out inverseTree, caseSensitive, invert);
                    return outTree;
                }

                // Remap the attributes.
                Dictionary<IGH_Goo, ObjectAttributes> attDictionary = new Dictionary<IGH_Goo, ObjectAttributes>();
                foreach (IGH_Goo goo in sourceGoo)
                {
                    if (attDictionary.ContainsKey(goo))
                        continue;

                    attDictionary.Add(goo, Attributes.GetAttributes(goo));
                }


                if (searchValues.Branches.Any(branch => branch.Count > 1))
                {
                    // Graft so every value sits on its own branch.
                    searchValues.Graft(GH_GraftMode.GraftAll);
                }

                // Create a dictionary relating goo to its attribute strings.
                Dictionary<IGH_Goo, string> keyValueDict = attDictionary.Keys.ToDictionary(goo => goo, goo => attDictionary[goo].GetUserString("blah"));



                Dictionary<string, List<IGH_Goo>> valueKeyDict = new Dictionary<string, List<IGH_Goo>>();

                foreach (GH_Path path in searchValues.Paths)
                {
                    string key = searchValues.get_DataList(path)[0].ToString();
                    if (valueKeyDict.ContainsKey(key))
                    {
                        // just add
                        outTree.AppendRange(valueKeyDict[key], path);


                    }
                        else
                    {
                        List<IGH_Goo> goos = new List<IGH_Goo>();

                        foreach(IGH_Goo goo in sourceGoo)
                        {

                        }





                    }

                }
            }





            return outTree;
        }










        /// <summary>
        /// Takes in a list with corresponding keys and filters the list through the rhino attributes.
        /// If a key is provided but a value is not then it will just compare across all values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceGoo"></param>
        /// <param name="searchKeys"></param>
        /// <param name="values"></param>
        /// <param name="inverseList"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="invert"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<T> ByKeyValue<T>(List<T> sourceGoo, List<string> searchKeys, List<string> values, out List<T> inverseList, bool caseSensitive = false, bool invert = false) where T : IGH_Goo
        {
            
            // A single key with several values matches when any value matches. Several keys match
            // only when every key matches the value at its own index. A single "*" key matches
            // every item without reading attributes.
            List<T> outputList = new List<T>();
            inverseList = new List<T>();


            // We need a valid number of key/value pairs.
            if (searchKeys.Count == 0)
                throw new Exception("Filtering did not receive any keys.");

            // Every key has to have a possible value.
            if (searchKeys.Count != values.Count && searchKeys.Count > 1)
                throw new Exception("Key and Value lists were not compatible.");

            foreach (T goo in sourceGoo) 
            {
                bool isMatch = false;
                bool isValueMatch = false;

                // Get Rhino attributes.
                ObjectAttributes att = Attributes.GetAttributes(goo);

                if (searchKeys.Count == 1)
                {
                    // Just check all values.
                    if (searchKeys[0].Equals("*"))
                    {
                        isMatch = true;
                    }
                    else
                    { 

                        string userValue = att.GetUserString(searchKeys[0]);

                        foreach (string value in values)
                        {
                            isValueMatch = Attributes.IsTextMatch(userValue, value, caseSensitive);

                            if (!isValueMatch)
                                continue;

                            isMatch = true;
                            break;    
                        }
                    }


                }
                else
                {
                    // For every single key provided.
                    isMatch = true;
                    for(int i = 0; i < searchKeys.Count; i++)
                    {
                        // The value exists in the dictionary. Get it.
                        string userValue = att.GetUserString(searchKeys[i]);
                        // Once isMatch is false, && skips further text matching, but every key's
                        // user string is still read.
                        isMatch = isMatch && Attributes.IsTextMatch(userValue, values[i], caseSensitive);
                    }
                   
                }


                // We create an inverse list as a backup.
                if (invert)
                    isMatch = !isMatch;

                (isMatch ? outputList : inverseList).Add(goo);

            }

            return outputList; 
        }




        /// <summary>
        /// Within each branch, groups items by the chosen key and writes one branch per distinct
        /// key in sorted key order. The values tree holds each key at the same path as its group.
        /// </summary>
        public static GH_Structure<T> Sort<T>(GH_Structure<T> sourceGoo, FilterType filterType, out GH_Structure<GH_String> values, string sortingKey = "") where T : class, IGH_Goo
        {
        
            GH_Structure<GH_String> valuesTree = new GH_Structure<GH_String>();
            GH_Structure<T> outTree = new GH_Structure<T>();

            if (filterType == FilterType.Key && string.IsNullOrEmpty(sortingKey))
            {
                throw new ArgumentException("If sorting by Key, then a string for the key must be provided.");
            }



            for (int i = 0; i < sourceGoo.PathCount; i++)
            {

                GH_Path path = sourceGoo.Paths[i];
                List<T> goos = sourceGoo.Branches[i];
                Dictionary<string, List<T>> sortingDictionary = new Dictionary<string, List<T>>();

                foreach (T goo in goos)
                {

                    SelreToData geo = Attributes.GetSelreToData(goo);
                    string key = "";

                    // Type and Names have no case here, so the key stays empty and every item is
                    // skipped.
                    switch (filterType)
                    {
                        case FilterType.Key:
                            key = geo.Attributes.GetUserString(sortingKey);
                            break;

                        case FilterType.Layer:
                            key = geo.Layer.FullPath;
                            break;

                        case FilterType.BakeName:
                            key = geo.Attributes.GetUserString("BakeName");
                            break;
                    }


                    // Items with a null or empty key are dropped from both outputs, so the output
                    // can hold fewer items than the input.
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    // Create a list if it's not in there.
                    if (!sortingDictionary.ContainsKey(key))
                    {
                        sortingDictionary.Add(key, new List<T>());
                    }

                    // Add the current goo to the existing list.
                    sortingDictionary[key].Add(goo);
                }

                // We have successfully sorted the geometry by the user key, and added them to dictionary.

                
                int pathCount = 0;
                List<string> keys = sortingDictionary.Keys.ToList();
                // Sorting uses the default string comparer, which is culture-sensitive.
                keys.Sort();
                foreach (string key in keys)
                {
                    GH_Path newPath;
                    // We can overwrite some paths if a proper tree with {0} is passed in.
                    if(path.ToString().Equals("{0}") && sourceGoo.PathCount == 1)
                    {
                        newPath = new GH_Path(pathCount);
                    }
                    else
                    { 
                        newPath = path.AppendElement(pathCount);  // No path structure was provided
                    }
                    outTree.AppendRange(sortingDictionary[key], newPath);  // Create a path for each key that is sorted.
                    valuesTree.Append(new GH_String(key), newPath);

                    // The group index restarts for every source branch, because pathCount is
                    // declared inside the loop.
                    pathCount++;
                }

                
        }

            values = valuesTree;
            return outTree;
        }



    }
}
