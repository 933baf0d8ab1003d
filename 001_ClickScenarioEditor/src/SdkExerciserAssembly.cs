/*
 * Loads a scenario driver assembly from a path and inspects it by reflection. It picks one of two
 * namespace layouts depending on whether NPExerciser.dll sits beside the driver, then reads GUI
 * flags, creates a config object and creates one instance of every concrete scenario item type.
 * DoGetAppStructure runs SDKExerciserConsole.exe and exchanges JSON with it over a named pipe. It
 * hands the reply to ParseAppStructureResults, which builds Sheets of Visualization trees, expands
 * library references and raises StructureChanged. ParseConfig replaces Config with an object
 * deserialized from a JSON file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ClickScenarioEditor.AppConnector;
using ModuleComponents.Logging;
using ModuleComponents.NamedPipe;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor
{
	public class SdkExerciserAssembly
	{
		/// <summary>
		/// GetObjectFromLibrary compares these names, ignoring case, with a library entry's "type"
		/// field; Any skips that check.
		/// </summary>
		private enum LibraryType
		{
			Measure,
			Dimension,
			MasterObject,
			Any
		}

		public const string SDKE_DRIVER = "SDKExerciserService.Driver";
		public const string NPE_DRIVER = "NPExerciser";
		public const string GenericConnectionFailure = "Failed to connect to application";
		/// <summary>
		/// Namespace prefix for every driver type-name lookup below; it is set once in the
		/// constructor.
		/// </summary>
		public string DRIVER;

		public SdkExerciserAssembly(string path)
		{
			var fileInfo = new FileInfo(path).DirectoryName;
			// The layout is decided before the file's existence is checked, based only on whether
			// NPExerciser.dll is present in the same folder.
			DRIVER = fileInfo != null && Directory.GetFiles(fileInfo, "NPExerciser.dll").Length != 0 ? NPE_DRIVER : SDKE_DRIVER;

			Sheets = new List<Sheet>();
			var file = new FileInfo(path);
			if (!file.Exists) { Log.Error("ScenarioEditor: Error getting SDKExerciser assembly"); throw new AssemblyLoadException("Error getting SDKExerciser assembly"); }

			var dir = file.Directory;
			if (dir != null)
			{
				// The folder's DLL names are registered before the driver loads, so that the
				// module's resolve hook can serve its dependencies. Names already in the shared
				// list are not added again.
				var dlls = dir.GetFiles("*.dll", SearchOption.TopDirectoryOnly).Select(fi => fi.Name).ToList();
				var conflictingDlls = dlls.Intersect(GlobalVariables.ExernalAssemblies);
				GlobalVariables.ExernalAssemblies.AddRange(dlls.Except(conflictingDlls));
			}

			SdkExerciserDriverAssembly = Assembly.LoadFile(file.FullName);
			Version = SdkExerciserDriverAssembly.GetName().Version;
			// When the driver has no flag helper type, or its list has another key type, every
			// flag stays false.
			Flags = new GuiFlags(GetGuiFlags<string>() ?? new Dictionary<string, bool>());

			// GetConfigName needs DRIVER, so this lookup has to run after it is set; the type must
			// exist in the driver, because its FullName is read directly.
			var configType = SdkExerciserDriverAssembly.GetType(GetConfigName());
			Config = SdkExerciserDriverAssembly.CreateInstance(configType.FullName);

			Type scenarioItemType = SdkExerciserDriverAssembly.GetType(GetScenarioItemName());
			// Every concrete class deriving from, or implementing, the scenario item base type gets
			// one instance; each needs a public parameterless constructor or CreateInstance throws.
			var scenarioItemTypes = SdkExerciserDriverAssembly.GetTypes().Where(type =>
					type.IsClass && !type.IsAbstract && !type.IsInterface && type != scenarioItemType && scenarioItemType.IsAssignableFrom(type));

			// Items are created eagerly, one per concrete type, in the order GetTypes returns the
			// types.
			ScenarioItemList = scenarioItemTypes.Select(x => SdkExerciserDriverAssembly.CreateInstance(x.FullName)).ToList();
		}

		public List<object> ScenarioItemList { get; }
		public object Config { get; private set; }
		private Assembly SdkExerciserDriverAssembly { get; }
		private Version Version { get; }
		public List<Sheet> Sheets { get; private set; }
		/// <summary>
		/// Raw reply text last given to ParseAppStructureResults; it is null until the first call.
		/// </summary>
		public string JsonStructureFile { get; private set; }
		public GuiFlags Flags { get; }



		public string Location => SdkExerciserDriverAssembly.Location;

		/// <summary>
		/// True only after a parse has produced at least one sheet; the constructor starts the list
		/// empty.
		/// </summary>
		public bool HasStructure => Sheets != null && Sheets.Any();

		public event EventHandler<EventArgs> StructureChanged;

		public bool IsNpExerciser()
		{
			return DRIVER == NPE_DRIVER;
		}

		private Dictionary<T, bool> GetGuiFlags<T>()
		{
			// NPExerciser drivers keep the flag helper under Infrastructure and other drivers
			// under Common; a missing type makes the result null.
			var guiFlagAssembly = SdkExerciserDriverAssembly.GetType(IsNpExerciser() ? $@"{DRIVER}.Infrastructure.GuiFlags" : $@"{DRIVER}.Common.GuiFlags");
			var result = guiFlagAssembly?.GetMethod("GetFlagList", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
			// The as-cast yields null when the driver's dictionary key type is not T; the
			// constructor passes string.
			return result as Dictionary<T, bool>;
		}

		public Type GetGuiFlagAttributeType()
		{
			return !IsNpExerciser()
				? SdkExerciserDriverAssembly.GetType(DRIVER + ".Common.GuiFlagAttribute")
				: SdkExerciserDriverAssembly.GetType(DRIVER + ".Infrastructure.GuiFlagAttribute");

		}

		public string GetConsoleExecutableName()
		{
			return !IsNpExerciser()
				? "SDKExerciserConsole.exe"
				: "NPExerciserConsole.exe";
		}

		/// <summary>
		/// Runs SDKExerciserConsole.exe from the driver folder whichever layout was detected,
		/// hidden, with the application's Scenario folder as its working directory.
		/// </summary>
		public async Task DoGetAppStructure(string jsonConfig)
		{
			// A fresh GUID gives each run its own pipe name.
			var pipename = Guid.NewGuid().ToString();
			var executableLocation = Path.Combine(Path.GetDirectoryName(SdkExerciserDriverAssembly.Location), "SDKExerciserConsole.exe");
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Scenario");

			// Resulting command line: "pipecmd=2 pipename=<guid>".
			var arguments = "pipecmd=2";
			arguments += string.Format(" pipename={0}", pipename);

			var process = new System.Diagnostics.Process
			{
				StartInfo =
				{
					Arguments = arguments,
					CreateNoWindow = true,
					FileName = executableLocation,
					UseShellExecute = false,
					RedirectStandardOutput = false,
					RedirectStandardError = false,
					WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
					WorkingDirectory = path
				}
			};
			if (!process.Start())
			{
				throw new InvokeException("Failed to start SDKExerciser<" + executableLocation + "> with arguments<" + arguments + ">");
			}

			// The pipe connect, the blocking read and WaitForExit run on a thread-pool task; the
			// task's result is the console's single reply message.
			var processTask = Task.Run(() =>
			{
				var namedPipe = new NamedPipeClient();
				// The process id and the console's file version (which selects the framing) are
				// handed to the pipe client along with the name.
				if (!namedPipe.TryCreateAndConnectNamedPipe(pipename, process.Id, System.Diagnostics.FileVersionInfo.GetVersionInfo(executableLocation)))
				{
					throw new InvokeException($"Failed to connect named pipe to {process.StartInfo.FileName} pid<{process.Id}>");
				}

				namedPipe.SendMsg(jsonConfig);
				var retValue = namedPipe.ReadMsg();
				namedPipe.Close();
				// The task ends only after the console exits, so the caller resumes once the
				// process is gone.
				process.WaitForExit();
				return retValue;
			});

			// On any failure, including a pipe that never connects, the console is killed if it is
			// still running, and the original exception is then rethrown.
			try
			{
				await processTask;
			}
			catch
			{
				if (!process.HasExited)
				{
					process.Kill();
				}
				throw;
			}

			// The awaited task has completed successfully at this point, so Result does not block.
			ParseAppStructureResults(processTask.Result);
		}

		/// <summary>
		/// A blank reply raises a generic connection warning. A reply starting with "ERROR:" raises
		/// a warning with the remaining text, line breaks removed; for example, "ERROR: bad
		/// app\r\n" becomes " bad app". Any other reply must be JSON with a "sheets" object whose
		/// property names are the sheet ids.
		/// </summary>
		public void ParseAppStructureResults(string jsonStructure)
		{
			if (string.IsNullOrWhiteSpace(jsonStructure))
			{
				throw new WarningException(GenericConnectionFailure);
			}

			if (jsonStructure.StartsWith("ERROR:"))
			{
				throw new WarningException(jsonStructure.Substring(6).Replace("\n", "").Replace("\r", ""));
			}

			// This is stored before parsing, so a malformed reply still replaces JsonStructureFile
			// before JObject.Parse throws.
			JsonStructureFile = jsonStructure;
			var content = JObject.Parse(JsonStructureFile);

			// Optional; a missing or non-object "library" leaves this null, and every library
			// lookup then returns null.
			var library = content["library"] as JObject;

			// Each parse replaces Sheets instead of appending to the earlier structure.
			Sheets = new List<Sheet>();

			// Values() yields the value of each sheet property, and the id is read back from the
			// parent JProperty's name.
			foreach (var sheetData in ((JToken)content).SelectToken("sheets").Values())
			{
				var sheet = new Sheet
				{
					Id = ((JProperty)sheetData.Parent).Name,
					Title = (string)sheetData.Value<JToken>("Title") ?? string.Empty,
					Description = (string)sheetData.Value<JToken>("Description") ?? string.Empty
				};
				if (sheetData.HasValues)
				{
					// The sheet-level "Children" key is matched case-sensitively, unlike the
					// lookups in VisualizationFromJObject.
					var children = sheetData.Value<JArray>("Children");
					if (children != null && ((JToken)children).HasValues)
					{
						if (sheet.Children == null)
						{
							sheet.Children = new List<Visualization>();
						}
						foreach (var visualizationData in children.Values<JObject>())
						{
							var visualization = GetChildVisualization(visualizationData, library);
							sheet.Children.Add(visualization);
						}
					}
				}

				Sheets.Add(sheet);
			}
			// Raised only after every sheet has been built; an exception during parsing skips it.
			OnStructureChanged();
		}

		/// <summary>
		/// Builds one node's scalar fields, all matched ignoring case except "Visualization", with
		/// missing keys becoming empty strings. Nested children go through GetChildVisualization,
		/// so they get library expansion too. Children stays null when there is no "Children"
		/// array.
		/// </summary>
		private static Visualization VisualizationFromJObject(JObject child, JObject library)
		{
			List<Visualization> children = null;
			var childs = (child.GetValue("Children", StringComparison.InvariantCultureIgnoreCase) as JArray)?.Values<JObject>();
			if (childs != null)
			{
				children = new List<Visualization>();
				foreach (var c in childs)
				{
					children.Add(GetChildVisualization(c, library));
				}
			}

			return new Visualization
			{
				Id = (string)(child.GetValue("Id", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty),
				VisualizationType = (string)(child.GetValue("Visualization") ?? ""),
				Children = children,
				Title = (string)(child.GetValue("title", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty),
				Subtitle = (string)(child.GetValue("subtitle", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty),
				Footnote = (string)(child.GetValue("footnote", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty),
				ExtendsId = (string)(child.GetValue("extendsid", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty)
			};
		}

		/// <summary>
		/// An ExtendsId naming a MasterObject entry replaces the node with one built from that
		/// entry's first child, keeping only the original Id and ExtendsId. After that, Dims and
		/// Labels are filled in this order: FieldDefs/FieldLabels, then the DimensionLibraryId
		/// entry, then each Dimensions entry with its inline and library parts. Measures fill
		/// Measure. For example, a Dimensions entry with Defs [a,b] and Labels [A,B] adds "a,b" to
		/// Dims and "A,B" to Labels.
		/// </summary>
		private static Visualization GetChildVisualization(JObject child, JObject library)
		{
			var visualization = VisualizationFromJObject(child, library);
			Visualization visualizationToCopy = null;
			if (!string.IsNullOrWhiteSpace(visualization.ExtendsId) && library != null)
			{
				if (GetObjectFromLibrary(visualization.ExtendsId, library, LibraryType.MasterObject) is JObject libraryObj)
				{
					visualizationToCopy = VisualizationFromJObject(libraryObj, library);
					// From here on, fields are read from the library object, so the original
					// node's FieldDefs, Measures and Dimensions are ignored.
					child = libraryObj;
				}
			}
			if (visualizationToCopy != null)
			{
				var currentId = visualization.Id;
				var currentExtend = visualization.ExtendsId;
				visualization = visualizationToCopy;
				visualization.Id = currentId;
				visualization.ExtendsId = currentExtend;
			}
			// FieldDefs adds one Dims entry per array element, whereas each Dimensions entry below
			// adds a single comma-joined entry.
			var fielddefs = child.GetValue("FieldDefs", StringComparison.InvariantCultureIgnoreCase) as JArray;
			if (fielddefs != null && fielddefs.Any())
			{
				if(visualization.Dims == null)
				{
					visualization.Dims = new List<string>();
				}
				foreach (var v in fielddefs)
				{
					visualization.Dims.Add((string)v);
				}
			}
			var fieldLabels = child.GetValue("FieldLabels", StringComparison.InvariantCultureIgnoreCase) as JArray;
			if (fieldLabels != null && fieldLabels.Any())
			{
				if (visualization.Labels == null)
				{
					visualization.Labels = new List<string>();
				}
				foreach (var v in fieldLabels)
				{
					visualization.Labels.Add((string)v);
				}
			}

			//Get dimension from library
			var dimensionLibrary = (string)(child.GetValue("DimensionLibraryId", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty);
			// Without a library section GetObjectFromLibrary finds nothing and the lookup is skipped.
			if (!string.IsNullOrWhiteSpace(dimensionLibrary))
			{
				if (GetObjectFromLibrary(dimensionLibrary, library, LibraryType.Dimension) is JObject libraryDimension)
				{
					var libDef = libraryDimension.GetValue("Defs", StringComparison.InvariantCultureIgnoreCase) as JArray;
					if (libDef != null && libDef.Any())
					{
						if (visualization.Dims == null)
						{
							visualization.Dims = new List<string>();
						}
						foreach (var v in libDef)
						{
							visualization.Dims.Add((string)v);
						}
					}
					var libLabel = libraryDimension.GetValue("Labels", StringComparison.InvariantCultureIgnoreCase) as JArray;
					if (libLabel != null && libLabel.Any())
					{
						if (visualization.Labels == null)
						{
							visualization.Labels = new List<string>();
						}
						foreach (var v in libLabel)
						{
							visualization.Labels.Add((string)v);
						}
					}
				}
			}

			var measures = child.GetValue("Measures", StringComparison.InvariantCultureIgnoreCase) as JArray;
			if (measures != null && measures.Any())
			{
				foreach (var t in measures.OfType<JObject>())
				{
					// An inline measure is used as is. Only a blank one falls back to libraryid,
					// and entries with no libraryid or no matching Measure entry are skipped.
					var measure = (string)(t.GetValue("Measure", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty);
					if (string.IsNullOrWhiteSpace(measure))
					{
						var lib = (string)t.GetValue("libraryid", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty;
						if (string.IsNullOrWhiteSpace(lib)) continue;

						if (!(GetObjectFromLibrary(lib, library, LibraryType.Measure) is JObject libMeasure)) continue;
						measure = (string)libMeasure.GetValue("measure", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty;
					}

					if (visualization.Measure == null)
					{
						visualization.Measure = new List<string>();
					}

					visualization.Measure.Add(measure);
				}
			}
			var dimensions = child.GetValue("Dimensions", StringComparison.InvariantCultureIgnoreCase) as JArray;
			if (dimensions != null && dimensions.Any())
			{
				foreach (var t in dimensions.OfType<JObject>())
				{
					var defs = t.GetValue("Defs", StringComparison.InvariantCultureIgnoreCase) as JArray;
					if (defs != null && defs.Any())
					{
						if (visualization.Dims == null)
						{
							visualization.Dims = new List<string>();
						}
						visualization.Dims.Add(string.Join(",", defs));
					}
					var labels = t.GetValue("Labels", StringComparison.InvariantCultureIgnoreCase) as JArray;
					if (labels != null && labels.Any())
					{
						if (visualization.Labels == null)
						{
							visualization.Labels = new List<string>();
						}
						visualization.Labels.Add(string.Join(",", labels));
					}
					//Get dimension from library
					var libId = (string)t.GetValue("libraryid", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty;
					// One dimension can add two separate comma-joined entries, one from its inline
					// Defs and one from its library entry.
					if (!string.IsNullOrWhiteSpace(libId))
					{
						if (GetObjectFromLibrary(libId, library, LibraryType.Dimension) is JObject res)
						{
							var leibDef = res.GetValue("defs", StringComparison.InvariantCultureIgnoreCase) as JArray;
							if (leibDef != null && leibDef.Any())
							{
								if (visualization.Dims == null)
								{
									visualization.Dims = new List<string>();
								}
								visualization.Dims.Add(string.Join(",", leibDef));
							}
							var leibLabel = res.GetValue("labels", StringComparison.InvariantCultureIgnoreCase) as JArray;
							if (leibLabel != null && leibLabel.Any())
							{
								if (visualization.Labels == null)
								{
									visualization.Labels = new List<string>();
								}
								visualization.Labels.Add(string.Join(",", leibLabel));
							}
						}
					}
				}
			}
			return visualization;
		}

		/// <summary>
		/// Returns the first element of the entry's "children" array, not the entry itself. It
		/// returns null when the library is null, the id is missing or not an object, the type does
		/// not match, or "children" is missing or empty. Type matching ignores case, so an entry
		/// typed "dimension" satisfies LibraryType.Dimension.
		/// </summary>
		private static JToken GetObjectFromLibrary(string id, JObject library, LibraryType requestedType = LibraryType.Any)
		{
			if (!(library?.GetValue(id, StringComparison.InvariantCultureIgnoreCase) is JObject libraryObj)) return null;

			var currentType = (string)(libraryObj.GetValue("type", StringComparison.InvariantCultureIgnoreCase) ?? string.Empty);
			if (requestedType != LibraryType.Any && !requestedType.ToString().Equals(currentType, StringComparison.InvariantCultureIgnoreCase))
			{
				return null;
			}

			if (!(libraryObj.GetValue("children", StringComparison.InvariantCultureIgnoreCase) is JArray children)) return null;
			return children.FirstOrDefault();
		}

		private void OnStructureChanged()
		{
			StructureChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Base type whose concrete implementations fill ScenarioItemList; for NPExerciser drivers
		/// it is an interface.
		/// </summary>
		private string GetScenarioItemName()
		{
			if (IsNpExerciser())
			{
				return DRIVER + ".ScenarioItems.IScriptObject";
			}
			_ = Version.Major;
			return DRIVER + ".Workers.ScenarioItems.ScenarioItem";
		}

		/// <summary>
		/// Type name the constructor instantiates as Config; Version has to be set before this
		/// runs.
		/// </summary>
		private string GetConfigName()
		{
			if (IsNpExerciser())
			{
				return DRIVER + ".Script";
			}
			_ = Version.Major;
			return DRIVER + ".Workers.Config";
		}

		/// <summary>
		/// Returns null and leaves Config unchanged when the file is missing, unreadable, blank or
		/// not deserializable. Only a successful deserialize replaces Config.
		/// </summary>
		public object ParseConfig(FileInfo file)
		{
			Log.Debug("ScenarioEditor: Parse config file");
			if (file == null || !file.Exists) return null;

			string fileContent;
			try
			{
				using (var sr = file.OpenText())
				{
					fileContent = sr.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to read file {0}", file.FullName);
				return null;
			}
			if (string.IsNullOrWhiteSpace(fileContent)) return null;

			//Convert config file to config
			object type;
			try
			{
				// The target type is the runtime type of the current Config, which the constructor
				// first set from the driver.
				type = Newtonsoft.Json.JsonConvert.DeserializeObject(fileContent, Config.GetType());
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to deserialize content of file {0} to SDKExercser config object.", file.FullName);
				return null;
			}

			Config = type;
			return type;
		}

		/// <summary>
		/// Text of the first DescriptionAttribute on the member, or null when there is none.
		/// </summary>
		public static string GetDescription(MemberInfo memberInfo)
		{
			return memberInfo.GetCustomAttributes().OfType<DescriptionAttribute>().FirstOrDefault()?.Description;
		}

		public Type GetType(string name)
		{
			// Ignores case and returns null instead of throwing when the name is not found.
			return SdkExerciserDriverAssembly.GetType(name, false, true);
		}
	}


	/// <summary>
	/// Thrown by the SdkExerciserAssembly constructor when the driver file does not exist.
	/// </summary>
	[Serializable]
	public class AssemblyLoadException : Exception
	{
		public AssemblyLoadException(string msg) : base(msg) { }

		public AssemblyLoadException(string msg, Exception innerException) : base(msg, innerException) { }
	}

	/// <summary>
	/// Thrown when the console process fails to start or its named pipe cannot be connected.
	/// </summary>
	[Serializable]
	public class InvokeException : Exception
	{
		public InvokeException(string msg) : base(msg) { }

		public InvokeException(string msg, Exception innerException) : base(msg, innerException) { }
	}





}
