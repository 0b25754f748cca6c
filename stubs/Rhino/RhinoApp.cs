// Stand-in for the host (RhinoCommon): Rhino.RhinoApp (command scripts "_Isolate" and "_-Export", command line output, idle/closing events), Rhino.Commands, Rhino.Input (RhinoGet on the active document's selection)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino
{
  public static class RhinoApp
  {
    public static event EventHandler Idle;
    public static event EventHandler Closing;

    /// <summary>Stand-in entry for the example host: Rhino is idle (raises Idle).</summary>
    public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

    public static void WriteLine(string message) => Console.WriteLine(message);

    /// <summary>Runs a command script on the active document. Known commands: _Isolate (hides every object that is not selected)
    /// and _-Export FILE ... (writes the selected objects, with the document's tables, to FILE in the stand-in's model format).</summary>
    public static bool RunScript(string script, bool echo)
    {
      var doc = RhinoDoc.ActiveDoc;
      var tokens = Tokenize(script);
      if (tokens.Count == 0) return true;
      if (echo) WriteLine(script.Trim());
      var command = tokens[0].TrimStart('_', '-', '!').ToLowerInvariant();
      if (doc == null) { WriteLine("No active document."); return false; }
      switch (command)
      {
        case "isolate":
          foreach (var o in doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).Where(o => !o.m_selected).ToList())
            doc.Objects.Hide(o);
          return true;
        case "export":
          if (tokens.Count < 2) { WriteLine("Export: no file name."); return false; }
          var selected = doc.Objects.GetSelectedObjects().ToList();
          if (selected.Count == 0) { WriteLine("Export: no objects selected."); return false; }
          bool ok = FileIO.ModelFile.Write(doc, tokens[1], 0, null, selected);
          WriteLine(ok ? $"Exported {selected.Count} object(s) to {tokens[1]}" : $"Export failed: {tokens[1]}");
          return ok;
        default:
          WriteLine($"Unknown command: {tokens[0]}");
          return false;
      }
    }

    /// <summary>Splits a script at white space; "double quoted" parts stay one token.</summary>
    static List<string> Tokenize(string script)
    {
      var list = new List<string>();
      var sb = new StringBuilder(); bool quoted = false, any = false;
      foreach (var ch in script ?? "")
      {
        if (ch == '"') { quoted = !quoted; any = true; continue; }
        if (!quoted && char.IsWhiteSpace(ch)) { if (any) list.Add(sb.ToString()); sb.Clear(); any = false; continue; }
        sb.Append(ch); any = true;
      }
      if (any) list.Add(sb.ToString());
      return list;
    }
  }
}

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0FFFFFFF }

  public abstract class Command
  {
    /// <summary>Scripts run to completion in RunScript, so no script command is ever still running.</summary>
    public static bool InScriptRunnerCommand() => false;
  }
}

namespace Rhino.Input
{
  /// <summary>Object picking: returns the objects selected in the active document (preselection); nothing selected gives Nothing (when accepted) or Cancel.</summary>
  public static class RhinoGet
  {
    static ObjRef[] Selected(ObjectType filter)
    {
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null) return new ObjRef[0];
      return doc.Objects.GetSelectedObjects().Where(o => filter == ObjectType.AnyObject || (o.ObjectType & filter) != 0).Select(o => new ObjRef(o)).ToArray();
    }
    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
    {
      rhObject = Selected(filter).FirstOrDefault();
      return rhObject != null ? Result.Success : acceptNothing ? Result.Nothing : Result.Cancel;
    }
    public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      var s = Selected(filter);
      rhObjects = s.Length > 0 ? s : null;
      return s.Length > 0 ? Result.Success : acceptNothing ? Result.Nothing : Result.Cancel;
    }
  }
}

// namespaces that src only names in using directives
namespace Rhino.Input.Custom { internal static class NamespaceMarker { } }
namespace Rhino.UI { internal static class NamespaceMarker { } }
namespace Rhino.NodeInCode { internal static class NamespaceMarker { } }
