/*
 * Reads a JSON script file into RunSettings. When the file is null, missing or blank, or when
 * reading or parsing it fails, it returns a default instance instead of throwing.
 */
using Newtonsoft.Json;
using ModuleComponents.Logging;
using System;
using System.IO;

namespace Executor.Helpers
{
    public static class JsonScriptHelper
    {
        public static RunSettings ParseJsonFile(FileInfo filepath)
        {
            Log.Debug("Parsing file <{0}>...", filepath);
            // Created first so that every early return hands back defaults rather than null.
            var runSettings = new RunSettings();

            if (filepath == null || !filepath.Exists)
            {
                Log.Warn("Json file <{0}> does not exist", filepath);
                return runSettings;
            }

            try
            {
                string jsonFile;
                using (var file = filepath.OpenText())
                    jsonFile = file.ReadToEnd();
                
                // An empty or blank file is logged as an error but is not parsed, so defaults come back.
                if (string.IsNullOrWhiteSpace(jsonFile))
                {
                    Log.Error("File <{0}> is empty", filepath);
                    return runSettings;
                }

                // Only this assignment replaces the defaults; a parse error leaves them in place
                // through the catch.
                runSettings = JsonConvert.DeserializeObject<RunSettings>(jsonFile);
            }
            catch (Exception e)
            {
                Log.Exception(e, "Error parsing json script <{0}>", filepath);
                return runSettings;
            }

            return runSettings;
        }
    }
}
