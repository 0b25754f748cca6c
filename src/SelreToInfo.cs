/*
 * Gives Grasshopper the plugin's identity by overriding GH_AssemblyInfo properties: display name,
 * logo from the resources, description, a fixed GUID, author details and a hard-coded version
 * string.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace SelreTo
{
    public class SelreToInfo : GH_AssemblyInfo
    {
        public override string Name => "selreTo";
        public override Bitmap Icon => Properties.Resources.Selreto_Logo;
        public override string Description => "Provides components for baking, modifying, and referencing Rhino objects with user defined attributes.";
        /// <summary>
        /// The GUID is a constant literal, so each load reports the same assembly identity.
        /// </summary>
        public override Guid Id => new Guid("{C7C8A32D-27AE-4BA2-B4F8-7AAB9DCC8F86}");
        public override string AuthorName => "Example Studio";
        public override string AuthorContact => "www.example-studio.example";
        public override string Version
        {
            get
            {
                return "5.1.2";
            }
        }
    }
}
