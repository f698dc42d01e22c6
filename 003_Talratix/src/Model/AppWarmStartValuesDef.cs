/*
 * Builds a soft-panel definition that exposes an app's warm-start values as editable string
 * variables. AppWarmStartValuesDef holds one service under Constants.SERVICE_CUSTOMIZABLE_VALUES,
 * and that service holds one StringVarDef per value, sorted with AscendingSorter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class AppWarmStartValuesDef : BaseSoftPanelDef
    {
        public AppWarmStartValuesDef(List<WarmStartValue> warmStartValues)
        {
            services = new Dictionary<string, BaseServiceDef>();

            // An empty list leaves the definition with no services at all.
            if (warmStartValues.Count > 0)
            {
                services.Add(Constants.SERVICE_CUSTOMIZABLE_VALUES, new AppWarmStartValuesServiceDef(warmStartValues));
            }
        }
    }

    class AppWarmStartValuesServiceDef : BaseServiceDef
    {
        public AppWarmStartValuesServiceDef(List<WarmStartValue> warmStartValues) : base(new JObject()
        {
            ["name"] = I18N.String(I18N.SplAppValuesTitle)
        }, I18N.String(I18N.SplAppValuesTitle))
        {
            foreach (var warmStartValue in warmStartValues)
            {
                Pvars.Add(warmStartValue.Name, new StringVarDef(new JObject
                {
                    ["desc"] = warmStartValue.Desc,
                    ["acces"] = "wr"
                }, new PVarFactory(), warmStartValue.Name, Constants.SERVICE_CUSTOMIZABLE_VALUES));

                // Each new variable is also added to SortedElements, which is sorted once after
                // the loop.
                SortedElements.Add(Pvars[warmStartValue.Name]);
            }

            SortedElements.Sort(new AscendingSorter());
        }

        public override bool VisibleInPanel => true;
    }
}
