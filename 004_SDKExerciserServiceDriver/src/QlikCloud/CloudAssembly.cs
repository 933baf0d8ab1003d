/*
 * Loads an optional companion DLL that sits next to the running assembly and creates worker
 * objects from it by type name through reflection. GetAssembly caches the loaded assembly in a
 * static field; a missing folder or file returns null without caching, so the next call looks
 * again. The two public factories pass a Config as the only constructor argument to a shared
 * helper. That helper sets the process-wide TLS protocols before it creates the instance.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Workers;

namespace SDKExerciserService.Driver.QlikCloud
{
    public class CloudAssembly
    {
        /// <summary>
        /// Stays null until a load succeeds, and every later GetAssembly call returns it without
        /// touching the disk.
        /// </summary>
        private static Assembly _cloudAssembly;
        private const string ASSEMBLY_NAME = "SDKExerciser.Cloud.dll";
        private const string CLOUD_WORKER = "SDKExerciser.Cloud.Workers.CloudWorker";
        private const string ELASTIC_WORKER = "SDKExerciser.Cloud.Elastic.ElasticWorker";

        public static Assembly GetAssembly()
        {
            if (_cloudAssembly != null)
            {
                return _cloudAssembly;
            }

            var currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (currentFolder == null)
            {
                return null;
            }

            var cloudAssemblyFile = new FileInfo(Path.Combine(currentFolder, ASSEMBLY_NAME));

            if (!cloudAssemblyFile.Exists)
            {
                return null;
            }

            _cloudAssembly = Assembly.LoadFile(cloudAssemblyFile.FullName);
            return _cloudAssembly;
        }

        /// <summary>
        /// Throws if the DLL is absent, and also if CreateInstance finds no public type by that
        /// exact, case-sensitive name or the object is not an IWorker, since the as-cast then
        /// yields null.
        /// </summary>
        private static IWorker CreateWorkerFromAssembly(String workerName, object[] args)
        {
            var assemblyContainingType = GetAssembly();

            if (assemblyContainingType == null)
            {
                throw new Exception($"Illegal use of cloud worker ({workerName}), not cloud assembly found");
            }

            // This assignment replaces the whole protocol set for ServicePointManager, so it
            // affects every later connection in the process and not only this worker's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var instance =
                assemblyContainingType.CreateInstance(workerName, false, BindingFlags.Public | BindingFlags.Instance,
                    null, args, null, null) as IWorker;

            if (instance == null)
            {
                throw new Exception($"Failed to create instance of {workerName}");
            }

            return instance;
        }

        public static IWorker CreateCloudWorker(Config cfg)
        {
            return CreateWorkerFromAssembly(CLOUD_WORKER, new object[] { cfg });
        }

        public static IWorker CreateElasticWorker(Config cfg)
        {
            return CreateWorkerFromAssembly(ELASTIC_WORKER, new object[] { cfg });
        }
    }
}
