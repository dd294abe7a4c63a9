// Stand-in for the Dalnolin.Log library (not served): DeepDump writes an object with all it holds as
// indented JSON, for the log.
using Newtonsoft.Json;
using System;

namespace Dalnolin.Log
{
    public static class DumpExtensions
    {
        public static string DeepDump(this object obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj, Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }
            catch (Exception e)
            {
                return obj + " (" + e.Message + ")";
            }
        }
    }
}
