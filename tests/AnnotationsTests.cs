/*
 * Drives the annotation components through script-built definitions and checks what they produce.
 * Each test builds a Definition from command lines and reads results in one of three ways: the
 * text that Tree returns, the runtime messages, or the Rhino geometry in the first item of an
 * output. Most Define components are wired into the matching Deconstruct component, so one
 * assertion checks both directions. Later Run calls add components or switch menus on the same
 * definition, so the assertions after them see the state after the new solve.
 */
using System;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace SelreTo.Tests
{
    public class AnnotationsTests
    {
        /// <summary>
        /// The outer polyline is a closed 4 by 3 rectangle and the second is a closed unit square
        /// inside it, so the hatch has one hole. Pattern, rotation and scale follow the [] marker.
        /// </summary>
        private const string Hatch = "hatch = Define Hatch C=polyline{0,0,0}{4,0,0}{4,3,0}{0,3,0}{0,0,0};polyline{1,1,0}{2,1,0}{2,2,0}{1,2,0}{1,1,0} []P=Hatch1 R=90 S=2";

        /// <summary>The geometry inside the first item of an output.</summary>
        private static T Value<T>(Definition d, string reference) where T : class
            => (d.Host.FindOutput(reference).VolatileData.AllData(true).First() as GH_GeometricGoo<T>)?.Value;

        /// <summary>
        /// Takes the text between the first and second colon of a Tree string such as "{0}:5.00"
        /// and parses it with the invariant culture. A decimal point therefore parses the same
        /// under any locale.
        /// </summary>
        private static double Number(Definition d, string reference) => double.Parse(d.Tree(reference).Split(':')[1], CultureInfo.InvariantCulture);

        /// <summary>
        /// Without extra inputs, the text comes back with height 1, BottomLeft justification and
        /// the Arial font. Its position comes back as a plane whose text starts with the given
        /// origin.
        /// </summary>
        [Fact]
        public void DefineTextObjectGivesATextThatDeconstructTextReadsBack()
        {
            var d = new Definition("text = Define Text Object T=Hello P={1,2,0}", "detext = Deconstruct Text T=@text");
            Assert.Equal("{0}:Hello", d.Tree("detext.T"));
            Assert.StartsWith("{0}:Origin=1,2,0 ", d.Tree("detext.P"));
            Assert.Equal("{0}:1", d.Tree("detext.H"));
            Assert.Equal("{0}:BottomLeft", d.Tree("detext.J"));
            Assert.Equal("Arial", Value<TextEntity>(d, "text").Font.ToString());
        }

        /// <summary>
        /// The zoomed inputs are checked both through Deconstruct Text and on the TextEntity
        /// itself. Giving a mask colour and offset turns the mask on, with the colour as its
        /// source.
        /// </summary>
        [Fact]
        public void ZoomableInputsSetJustificationSizeFontAndMask()
        {
            var d = new Definition("text = Define Text Object T=Title P={0,10,0}",
                "zoom text []J=TopRight S=2.5 F=Courier C=255,0,0 M=0.5", "detext = Deconstruct Text T=@text");
            Assert.Equal("{0}:2.5", d.Tree("detext.H"));
            Assert.Equal("{0}:TopRight", d.Tree("detext.J"));
            var text = Value<TextEntity>(d, "text");
            Assert.Equal("Courier", text.Font.ToString());
            Assert.True(text.MaskEnabled);
            Assert.Equal(Rhino.DocObjects.DimensionStyle.MaskType.MaskColor, text.MaskColorSource);
            Assert.Equal(255, text.MaskColor.R);
            Assert.Equal(0.5, text.MaskOffset);
            d.Run("zoom text X");
            Assert.Equal(8, ((GH_Component)d["text"]).Params.Input.Count);
        }

        /// <summary>
        /// A fresh Value List wired to the justification input is filled with nine entries, and its
        /// default pick makes the text BottomCenter. A literal that names no justification is
        /// reported in that component's messages.
        /// </summary>
        [Fact]
        public void JustificationInputFillsAValueListAndRejectsAnUnknownJustification()
        {
            var d = new Definition("just = Value List", "text = Define Text Object T=Hi", "zoom text []J=@just", "bad = Define Text Object T=Hi", "zoom bad []J=Up");
            var list = (GH_ValueList)d["just"];
            Assert.Equal(9, list.ListItems.Count);
            Assert.Equal(TextJustification.BottomCenter, Value<TextEntity>(d, "text").Justification);
            Assert.Contains("Unknown justification \"Up\"", d.Messages("bad"));
        }

        /// <summary>
        /// One output changes type with the menu: Curve Output gives GH_Curve items and sets the
        /// component message, Surface Output gives GH_Brep, and Text Output gives the TextEntity
        /// again.
        /// </summary>
        [Fact]
        public void OutputMenuGivesTheTextAsCurvesOrSurfaces()
        {
            var d = new Definition("text = Define Text Object T=Outline", "menu text Curve Output");
            Assert.Equal("Curve", ((GH_Component)d["text"]).Message);
            Assert.IsType<GH_Curve>(d.Host.FindOutput("text").VolatileData.AllData(true).First());
            d.Run("menu text Surface Output");
            Assert.IsType<GH_Brep>(d.Host.FindOutput("text").VolatileData.AllData(true).First());
            d.Run("menu text Text Output");
            Assert.NotNull(Value<TextEntity>(d, "text"));
        }

        /// <summary>
        /// A text dot goes through the same Deconstruct Text path. Its S value comes back as the
        /// height, with MiddleCenter justification.
        /// </summary>
        [Fact]
        public void DefineTextDotIsReadByDeconstructText()
        {
            var d = new Definition("dot = Define Text Dot T=Dot P={3,4,5} S=20", "dedot = Deconstruct Text T=@dot");
            Assert.Equal("{0}:Dot", d.Tree("dedot.T"));
            Assert.StartsWith("{0}:Origin=3,4,5 ", d.Tree("dedot.P"));
            Assert.Equal("{0}:20", d.Tree("dedot.H"));
            Assert.Equal("{0}:MiddleCenter", d.Tree("dedot.J"));
        }

        /// <summary>
        /// The semicolon-separated points become one leader polyline, read back as a single
        /// pipe-joined C item. An unknown DimStyle gives exactly one runtime message and no output
        /// item at all.
        /// </summary>
        [Fact]
        public void DefineLeaderIsDeconstructedAndAnUnknownStyleIsAnError()
        {
            var d = new Definition("leader = Define Leader T=Note P={0,0,0};{2,2,0};{4,2,0}", "de = Deconstruct Dimension D=@leader");
            Assert.Equal("{0}:Note", d.Tree("de.T"));
            Assert.Equal("{0}:{0, 0, 0}|{2, 2, 0}|{4, 2, 0}", d.Tree("de.C"));
            Assert.Equal("{0}:Default", d.Tree("de.S"));
            d.Run("other = Define Leader T=Note P={0,0,0};{2,2,0} []DS=Nope");
            Assert.Contains("could not find a DimStyle with name Nope", d.Messages("other"));
            Assert.Single(((GH_ActiveObject)d["other"]).AllRuntimeMessages);
            Assert.Empty(d.Host.FindOutput("other").VolatileData.AllData(true));
        }

        /// <summary>
        /// Aligned, {0,0,0} to {3,4,0} measures 5. The unit direction is (0.6, 0.8), so an offset
        /// of 1 along the perpendicular (-0.8, 0.6) places the line at {-0.8,0.6,0} and
        /// {2.2,4.6,0}. With the plane input set, the span is measured along the plane's X axis,
        /// which gives 3 and a line at Y = 2 for offset 2. The &lt;&gt; in "&lt;&gt; mm" is
        /// replaced by the measurement.
        /// </summary>
        [Fact]
        public void LinearDimensionMeasuresAlignedOrAlongItsPlaneWithOverwriteText()
        {
            var d = new Definition("lin = Define Linear Dimension P1={0,0,0} P2={3,4,0} O=1", "de = Deconstruct Dimension D=@lin",
                "flat = Define Linear Dimension P1={0,0,0} P2={3,4,0} Pl={0,0,0} O=2 T=\"<> mm\" []DS=Nope", "deflat = Deconstruct Dimension D=@flat");
            Assert.Equal(5, Number(d, "de.V"), 9);
            Assert.Equal("{0}:5.00", d.Tree("de.T"));
            Assert.Equal("{0}:{-0.8, 0.6, 0}|{2.2, 4.6, 0}", d.Tree("de.C"));
            Assert.Equal("{0}:Default", d.Tree("de.S"));
            Assert.Equal(3, Number(d, "deflat.V"), 9);
            Assert.Equal("{0}:3.00 mm", d.Tree("deflat.T"));
            Assert.Equal("{0}:{0, 2, 0}|{3, 2, 0}", d.Tree("deflat.C"));
            Assert.Equal("{0}:Default", d.Tree("deflat.S"));
            // Overwrite text that has no <> is kept exactly as given.
            d.Run("fixed = Define Linear Dimension P1={0,0,0} P2={3,4,0} T=Fixed");
            Assert.Equal("Fixed", Value<LinearDimension>(d, "fixed").PlainText);
        }

        /// <summary>
        /// The rich text starts out empty. Internalize Values writes the current measurement into
        /// it: 5.00 for the 3-4-5 span, 2.00 for the radius to {2,0,0}, and 90.00° between the X
        /// and Y arms.
        /// </summary>
        [Fact]
        public void InternalizeValuesFixesTheMeasurementAsTextOfEachDimension()
        {
            var d = new Definition("lin = Define Linear Dimension P1={0,0,0} P2={3,4,0}",
                "rad = Define Radial Dimension C={0,0,0} T={2,0,0} D={3,1,0}",
                "ang = Define Angular Dimension PO={0,0,0} P1={1,0,0} P2={0,1,0} O=2");
            Assert.Equal("", Value<LinearDimension>(d, "lin").RichText);
            foreach (var id in new[] { "lin", "rad", "ang" }) d.Run($"menu {id} Internalize Values");
            Assert.Equal("5.00", Value<LinearDimension>(d, "lin").RichText);
            Assert.Equal("2.00", Value<RadialDimension>(d, "rad").RichText);
            Assert.Equal("90.00\u00B0", Value<AngularDimension>(d, "ang").RichText);
            // Overwrite text that holds <> is internalized with the value substituted, so R<>
            // becomes R2.00.
            d.Run("over = Define Radial Dimension C={0,0,0} T={2,0,0} D={3,1,0} \"Overwrite Text=R<>\"");
            d.Run("menu over Internalize Values");
            Assert.Equal("R2.00", Value<RadialDimension>(d, "over").PlainText);
        }

        /// <summary>
        /// The radius is the distance from C {0,0,0} to T {0,2,0}, which is 2. C returns the
        /// centre, the radius point, and D twice. When T equals C the radius is zero, and the
        /// component reports the dimension as not valid.
        /// </summary>
        [Fact]
        public void RadialDimensionMeasuresTheRadiusAndWarnsWhenItIsZero()
        {
            var d = new Definition("rad = Define Radial Dimension C={0,0,0} T={0,2,0} D={3,1,0} \"Overwrite Text=R<>\"", "de = Deconstruct Dimension D=@rad");
            Assert.Equal(2, Number(d, "de.V"), 9);
            Assert.Equal("{0}:R2.00", d.Tree("de.T"));
            Assert.Equal("{0}:{0, 0, 0}|{0, 2, 0}|{3, 1, 0}|{3, 1, 0}", d.Tree("de.C"));
            d.Run("zero = Define Radial Dimension C={1,1,0} T={1,1,0} D={3,1,0}");
            Assert.Contains("not valid", d.Messages("zero"));
        }

        /// <summary>
        /// PO is the vertex, with arms toward X and Y, so the angle is pi/2. F=true measures the
        /// other side instead: 2pi - pi/2 = 3pi/2, or 270°. T=a=&lt;&gt; puts "a=" before the
        /// value.
        /// </summary>
        [Fact]
        public void AngularDimensionMeasuresTheAngleOrWithFlipTheLargerOne()
        {
            var d = new Definition("ang = Define Angular Dimension PO={0,0,0} P1={1,0,0} P2={0,1,0} O=2", "de = Deconstruct Dimension D=@ang",
                "wide = Define Angular Dimension PO={0,0,0} P1={1,0,0} P2={0,1,0} O=2 F=true T=a=<>", "dewide = Deconstruct Dimension D=@wide");
            Assert.Equal(Math.PI / 2, Number(d, "de.V"), 9);
            Assert.Equal("{0}:90.00\u00B0", d.Tree("de.T"));
            Assert.Equal(3 * Math.PI / 2, Number(d, "dewide.V"), 9);
            Assert.Equal("{0}:a=270.00\u00B0", d.Tree("dewide.T"));
        }

        /// <summary>
        /// Deconstruct Hatch returns the rotation as given in degrees, one boundary item and curve
        /// items in C. Get3dCurves(false) returns the inner loops, here only the square.
        /// </summary>
        [Fact]
        public void DefineHatchKeepsPatternRotationScaleAndHoles()
        {
            var d = new Definition(Hatch, "de = Deconstruct Hatch H=@hatch");
            Assert.Equal("{0}:Hatch1", d.Tree("de.N"));
            Assert.Equal(90, Number(d, "de.R"), 9);
            Assert.Equal("{0}:2", d.Tree("de.S"));
            Assert.Single(d.Host.FindOutput("de.B").VolatileData.AllData(true));
            Assert.All(d.Host.FindOutput("de.C").VolatileData.AllData(true), g => Assert.IsType<GH_Curve>(g));
            Assert.Single(Value<Hatch>(d, "hatch").Get3dCurves(false));
        }

        /// <summary>
        /// A closed circle with no pattern gives a Solid hatch, whose C output is a single Brep. An
        /// unknown pattern is reported, an open line yields no hatch, and a hatch wired into
        /// Deconstruct Dimension gets a message.
        /// </summary>
        [Fact]
        public void DefineHatchIsSolidByDefaultAndReportsAnUnknownPatternOrMakesNoneOfOpenCurves()
        {
            var d = new Definition("disc = Define Hatch C=circle{0,0,0}2", "de = Deconstruct Hatch H=@disc",
                "marble = Define Hatch C=circle{0,0,0}2 []P=Marble", "loose = Define Hatch C=line{0,0,0}{4,0,0}");
            Assert.Equal("{0}:Solid", d.Tree("de.N"));
            Assert.IsType<GH_Brep>(d.Host.FindOutput("de.C").VolatileData.AllData(true).Single());
            Assert.Contains("No Hatch Pattern with that name", d.Messages("marble"));
            Assert.Empty(d.Host.FindOutput("loose").VolatileData.AllData(true));
            d.Run("dim = Deconstruct Dimension D=@disc");
            Assert.Contains("not yet implemented", d.Messages("dim"));
        }

        /// <summary>
        /// Press fires the bake button. Both semicolon-joined G items land in the active Rhino
        /// document, where the dimension keeps its 5-unit measurement.
        /// </summary>
        [Fact]
        public void BakeObjectsBakesATextAndADimension()
        {
            var d = new Definition("text = Define Text Object T=Hello", "lin = Define Linear Dimension P1={0,0,0} P2={3,4,0}",
                "bk = Bake Objects G=@text;@lin", "press bk");
            var baked = RhinoDoc.ActiveDoc.Objects.Select(o => o.Geometry).ToList();
            Assert.Equal("Hello", baked.OfType<TextEntity>().Single().PlainText);
            Assert.Equal(5, baked.OfType<LinearDimension>().Single().NumericValue, 9);
        }
    }
}
