// Stand-in for Microsoft.ClearScript.Windows.JScriptEngine: JScript is a Windows engine and that
// package is not served, so this hands the script on to the JavaScript interpreter Jint.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Microsoft.ClearScript.Windows
{
    public class JScriptEngine : IDisposable
    {
        private readonly Engine engine = new Engine();

        /// <summary>The script's global object; members and indexes read its properties.</summary>
        public dynamic Script => new ScriptObject(engine.Global);

        public void AddHostType(string itemName, Type type)
        {
            engine.SetValue(itemName, TypeReference.CreateTypeReference(engine, type));
        }

        public void AddHostObject(string itemName, HostItemFlags flags, object target)
        {
            // The flags are ignored in this stub, unlike ClearScript, where HostItemFlags such as
            // GlobalMembers change how the object is exposed to the script.
            engine.SetValue(itemName, target);
        }

        public void Execute(string code)
        {
            engine.Execute(code);
        }

        public void Dispose()
        {
            engine.Dispose();
        }

        internal sealed class ScriptObject : DynamicObject
        {
            private readonly ObjectInstance target;

            public ScriptObject(ObjectInstance target)
            {
                this.target = target;
            }

            public override IEnumerable<string> GetDynamicMemberNames() =>
                target.GetOwnPropertyKeys(Types.String).Select(key => key.ToString()).ToList();

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = ToHost(target.Get(binder.Name));
                return true;
            }

            public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
            {
                result = ToHost(target.Get(indexes[0].ToString()));
                return true;
            }

            private static object ToHost(JsValue value) =>
                value is JsObject script ? new ScriptObject(script) : value.ToObject();
        }
    }
}
