/*
 * Supplies the editor's default configuration as plain data: the constructor fills every property
 * with literal lists and maps, and the class holds no other logic. The data is of three kinds.
 * Name lists give scenario keys and items to ignore or hide. Layout data gives a property ordering
 * and four named groups of settings. Per-item rules list properties to hide and the controlling
 * property values under which each of them is listed to show. Every property has a public setter,
 * so any default can be replaced after construction.
 */
using System.Collections.Generic;

namespace ClickScenarioEditor.Settings
{
	public class ClickScenarioEditorSettingsData
	{
		/// <summary>
		/// Each construction builds new arrays, lists and dictionaries, so two freshly built
		/// instances share no collection, and changing one instance's defaults in place leaves the
		/// other's untouched.
		/// </summary>
		public ClickScenarioEditorSettingsData()
		{
			// Key names are stored exactly as written, including the leading underscore in
			// "_scenario". The property is typed IEnumerable<string> over a fixed-size array, so
			// extending it means assigning a new sequence rather than calling Add.
			IgnoreScenarioKeys = new[]
			{
				"ItemNumber",
				"Uri",
				"CustomConfig",
				"ConfigName",
				"State",
				"CancellationToken",
				"Api",
				"_scenario",
				"OnDemandApi",
				"DesignerApi",
				"InternalApi"
			};

			// This list is separate from, and much shorter than, IgnoreScenarioKeys. Its entries
			// keep their exact spelling, with "action" in lower case and "Version" capitalised,
			// which matters wherever they are compared with ordinal string equality.
			HideScenarioKeys = new[]
			{
				"action",
				"Version"
			};

			// Entries here are whole scenario item names such as "CreateSheet" or "PublishSheet",
			// not property names. As with the key lists, this is a fixed-size array exposed as
			// IEnumerable<string>.
			IgnoreScenarioItems = new[]
			{

				"OpenHub",
				"OpenApp",
				"OpenDoc",
				"CreateChart",
				"CreateBarchart",
				"CreateCombochart" ,
				"CreateFilterPane",
				"CreateScatterplot",
				"CreateGauge",
				"CreatePiechart",
				"CloneObject",
				"CreateLinechart",
				"CreateTextimage",
				"CreateTreemap",
				"DestroyApp",
				"DestroyObject",
				"CreateTable",
				"CreateMasterObject",
				"CreateSheet",
				"SetScript",
				"CreateMeasure",
				"CreateDimension",
				"CreateConnector",
				"Publish",
				"PublishSheet",
				"SelectRandom",
				"GetEngineStats",
				"GetProcessorInfo",
				"ConnectWebSocket"
			};

			// Unlike the other name lists this is a List<string>, so entries can be inserted or
			// added in place. Position is the ordering: "Worker" at index 0 comes before "Name" at
			// index 6. A name absent from the list, such as "Server", gets no position from it.
			PropertySortOrder = new List<string>
			{
				"Worker",
				"WriteRegression",
				"Scheduler",
				"ArrivalPattern",
				"Label",
				"DeletionMode",
				"Name",
				"UserCreationMethod",
				"UsernameFilePath",
				"UserList",
				"NumberOfRandomSheets",
				"NumberOfRandomObjects",
				"DefaultTimerDelay",
				"Distribution"
			};

			// Maps a group title to the property names it contains. The collection initializer
			// calls Add for each pair, so a repeated title would throw ArgumentException when the
			// constructor runs, and title lookups use the default case-sensitive comparer. Only
			// "Connection Settings" sets Expanded to true; the other three groups leave it at
			// SettingsArea's own default.
			SettingsAreas = new Dictionary<string, SettingsArea>
			{
				{
					"Connection Settings",
					new SettingsArea()
						{
							Expanded = true,
							Items = new[] { "Server", "App", "SSL", "AppMode", "HeaderName", "Port", "VirtualProxyPrefix", "ConnectionType", "Username", "Email", "Password", "DbPassword", "AllowUntrustedCertificate" }
						}
				},
				{
					"Test Settings",
					new SettingsArea() { Items = new[] { "Iterations", "UserNamePrefix", "AfterIterationWait", "AfterIterationWaitTime", "ExecutionTime", "InstanceNumber", "NewUserForEachIteration", "UserCreationMethod", "UsernamePrefix", "UserList", "UsernameFilePath", "Timeout" } }
				},
				{
					"Worker Settings",
					new SettingsArea() { Items = new[] { "Worker", "WriteRegression", "ConcurrentUsers", "RampupDelay", "ArrivalPattern", "Scheduler", "NumberOfRandomSheets", "NumberOfRandomObjects", "DefaultTimerDelay" } }
				},
				{
					"Advanced Settings",
					new SettingsArea() { Items = new[] { "LogDir", "WsTimeout", "Version", "ReUseSelections" , "SessionAppFromTemplate" } }
				}
			};

			// These three scalars are the only non-collection defaults: a title length limit of
			// 20, a folder name given with no path separator, and deletion confirmation switched
			// on.
			VisualizationMaxTitleLength = 20;
			AppStructuresFolder = "AppStructures";
			ConfirmDeleteScenarioAction = true;

			// Keyed by scenario item name. In each entry, Hide lists property names, and
			// ShowPropertiesMap maps a controlling property name to its values, and each value to
			// the property names listed to show for it. Values are strings, so booleans appear as
			// "true" or "false". For example, in "Select", Type = "RandomFromAll" lists Min and
			// Max, both of which are in Hide, while Type = "Values" lists only Values. A value
			// with no entry lists nothing. Like SettingsAreas, nested initializers throw on a
			// repeated key.
			ScenarioItemPropertyHiderMap = new Dictionary<string, ScenarioItemPropertyHiderMap>
				{
					{"PivotTableAction", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                    {
							                    	{"Operation", new Dictionary<string, IEnumerable<string>>
							                    	              {
							                    	              	{"ExpandCell", new[]{"Row", "Col", "CellType"}},
							                    	              	{"CollapseCell", new[]{"Row", "Col", "CellType"}},
							                    	              	{"CollapseRandom", new[]{"CellType"}},
							                    	              	{"ExpandRandom", new[]{"CellType"}},
							                    	              	{"SelectCells", new[]{"Cells", "CellType"}},
							                    	              	{"SelectRandomCells", new[]{"Min","Max", "CellType"}}
							                    	              }
							                    	},
							                    },
							Hide = new []{"Min", "Max", "Cells", "Row", "Col", "CellType"},
						}
					},
					{"GlobalSearch", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                    {
							                    	{"SearchMode", new Dictionary<string, IEnumerable<string>>
							                    	               {
							                    	               	{"ExplicitSearchTerm", new[]{"SearchTerm"}},
							                    	               	{"RandomSearchTermsFromFile", new[]{"SearchTermsFileName"}}
							                    	               }
							                    	},
													{"MakeSelection", new Dictionary<string, IEnumerable<string>>
							                    	              {
							                    	              	{"true", new[]{"MatchIndex"}}
							                    	              }
							                    	},
							                    },
							Hide = new []{"SearchTerm", "SearchTermsFileName", "MatchIndex"},
						}
					},
					{"ObjectSearch", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                    {
							                    	{"ObjectType", new Dictionary<string, IEnumerable<string>>
							                    	{
							                    		{"Listbox", new[]{"Name"}},
							                    		{"Field", new[]{"Field"}}
							                    	}},
													{"MakeSelection", new Dictionary<string, IEnumerable<string>>
							                    	              {
							                    	              	{"true", new[]{"MatchIndex"}}
							                    	              }
							                    	},
												},
							Hide = new []{"Field", "Name"},
						}
					},
					{"TimerDelay", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							{
								{"Distribution", new Dictionary<string, IEnumerable<string>>
								{
									{"Uniform", new[]{"Param2"}},
									{"Gaussian", new[]{"Param2"}}
								}},

							},
							Hide = new[] { "Param2" },
						}
					},
					{"Select", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							{
								{
									"Type", new Dictionary<string, IEnumerable<string>>
											{
												{ "Values", new[] { "Values" } },
												{ "SelectString", new[] { "StringSelection" } },
												{ "RandomFromAll", new[] { "Min", "Max" } },
												{ "RandomDeselect", new[] { "Min", "Max" } },
												{ "RandomFromExcluded", new[] { "Min", "Max" } },
												{ "RandomFromEnabled", new[] { "Min", "Max" } },
											}
								},
							},
							Hide = new[] { "Values", "StringSelection", "Min", "Max" },
						}
					},
					{"DeleteSheet", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                    {
													{"DeletionMode", new Dictionary<string, IEnumerable<string>>
							                    	              {
							                    	              	{"Specific", new[]{"Name"}}
							                    	              }
							                    	},
							                    },
							Hide = new []{"Name"},
						}
					},
					{"ArrivalPattern", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                    {
							                    	{"DistributionType", new Dictionary<string, IEnumerable<string>>
							                    	                     {
							                    	                     	{"Constant", new[]{"Constant"}},
							                    	                     	{"Uniform", new[]{"Uniform"}},
							                    	                     	{"Exponential", new[]{"Exponential"}},
							                    	                     	{"Poisson", new[]{"Poisson"}},
							                    	                     	{"Pareto", new[]{"Pareto"}},
							                    	                     	{"LogNormal", new[]{"LogNormal"}},
							                    	                     }
							                    	},
							                    },
							Hide = new []{"Constant", "Uniform", "Exponential", "Poisson", "Pareto", "LogNormal"},
						}
					},
					{"Settings", new ScenarioItemPropertyHiderMap
						{
							ShowPropertiesMap = new Dictionary<string, Dictionary<string, IEnumerable<string>>>
							                                            {
							                                            	{"AfterIterationWait", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"ConstantWait", new[]{"AfterIterationWaitTime"}},
							                                            	                       	{"WaitOnError", new[]{"AfterIterationWaitTime"}},
							                                            	                       	{"IterationMinimumDuration", new[]{"AfterIterationWaitTime"}}
							                                            	                       }
							                                            	},
																		{"UserCreationMethod", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"FromFile", new[]{"UsernameFilePath"}},
							                                            	                       	{"FromList", new[]{"UserList"}},
																									{"Pattern", new[]{"UserNamePrefix"} },
																									{"Prefix", new[]{"UserNamePrefix"} }
							                                            	                       }
							                                            	},
																		{"ConnectionType", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"Header", new[]{"HeaderName"}}
							                                            	                       }
							                                            	},
																		{"Worker", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"ScenarioWorker", new[]{"WriteRegression"}},
							                                            	                       	{"RandomWorker", new[] {"NumberOfRandomSheets", "NumberOfRandomObjects", "DefaultTimerDelay"}}
							                                            	                       }
							                                            	},
																		{"WriteRegression", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"false", new[]{"ConcurrentUsers", "RampupDelay", "Worker", "Scheduler"}}
							                                            	                       }
							                                            	},
																		{"Scheduler", new Dictionary<string, IEnumerable<string>>
							                                            	                       {
							                                            	                       	{"DistributedScheduler", new[]{"ArrivalPattern"}}
							                                            	                       }
							                                            	},
							                                            },
							Hide = new []{ "AfterIterationWaitTime", "UsernameFilePath", "UserList", "HeaderName", "WriteRegression", "ConcurrentUsers", "RampupDelay", "NumberOfRandomSheets", "NumberOfRandomObjects", "DefaultTimerDelay", "ArrivalPattern", "Worker", "Scheduler", "UserNamePrefix" },
						}
					}

				};
		}
		/// <summary>
		/// Key names whose values are not part of what this list's readers treat as scenario
		/// properties; only the constructor fills it here.
		/// </summary>
		public IEnumerable<string> IgnoreScenarioKeys { get; set; }
		public IEnumerable<string> HideScenarioKeys { get; set; }
		public IEnumerable<string> IgnoreScenarioItems { get; set; }
		/// <summary>
		/// The only settings list typed as List&lt;string&gt;; the others are
		/// IEnumerable&lt;string&gt; or dictionaries.
		/// </summary>
		public List<string> PropertySortOrder { get; set; }
		public Dictionary<string, SettingsArea> SettingsAreas { get; set; }
		public string AppStructuresFolder { get; set; }
		/// <summary>
		/// The property shares its name with its value type, which C# resolves by context. In the
		/// "Settings" entry the rules chain together. Worker and Scheduler are themselves in Hide
		/// and are listed under WriteRegression = "false". Worker = "RandomWorker" then lists
		/// NumberOfRandomSheets, NumberOfRandomObjects and DefaultTimerDelay, and Scheduler =
		/// "DistributedScheduler" lists ArrivalPattern. As a result, those four properties are
		/// listed only under controllers that are hidden properties themselves.
		/// </summary>
		public Dictionary<string, ScenarioItemPropertyHiderMap> ScenarioItemPropertyHiderMap { get; set; }
		/// <summary>
		/// A plain auto-property with no range check, so any int, including zero or a negative
		/// number, can be assigned over the default of 20.
		/// </summary>
		public int VisualizationMaxTitleLength { get; set; }
		/// <summary>
		/// Defaults to true; callers must set it to false explicitly to turn the confirmation off.
		/// </summary>
		public bool ConfirmDeleteScenarioAction { get; set; }
	}
}
