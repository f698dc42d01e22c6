/*
 * Wraps one named configuration variable. It reads the optional "advanced" flag into Hidden (false
 * when absent), requires a "type" key, and builds a read-write VariableViewModel from the
 * definition that VarDefFactory creates.
 */
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;

namespace Talratix
{
    internal class DdiConfigEntry
    {
        public string Name { get; }
        public string Type { get; private set; }
        public VariableViewModel ViewModel { get; }
        public bool Hidden{ get; }

        public DdiConfigEntry(string serviceName, string varName, JObject json)
        {
            Name = varName;

            if (json["advanced"] != null)
            {
                Hidden = (bool)json["advanced"];
            }
                      
            Type = json["type"].ToObject<string>();
            var def = VarDefFactory.CreateVariableDef(Type, json, varName, serviceName);
            ViewModel = new VariableViewModel(def, "rw");
        }
    }
}
