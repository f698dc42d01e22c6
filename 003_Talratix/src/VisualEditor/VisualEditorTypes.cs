using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Reflection;


namespace Talratix.VisualEditor
{
    class SystemPVarConfig
    {
        public static string LibName = "sysVars";

        public const string SysPVarName = "error";      // the name of the pvar to clear after between threads 
        public static readonly string[] BlockNames = new string[] { "syscall_pvar_get_element" , "var_op_size" };
    }

    

    class BlockSyntaxDef
    {
        public string color { get; set; }
        public string shape { get; set; }
        public string valueType { get; set; }
        public string desc { get; set; }
        public string example { get; set; }
        public List<Argument> args { get; set; }
    }

    class Utils
    {
        public static string ReadFromFile(string filepath)
        {
            // The resource name is the assembly's name, a dot, then filepath, so filepath must use
            // the embedded-resource form with dots in place of folder separators.
            var assembly = typeof(VisualAppTest).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + filepath);
            var text = "";
            // If no resource matches, stream is null and the StreamReader constructor throws.
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return text;
        }

        /// <summary>
        /// Returns true only when v1 is strictly newer than v2; "2.1" against "2.0.5" gives true,
        /// and equal strings give false.
        /// </summary>
        public static bool VersionStringIsNewer(string v1, string v2)
        {
            var versionPositions1 = v1.Split('.');
            var versionPositions2 = v2.Split('.');

            //Ignore extra components, only compare what can be compared, since someone could either update/downgrade the version from 2.0.0 to 2 or 2 to 2.0.0
            int minComponents = Math.Min(versionPositions1.Length, versionPositions2.Length);
            for (int i = 0; i < minComponents; i++)
            {
                // Each component must parse as an unsigned integer, so a part like "1-beta" or a
                // negative number throws instead of comparing.
                var ver1 = Convert.ToUInt32(versionPositions1[i]);
                var ver2 = Convert.ToUInt32(versionPositions2[i]);

                if (ver1 < ver2)
                {
                    return false;
                }
                else if(ver1 > ver2)
                {
                    return true;
                }
            }
            //have the same versions, so if v1 has more version components it is newer, otherwise not.
            return versionPositions1.Length > versionPositions2.Length;
        }
    }
}








namespace Talratix.VisualEditor
{
    static class VisualAppTest
    {
        public static void Test()
        {          
        }
    }
}
