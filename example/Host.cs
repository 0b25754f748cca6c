// The example host: what Grasshopper and Rhino do around the plug-in, driven by the commands of a definition file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;

namespace SelreToExample
{
    /// <summary>
    /// Holds one Grasshopper document and the ids that a definition gives its objects. Each command
    /// line is run through Run, which executes it, solves around a Rhino idle event and prints what
    /// solved.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// All output goes here: the load log, echoed commands, dialogs, solved data and failures.
        /// </summary>
        private readonly TextWriter _out;
        /// <summary>
        /// Maps the id written left of '=' in a placement to the placed object. Upgrade replaces
        /// entries, and PrintSolved finds ids by object.
        /// </summary>
        public Dictionary<string, IGH_DocumentObject> Ids { get; } = new Dictionary<string, IGH_DocumentObject>();
        public GH_Document Document { get; private set; }
        /// <summary>
        /// Set by Run when a line throws and never cleared, so a single failing line marks the
        /// whole run. Program turns it into exit code 1.
        /// </summary>
        public bool Failed { get; private set; }

        public Host(TextWriter output) { _out = output; }

        /// <summary>
        /// Static, and filled by the first Load with the registered document object types plus
        /// GH_ValueList. List and FindType instantiate each of them on every call.
        /// </summary>
        private static readonly List<Type> ObjectTypes = new List<Type>();
        /// <summary>
        /// Null until the first Load. Afterwards it holds the load lines, so a later Host prints
        /// the same log without loading the assembly again.
        /// </summary>
        private static TextWriter LoadLog;

        /// <summary>The plug-in beside the example's (or the tests') build output.</summary>
        public static string DefaultGhaPath => Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "../../../../src/bin/Debug/net48/selreTo.gha");

        /// <summary>Loads the plug-in as Grasshopper does (once a process), then opens a new document and an empty Rhino document.</summary>
        public void Load(string ghaPath)
        {
            // Only the first Load in a process registers the plug-in. Later calls go straight to a
            // fresh document.
            if (LoadLog == null)
            {
                LoadLog = new StringWriter();
                // as Rhino does for plug-ins: a dependency is resolved from the plug-in's own folder, whatever its version
                string folder = Path.GetDirectoryName(Path.GetFullPath(ghaPath));
                // The handler is attached once and captures the folder of the first gha loaded.
                // When the dll is missing there it returns null, and resolution carries on without
                // it.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    var file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                };
                var assembly = Assembly.LoadFrom(Path.GetFullPath(ghaPath));
                // Only public, concrete classes are considered here, each handled by its kind.
                foreach (var t in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsPublic))
                {
                    if (typeof(GH_AssemblyInfo).IsAssignableFrom(t))
                    {
                        // Instantiated only to write its name, version, author and id into the
                        // log.
                        var info = (GH_AssemblyInfo)Activator.CreateInstance(t);
                        LoadLog.WriteLine($"loaded {info.Name} {info.Version} by {info.AuthorName} ({info.Id})");
                    }
                    else if (typeof(IGH_DocumentObject).IsAssignableFrom(t) || typeof(IGH_UpgradeObject).IsAssignableFrom(t))
                    {
                        // Upgraders are registered with the component server too. Only document
                        // objects go into ObjectTypes, so list and placement never offer an
                        // upgrader.
                        if (Instances.ComponentServer.AddType(t) && typeof(IGH_DocumentObject).IsAssignableFrom(t)) ObjectTypes.Add(t);
                    }
                }
                // GH_ValueList is registered so that a definition can place value lists by name.
                if (Instances.ComponentServer.AddType(typeof(GH_ValueList))) ObjectTypes.Add(typeof(GH_ValueList));
                // Priority loaders run after the types are registered. This filter does not
                // require public types.
                foreach (var t in assembly.GetTypes().Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
                    ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();
                // A canvas must exist before Load assigns documents to Instances.ActiveCanvas, and
                // before Press passes it to the mouse handlers.
                Instances.CreateCanvas(null);
            }
            // Every Host prints the load log, even when the loading happened for an earlier
            // instance.
            _out.Write(LoadLog.ToString());
            // Each Load puts a new document on the canvas and makes a new headless Rhino document
            // the active one.
            Document = new GH_Document();
            Instances.ActiveCanvas.Document = Document;
            RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
        }

        public void RunFile(string path)
        {
            // Lines run in file order, and a failing line does not stop the lines after it.
            foreach (var line in File.ReadAllLines(path)) Run(line);
        }

        /// <summary>Runs one command line, then solves what is expired and prints what solved.</summary>
        public void Run(string line)
        {
            // Blank lines and lines starting with '#' (after trimming) are skipped without being
            // echoed.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            _out.WriteLine("> " + line);
            // A WinForms timer ticks through the message loop that a modal dialog runs, so a
            // message box opened by the command gets answered instead of blocking. The timer is
            // disposed after each line.
            var dialogs = new Timer { Interval = 50 };
            dialogs.Tick += AnswerDialogs;
            dialogs.Start();
            try
            {
                // Cleared first, so PrintSolved reports only what this line's solutions solved.
                Document.SolvedObjects.Clear();
                Execute(line);
                // The first solution handles what the command expired. Raising the idle event lets
                // its handlers run, and the second solution picks up whatever they expired.
                Document.NewSolution(false);
                RhinoApp.RaiseIdle();
                Document.NewSolution(false);
                PrintSolved();
            }
            catch (Exception e)
            {
                // Only the exception's type name and message are printed. The document keeps
                // whatever state the line left it in.
                Failed = true;
                _out.WriteLine("  FAILED: " + e.GetType().Name + ": " + e.Message);
            }
            finally { dialogs.Dispose(); }
        }

        /// <summary>Plays the user at a modal dialog (a message box): notes it and answers OK.</summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            // ToList copies the modal forms first, because closing a form changes
            // Application.OpenForms during the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                _out.WriteLine($"  dialog '{form.Text}' answered OK");
                // Setting DialogResult before Close makes the dialog's ShowDialog return OK.
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
        }

        private void Execute(string line)
        {
            // Run has already skipped empty lines, so words holds at least one word.
            var words = Tokenize(line);
            string cmd = words[0];
            // Keywords are checked before placements, so a line such as 'list = X' runs the list
            // command rather than placing anything.
            switch (cmd)
            {
                case "list": List(); return;
                case "open":
                    // The opened model replaces the active Rhino document, so later bake and doc
                    // commands use it.
                    var doc = RhinoDoc.OpenHeadless(Path.GetFullPath(words[1])) ?? throw new InvalidOperationException("cannot read model " + words[1]);
                    RhinoDoc.ActiveDoc = doc;
                    _out.WriteLine($"  active document: {doc.Path}");
                    return;
                case "press": Press(Get(words[1])); return;
                // The words after the id are rejoined with single spaces. A menu text that needs
                // other spacing must be quoted as one word.
                case "menu": Menu(Get(words[1]), string.Join(" ", words.Skip(2))); return;
                case "group":
                    var group = new GH_Group();
                    // The group takes the instance ids of objects already placed. An unknown id
                    // throws before the group is added.
                    foreach (var id in words.Skip(1)) group.AddObject(Get(id).InstanceGuid);
                    Document.AddObject(group, false);
                    return;
                case "editor": Editor(words[1], words.Skip(2).Select(Get)); return;
                case "upgrade": Upgrade(); return;
                case "bake": Bake(words[1]); return;
                case "doc": PrintDoc(); return;
                case "zoom": Zoom(Get(words[1]), words.Skip(2)); return;
                // The form is 'wire ID INPUT=VALUE...', and each argument goes through SetInput,
                // just like the arguments of a placement.
                case "wire": foreach (var arg in words.Skip(2)) SetInput(Get(words[1]), arg); return;
            }
            // A placement needs at least 'ID = NAME'. Any other unmatched line is an unknown
            // command.
            if (words.Count >= 3 && words[1] == "=") { Place(words[0], words.Skip(2).ToList()); return; }
            throw new InvalidOperationException("unknown command: " + cmd);
        }

        /// <summary>
        /// Splits at whitespace outside double quotes. Quotes only toggle quoting and are dropped,
        /// so 'a "b c"d' gives a and 'b cd'. An empty pair of quotes still yields an empty word,
        /// because it sets any.
        /// </summary>
        private static List<string> Tokenize(string line)
        {
            var words = new List<string>();
            var current = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(current.ToString()); current.Clear(); any = false; continue; }
                current.Append(c); any = true;
            }
            if (any) words.Add(current.ToString());
            return words;
        }

        /// <summary>
        /// Ids match exactly and case-sensitively. An unknown id throws KeyNotFoundException, which
        /// Run reports as a failure.
        /// </summary>
        public IGH_DocumentObject Get(string id) => Ids.TryGetValue(id, out var o) ? o : throw new KeyNotFoundException("no object " + id);

        private void List()
        {
            foreach (var t in ObjectTypes)
            {
                // Each type is instantiated only to read its names, category, exposure and icon
                // size.
                var o = (IGH_DocumentObject)Activator.CreateInstance(t);
                var icon = o.Icon_24x24;
                _out.WriteLine($"  {o.Category} / {o.SubCategory}: {o.Name} ({o.NickName}) {o.Exposure} icon {(icon == null ? "none" : icon.Width + "x" + icon.Height)}");
            }
        }

        private Type FindType(string name)
        {
            // A type matches by name, by nickname, or by component guid compared ignoring case.
            var matches = ObjectTypes.Select(t => (t, o: (IGH_DocumentObject)Activator.CreateInstance(t)))
                .Where(x => x.o.Name == name || x.o.NickName == name || x.o.ComponentGuid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0) throw new InvalidOperationException("no object named " + name);
            // When several types match, one not flagged hidden is preferred, and registration
            // order breaks ties because OrderBy is stable. So a hidden old object and a visible
            // one with the same name resolve to the visible one.
            return matches.OrderBy(x => x.o.Exposure.HasFlag(GH_Exposure.hidden) ? 1 : 0).First().t;
        }

        /// <summary>ID = NAME [INPUT=VALUE]...: places the object, then sets persistent values or wires.</summary>
        private void Place(string id, List<string> words)
        {
            // The object name is every word before the first word containing '='. For example,
            // ['Sort','Points','P=x'] names 'Sort Points' and leaves one argument.
            int firstArg = words.FindIndex(w => w.Contains("="));
            if (firstArg < 0) firstArg = words.Count;
            var obj = (IGH_DocumentObject)Activator.CreateInstance(FindType(string.Join(" ", words.Take(firstArg))));
            // as Grasshopper: attributes are created only when the object has none yet
            obj.Attributes.Pivot = new System.Drawing.PointF(200 * Ids.Count, 0);
            Document.AddObject(obj, false);
            // A reused id is overwritten. The earlier object stays in the document but can no
            // longer be reached by id.
            Ids[id] = obj;
            // Inputs are set once the object is in the document, and an argument can wire from any
            // id placed earlier.
            foreach (var arg in words.Skip(firstArg)) SetInput(obj, arg);
        }

        /// <summary>INPUT=VALUE: sets the input's persistent values, or wires it (@ID / @ID.OUTPUT).</summary>
        private void SetInput(IGH_DocumentObject obj, string arg)
        {
            // The argument must contain '='. Without one, Substring(0, -1) throws, and Run reports
            // it.
            int eq = arg.IndexOf('=');
            // For a parameter object the name is ignored, because the parameter itself is the
            // input.
            var input = FindInput(obj, arg.Substring(0, eq));
            var value = arg.Substring(eq + 1);
            // Every item of a wired value must start with '@'. For example, '@a;@b.Out' adds two
            // sources, in that order.
            if (value.StartsWith("@"))
            {
                foreach (var src in SplitItems(value)) input.AddSource(FindOutput(src.Substring(1)));
            }
            else
            {
                // Items for a text input stay strings. For other inputs, text that ParseGeometry
                // recognises becomes geometry and the rest is passed as strings, so '{0,0,0};5'
                // gives a point and the string 5.
                var items = SplitItems(value).Select(v => input.Type == typeof(GH_String) ? new GH_String(v) : ParseGeometry(v) ?? (object)new GH_String(v)).ToArray();
                // The method is looked up on the input's runtime type. An input without it throws
                // here.
                var setter = input.GetType().GetMethod("SetPersistentData", new[] { typeof(object[]) }) ?? throw new InvalidOperationException($"{input.Name} takes no persistent data");
                setter.Invoke(input, new object[] { items });
            }
        }

        /// <summary>The small text form of geometry that Grasshopper's own components would make:
        /// {x,y,z} a point, line{a}{b}, polyline{a}{b}..., circle{centre}radius; null for any other text.</summary>
        public static IGH_Goo ParseGeometry(string text)
        {
            // The trimmed text must be an optional keyword, then one or more brace groups without
            // nested braces, then optional number characters. For example, 'circle{1,2,0}3.5'
            // gives circle, one group and '3.5'.
            var m = System.Text.RegularExpressions.Regex.Match(text.Trim(), @"^(line|polyline|circle)?((?:\{[^{}]*\})+)([-0-9.eE]*)$");
            if (!m.Success) return null;
            var points = new List<Rhino.Geometry.Point3d>();
            foreach (System.Text.RegularExpressions.Match p in System.Text.RegularExpressions.Regex.Matches(m.Groups[2].Value, @"\{([^{}]*)\}"))
            {
                var c = p.Groups[1].Value.Split(',');
                // Each group must hold exactly three invariant-culture numbers, so '{1,2}' or
                // '{1;2;3}' makes the whole text non-geometry.
                if (c.Length != 3 || !c.All(x => double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))) return null;
                var v = c.Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                points.Add(new Rhino.Geometry.Point3d(v[0], v[1], v[2]));
            }
            // An empty tail, or a malformed one such as '1.2.3' (which the pattern allows), leaves
            // hasRadius false.
            bool hasRadius = double.TryParse(m.Groups[3].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double radius);
            // Each case needs an exact point count. So '{1,2,3}5' and 'line{1,2,3}' both return
            // null and are then used as text.
            switch (m.Groups[1].Value)
            {
                case "" when points.Count == 1 && !hasRadius: return new GH_Point(points[0]);
                case "line" when points.Count == 2: return new GH_Curve(new Rhino.Geometry.LineCurve(points[0], points[1]));
                // A polyline accepts two or more points, while a line needs exactly two.
                case "polyline" when points.Count >= 2: return new GH_Curve(new Rhino.Geometry.PolylineCurve(points));
                case "circle" when points.Count == 1 && hasRadius: return new GH_Curve(new Rhino.Geometry.ArcCurve(new Rhino.Geometry.Circle(points[0], radius)));
            }
            return null;
        }

        /// <summary>zoom ID INPUT[=VALUE]...: Grasshopper's zoomable "+" below the last input (else above the first), once for each INPUT,
        /// then sets the input so named as ID = NAME does when a VALUE is given.</summary>
        private void Zoom(IGH_DocumentObject obj, IEnumerable<string> args)
        {
            // A parameter object fails this cast, so only components reach the zoomable check.
            var comp = (IGH_Component)obj;
            var variable = obj as IGH_VariableParameterComponent ?? throw new InvalidOperationException($"{obj.Name} has no zoomable inputs");
            foreach (var arg in args)
            {
                // Appending after the last input is tried first, then inserting at index 0, and
                // the method throws if both are refused. For a filter component with its two
                // inputs, the first zoom inserts at 2.
                int index = variable.CanInsertParameter(GH_ParameterSide.Input, comp.Params.Input.Count) ? comp.Params.Input.Count : 0;
                if (!variable.CanInsertParameter(GH_ParameterSide.Input, index)) throw new InvalidOperationException($"{obj.Name} takes no further input");
                // CreateParameter is called before the input is registered, so a component can add
                // a matching output there, as the filter components do.
                comp.Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, index), index);
                // Maintenance names the new parameter. OnParametersChanged then lets the document
                // and canvas see the new layout.
                variable.VariableParameterMaintenance();
                comp.Params.OnParametersChanged();
                // The new input is set by the name that maintenance gave it, for example '1=@a'
                // for the filter's first stream. An argument without '=' only adds the input.
                if (arg.Contains("=")) SetInput(obj, arg);
            }
            ((IGH_ActiveObject)obj).ExpireSolution(false);
        }

        /// <summary>Splits a value at the semicolons that stand outside braces (paths and points keep theirs).</summary>
        private static List<string> SplitItems(string value)
        {
            // Braces nest, so in '{0;1};{2,3,4}' only the middle semicolon splits, giving two
            // items. An empty value gives one empty item.
            var items = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '{') depth++;
                else if (value[i] == '}') depth--;
                else if (value[i] == ';' && depth == 0) { items.Add(value.Substring(start, i - start)); start = i + 1; }
            }
            items.Add(value.Substring(start));
            return items;
        }

        private static IGH_Param FindInput(IGH_DocumentObject obj, string name)
        {
            // A standalone parameter is its own input, whatever name is asked for.
            if (obj is IGH_Param p) return p;
            var inputs = ((IGH_Component)obj).Params.Input;
            // An exact name or nickname wins over a case-insensitive one. So 'g' picks an input
            // nicknamed 'g' even when an earlier input is named 'G'.
            return inputs.FirstOrDefault(i => i.Name == name || i.NickName == name)
                ?? inputs.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(i.NickName, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"{obj.Name} has no input {name}");
        }

        /// <summary>ID or ID.OUTPUT: a parameter, or a component's first (or named) output.</summary>
        public IGH_Param FindOutput(string reference)
        {
            // Only the first dot splits, so in 'a.b.c' the id is 'a' and the output name is 'b.c'.
            int dot = reference.IndexOf('.');
            var obj = Get(dot < 0 ? reference : reference.Substring(0, dot));
            // A parameter object is its own output, and any '.OUTPUT' part is ignored.
            if (obj is IGH_Param p) return p;
            var outputs = ((IGH_Component)obj).Params.Output;
            // Without a name, output 0 is used. A component with no outputs throws here.
            if (dot < 0) return outputs[0];
            var name = reference.Substring(dot + 1);
            return outputs.FirstOrDefault(o => o.Name == name || o.NickName == name) ?? throw new InvalidOperationException($"{obj.Name} has no output {name}");
        }

        /// <summary>Presses the button that the object's attributes draw: a click at the bottom centre of its bounds.</summary>
        private void Press(IGH_DocumentObject obj)
        {
            var att = obj.Attributes;
            // Layout is forced first so that Bounds include a button drawn under the body, as
            // ComponentButton adds.
            att.ExpireLayout();
            att.PerformLayout();
            // The click lands at mid-width, 11 units above the bottom edge. That is the vertical
            // centre of ComponentButton's 22-unit strip.
            var at = new System.Drawing.PointF(att.Bounds.Left + att.Bounds.Width / 2, att.Bounds.Bottom - 11);
            var e = new GH_CanvasMouseEvent(at, MouseButtons.Left);
            // Down and up go straight to the attributes with the same event, which makes one
            // complete click at a single point.
            att.RespondToMouseDown(Instances.ActiveCanvas, e);
            att.RespondToMouseUp(Instances.ActiveCanvas, e);
        }

        private void Menu(IGH_DocumentObject obj, string text)
        {
            // The menu is never shown. The object fills it, and the matching item's click is
            // performed directly.
            var menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            var item = FindItem(menu.Items, text) ?? throw new InvalidOperationException($"no menu item '{text}' on {obj.Name}");
            item.PerformClick();
        }

        /// <summary>
        /// Searches depth-first through submenus. The first item whose text matches exactly wins,
        /// and a submenu's own header counts as an item.
        /// </summary>
        private static ToolStripItem FindItem(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Text == text) return item;
                if (item is ToolStripDropDownItem dd && FindItem(dd.DropDownItems, text) is ToolStripItem sub) return sub;
            }
            return null;
        }

        private void Editor(string text, IEnumerable<IGH_DocumentObject> selection)
        {
            // The selection becomes exactly the given objects, which the editor's menu commands
            // then act on.
            Document.DeselectAll();
            foreach (var o in selection) o.Attributes.Selected = true;
            // Items are found by text in the editor's main menu, searching submenus as well, and
            // are clicked without opening anything.
            var item = FindItem(Instances.DocumentEditor.MainMenuStrip.Items, text) ?? throw new InvalidOperationException($"no editor menu item '{text}'");
            item.PerformClick();
        }

        /// <summary>Grasshopper's "Upgrade components": the newest upgrader of each old id replaces the object.</summary>
        private void Upgrade()
        {
            // Only objects that have an id are considered.
            var upgraders = Instances.ComponentServer.Upgraders;
            // Ids is copied with ToList because entries are replaced inside the loop.
            foreach (var kv in Ids.ToList())
            {
                // Among the upgraders registered for this guid, the one with the highest Version
                // is taken. Objects with no upgrader are skipped silently.
                var up = upgraders.Where(u => u.UpgradeFrom == kv.Value.ComponentGuid).OrderByDescending(u => u.Version).FirstOrDefault();
                if (up == null) continue;
                var upgraded = up.Upgrade(kv.Value, Document);
                // A null result is only reported, and the old object keeps its id.
                if (upgraded == null) { _out.WriteLine($"  {kv.Key}: upgrade failed"); continue; }
                Ids[kv.Key] = upgraded;
                // kv still holds the old object, so the message names both the old and the new
                // object.
                _out.WriteLine($"  {kv.Key}: {kv.Value.Name} upgraded to {upgraded.Name}");
            }
        }

        private void Bake(string reference)
        {
            // Takes the wire syntax without '@': an id, or ID.OUTPUT.
            var param = FindOutput(reference);
            // AllData(true) skips nulls. Each remaining item goes into the active Rhino document
            // with default attributes.
            foreach (var item in param.VolatileData.AllData(true))
            {
                if (item is IGH_BakeAwareData bakeable && bakeable.BakeGeometry(RhinoDoc.ActiveDoc, new ObjectAttributes(), out Guid id))
                    _out.WriteLine($"  baked {id}");
                else
                    _out.WriteLine($"  not baked: {item}");
            }
        }

        private void PrintDoc()
        {
            var doc = RhinoDoc.ActiveDoc;
            _out.WriteLine($"  document {doc.Path ?? "(untitled)"}");
            foreach (var o in doc.Objects)
            {
                var a = o.Attributes;
                // A layer index out of range prints '?' instead of throwing.
                var layer = a.LayerIndex >= 0 && a.LayerIndex < doc.Layers.Count ? doc.Layers[a.LayerIndex].FullPath : "?";
                var text = a.GetUserStrings();
                var user = string.Join(", ", text.AllKeys.Select(k => k + "=" + text[k]));
                var groups = a.GetGroupList();
                // The hidden, selected and group parts are appended only when they apply.
                _out.WriteLine($"  object {o.Id} {o.ObjectType} name '{a.Name}' layer {layer} [{user}]{(o.IsHidden ? " hidden" : "")}{(o.IsSelected(false) > 0 ? " selected" : "")}{(groups == null ? "" : " groups " + string.Join(",", groups))}");
            }
            foreach (var l in doc.Layers) _out.WriteLine($"  layer {l.FullPath} colour {l.Color.R},{l.Color.G},{l.Color.B}");
            foreach (var d in doc.InstanceDefinitions) _out.WriteLine($"  block {d.Name} ({d.GetObjects().Length} objects)");
            foreach (var s in doc.DimStyles) _out.WriteLine($"  dim style {s.Name}");
        }

        private void PrintSolved()
        {
            // Objects that are no longer in the document are left out.
            foreach (var obj in Document.SolvedObjects.Where(o => Document.Objects.Contains(o)).ToList())
            {
                // The object is looked up by reference, and an object without an id, such as a
                // group, prints '?'.
                var id = Ids.FirstOrDefault(kv => kv.Value == obj).Key ?? "?";
                _out.WriteLine($"  [{id}] {obj.Name}{(obj is IGH_Component c && !string.IsNullOrEmpty(c.Message) ? " {" + c.Message.Replace("\n", " ") + "}" : "")}");
                // A component prints every output, a standalone parameter prints its own data, and
                // any other object prints no data.
                var outputs = obj is IGH_Component comp ? comp.Params.Output : obj is IGH_Param p ? new List<IGH_Param> { p } : new List<IGH_Param>();
                foreach (var o in outputs)
                {
                    var data = o.VolatileData;
                    for (int b = 0; b < data.PathCount; b++)
                        _out.WriteLine($"    {o.NickName} {data.Paths[b]}: {string.Join(" | ", data.get_Branch(b).Cast<object>().Select(x => x?.ToString() ?? "<null>"))}");
                }
                // The object's messages come first, then for a component those of each of its
                // inputs and outputs, in that order.
                var messages = ((GH_ActiveObject)obj).AllRuntimeMessages.ToList();
                if (obj is IGH_Component cc) foreach (var prm in cc.Params.Input.Concat(cc.Params.Output)) messages.AddRange(((GH_ActiveObject)prm).AllRuntimeMessages);
                foreach (var m in messages) _out.WriteLine($"    ! {m.level}: {m.text}");
            }
        }
    }
}
