// Stand-in for the host program's scripting model: reads a stored script from the host's context.
using SlabsmithAPI;

namespace SlabLib.Models
{
    public class ScriptingModel
    {
        private readonly SlabsmithDBDataContext context;

        public ScriptingModel(SlabsmithDBDataContext context)
        {
            this.context = context;
        }

        /// <summary>The stored script's text, or null when there is none.</summary>
        public string GetScript(string name)
        {
            return context.Scripts.TryGetValue(name, out var script) ? script : null;
        }
    }
}
