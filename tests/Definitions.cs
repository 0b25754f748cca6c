using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using SelreToExample;
using Xunit;

// The host's state is process-wide (active documents, canvas), as in Rhino: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelreTo.Tests
{
    /// <summary>Runs definition lines through the example host, as the example does, and reads the results back.</summary>
    public class Definition
    {
        /// <summary>
        /// Collects what the host writes, for reading after a failure.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();
        public readonly Host Host;

        public Definition(params string[] lines)
        {
            Host = new Host(Log);
            // The components must be loaded before any line can name one.
            Host.Load(Host.DefaultGhaPath);
            foreach (var line in lines) Host.Run(line);
        }

        public void Run(string line) => Host.Run(line);
        public IGH_DocumentObject this[string id] => Host.Get(id);

        /// <summary>The output's branches as "{path}:a|b" joined by spaces.</summary>
        public string Tree(string reference)
        {
            var data = Host.FindOutput(reference).VolatileData;
            // A null item reads as "null", so an empty branch ("{0}:") and a null item can be told
            // apart.
            return string.Join(" ", Enumerable.Range(0, data.PathCount).Select(b => data.Paths[b] + ":" + string.Join("|", data.get_Branch(b).Cast<object>().Select(x => x?.ToString() ?? "null"))));
        }

        /// <summary>
        /// Each message is "level: text", one per line, and "" when there is none.
        /// </summary>
        public string Messages(string id) => string.Join("\n", ((GH_ActiveObject)Host.Get(id)).AllRuntimeMessages.Select(m => m.level + ": " + m.text));
    }
}
