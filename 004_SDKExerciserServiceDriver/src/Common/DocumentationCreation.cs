using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Workers;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SDKExerciserService.Driver.Common
{
    /// <summary>
    ///  This class will extract properties from the provided object and return a description reflecting the c and its properties
    /// </summary>
    public static class DocumentationCreation
    {
        /// <summary>
        /// Creates a comprehensive documentation of all actions that can be executed as an "action" in the senario file
        /// </summary>
        /// <returns>A documentation string containing a description of all actions and how to use them</returns>
        public static string GenerateScenarioItemsDoc()
        {
            var actionDoc = string.Empty;
            var newLine = Environment.NewLine;

            // Each concrete scenario item contributes one section; an empty result means no
            // heading is added.
            actionDoc = GenerateScenarioItems().Aggregate(actionDoc, (current, item) => current + DescriptionFromObject(item));

            if (string.IsNullOrWhiteSpace(actionDoc)) 
                return actionDoc;

            actionDoc = ("Scenario Actions" + newLine
                        + "================" + newLine + newLine
                        + "Actions to be used in \"scenario\" when using scenarioworker" + newLine + newLine)
                .ToString(CultureInfo.InvariantCulture) + actionDoc;

            return actionDoc;
        }

        /// <summary>
        /// This method uses reflections and json in order to extract descriptions on members using descriptions attributes
        /// </summary>
        /// <param name="className"></param>
        /// <param name="o">The Object to extract the properties from</param>
        /// <returns>The descrition string for the given object</returns>
        private static string DescriptionFromObject(object o, string className = null)
        {
            JObject jObject = null;
            var classDescription = string.Empty;
            var newLine = Environment.NewLine;

            try
            {
                // Objects that cannot be serialized are logged to the console and skipped, so one
                // bad type does not stop the whole document.
                jObject = JObject.FromObject(o, JsonHelper.Serializer);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create json from {0} : {1}", o, e);
            }

            if (jObject == null) return string.Empty;

            //Remove item number for array elements
            if (jObject["ItemNumber"] != null)
            {
                jObject.Remove("ItemNumber");
            }

            if (className == null)
            {
                // Worker docs pass the worker's name here, because the object that gets described
                // is the worker's Config.
                className = o.GetType().Name;
            }

            classDescription = classDescription + className + newLine;
            // The dashes match the name's length, giving a Markdown-style underline such as
            // "OpenApp" over "-------".
            classDescription = classDescription + new string('-', className.Length) + newLine;

            var obj = ClassDescription(o);
            if (!string.IsNullOrWhiteSpace(obj)) {
                classDescription = classDescription + obj + newLine; }


            var description = PropertyDescription(o);
            if (!string.IsNullOrWhiteSpace(description))
            {
                classDescription = classDescription + newLine + description;
            }

            classDescription = classDescription + newLine + "Example:"+newLine;
            classDescription = classDescription + jObject + newLine + newLine;

            return classDescription;
        }

        /// <summary>
        /// This method generates a description of how to use the parameters given in the table below
        /// </summary>
        /// <returns></returns>
        public static string GenerateParametersDescription()
        {
            var newLine = Environment.NewLine;

            var description = "Parameters" + newLine
                + "==========" + newLine + newLine
                + "The following parameters will override value in config file:" + newLine + newLine;

            // Parameters are documented from a default Config, so only properties carrying a
            // Description appear.
            description = description + PropertyDescription(new Config()) + newLine;

            return description;
        }

        /// <summary>
        /// Goes though all actions that are available to the user to be used inside a scenario file
        /// and creates an object of them
        /// </summary>
        /// <returns>A list of action objects</returns>
        private static IEnumerable<object> GenerateScenarioItems()
        {
            //get all types of actions (and register for openHub, openDoc, CreateChart & CreateMasterObject)
            //we dont want to create a generic doc for those four.

            var scenarioItemType = typeof(ScenarioItem);

            // These four types are excluded from the generic documentation.
            var exceptable = new []{typeof(CreateChart), typeof(CreateMasterObject), typeof(OpenDoc), typeof(OpenHub)};

            // Every loaded assembly is scanned; each type needs a public parameterless
            // constructor, or Activator throws.
            var actions = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(t => t.GetTypes()).Except(exceptable)
                .Where(t => !t.IsAbstract && scenarioItemType.IsAssignableFrom(t))
                .Select(type =>
                {
                    var action = Activator.CreateInstance(type);
                    ((ScenarioItem)action).CreateDocDummy();
                    return action;
                });

            return actions;
        }

        /// <summary>
        /// extracts description from class using DescriptionAttribute
        /// </summary>
        /// <param name="obj">The class to extract the attribute value from</param>
        /// <returns>the description of the class</returns>
        private static string ClassDescription(object obj)
        {
            var attribute = TypeDescriptor.GetAttributes(obj).OfType<DescriptionAttribute>().FirstOrDefault();
            if (attribute != null)
            {
                return attribute.Description;
            }

            return string.Empty;
        }


        /// <summary>
        /// Extracts descriptions from properties using DescriptionAttribute
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string PropertyDescription(object obj)
        {
            // Each line reads "Name[Type]: description". Enums show as "Enum" and nullables show
            // their underlying type, so int? gives "Int32".
            var text = TypeDescriptor.GetProperties(obj)
                .Cast<PropertyDescriptor>()
                .Where(propertyDescriptor => !string.IsNullOrWhiteSpace(propertyDescriptor.Description))
                .Aggregate(string.Empty, (current, propertyDescriptor) => current + string.Format("{0}[{1}]: {2}{3}",
                    propertyDescriptor.Name,
                    propertyDescriptor.PropertyType.IsEnum
                    ? "Enum"
                    : (Nullable.GetUnderlyingType(propertyDescriptor.PropertyType) ?? propertyDescriptor.PropertyType)
                    .Name,
                    propertyDescriptor.Description, Environment.NewLine));
            return text;
        }

        /// <summary>
        /// Worker Descriptions
        /// </summary>
        /// <returns></returns>
        public static string GenerateWorkersDoc()
        {
            var newLine = Environment.NewLine;
            var actionDoc = GetWorkers()
                .Aggregate(string.Empty, (current, worker) => current + DescriptionFromObject(worker.GetType().GetProperty("Config").GetValue(worker)      , worker.GetType().Name));

            return ("Worker types" + newLine
                    + "============" + newLine + newLine) + actionDoc;
        }


        private static IEnumerable<object> GetWorkers()
        {
            var workerType = typeof(IWorker);
            var exceptable = new Type[] { };

            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(t => t.GetTypes())
                .Except(exceptable)
                .Where(t => !t.IsInterface && !t.IsAbstract && workerType.IsAssignableFrom(t))
                .Select(Activator.CreateInstance);
        }
    }
}
