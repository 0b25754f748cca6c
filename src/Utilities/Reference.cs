/*
 * Queries a Rhino document for objects and returns them as Grasshopper geometric goo, either as
 * full converted geometry or as lightweight SelreToGhost records. Each query first calls
 * GlobalModelReference.GetOrLoadSelreToModel for the document, then enumerates objects through the
 * given ObjectEnumeratorSettings and converts them with Convert. WithFilter always filters ghosts
 * and converts afterwards, while ByBakeName selects objects by the BakeName user string.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using SelreTo.Types;
using Filter = SelreTo.Utilities.Filter;
using Convert = SelreTo.Utilities.Convert;

namespace SelreTo.Utilities
{
    static class Reference
    {
        public static List<IGH_GeometricGoo> GetObjectsAsGeoGoo(RhinoDoc rhinoDoc, ObjectEnumeratorSettings filterSettings, bool lightWeight = false)
        {
            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false);
            List<IGH_GeometricGoo> geoGoos = new List<IGH_GeometricGoo>();
            IEnumerable<RhinoObject> rhinoObs = rhinoDoc.Objects.GetObjectList(filterSettings);
            
            foreach(var o in rhinoObs)
            {
                // Null objects and null conversions are skipped, so the list can be shorter than
                // the enumeration.
                if(o != null)
                {
                    IGH_GeometricGoo geo = null;
                    if(lightWeight)
                    {
                        geo = Convert.RhinoObjectToSelreToGhost(o, rhinoDoc);
                    }
                    else
                    {
                        geo = Convert.RhinoObjectToGeoGoo(o, rhinoDoc);
                    }
                    if(geo != null) geoGoos.Add(geo);
                } 
            }
            return geoGoos;
        }
        public static List<IGH_GeometricGoo> WithFilter(RhinoDoc rhinoDoc,
            ObjectEnumeratorSettings filterSettings, Filter.FilterType filterType, string filterKey, bool caseSensitive = false, bool returnLightweight = false)
        {
            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false);
            List<SelreToGhost> geoList = new List<SelreToGhost>();
            IEnumerable<RhinoObject> rhinoObs = rhinoDoc.Objects.GetObjectList(filterSettings);

            foreach (var o in rhinoObs)
            {
                // Ghosts are built for every matching object first, because FilterGeoGoo works on
                // SelreToGhost items.
                geoList.Add(new SelreToGhost(o, rhinoDoc));
            }


            geoList = Filter.FilterGeoGoo<SelreToGhost>(geoList, filterType, filterKey, out geoList, caseSensitive);
            List<IGH_GeometricGoo> geoGoos = geoList.Select(ghost =>
            {
                IGH_GeometricGoo ghGoo;
                // Full geometry is fetched again by id for each ghost that passed the filter;
                // lightweight mode returns the ghosts themselves.
                if (!returnLightweight) ghGoo = Convert.RhinoObjectToGeoGoo(rhinoDoc.Objects.FindId(ghost.ReferenceID), rhinoDoc);
                else ghGoo = ghost;
                return ghGoo;
            }).ToList();
            return geoGoos;
        }

        public static Guid EmptyGuid = Guid.Empty;

        public static List<IGH_GeometricGoo> ByBakeName(RhinoDoc rhinoDoc, ObjectEnumeratorSettings filterSettings, string searchBakeName, bool caseSensitive = false, bool lightWeight = false, bool reverseCompatible = false)
        {
            List<IGH_GeometricGoo> objects = new List<IGH_GeometricGoo>();
            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false);
            RhinoObject[] rhObjs;
            // A search name of "*" skips the user-string lookup and returns every object the
            // filter settings allow.
            if (searchBakeName.Equals("*")) rhObjs = rhinoDoc.Objects.GetObjectList(filterSettings).ToArray();
            else
            {
                rhObjs = rhinoDoc.Objects.FindByUserString("BakeName", searchBakeName, caseSensitive, searchGeometry: false, searchAttributes: true, filter: filterSettings);
                // With reverseCompatible set and no match, the search retries with the name inside
                // the key and any value; for example, "Wall" searches the key "BakeName(Wall)".
                if (reverseCompatible && rhObjs.Count() == 0)
                {
                    rhObjs = rhinoDoc.Objects.FindByUserString("BakeName(" + searchBakeName + ")", "*", caseSensitive, searchGeometry: false, searchAttributes: true, filter: filterSettings);
                }
            }
            if (lightWeight)
            {
                objects = rhObjs.Select(x => (IGH_GeometricGoo)new SelreToGhost(x, rhinoDoc)).ToList();
                return objects;
            }
            else
            {
                // Unlike GetObjectsAsGeoGoo, the results here are not checked for null.
                objects = rhObjs.Select(x => Convert.RhinoObjectToGeoGoo(x, rhinoDoc)).ToList();
                return objects;
            }
        }

    }


}
