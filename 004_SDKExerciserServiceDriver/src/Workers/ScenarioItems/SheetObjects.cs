/*
 * Checks a sheet object's layout for engine errors and, if none block it, requests a page of its
 * data through a fetch routine chosen by the layout's "visualization" property. Each engine
 * request is queued with EnqueueTask on the shared SessionState. Some fetches store their pages in
 * state.CurrentDataDictionary, and the others only issue the request. Error code 7005 is tolerated
 * and logged as "CalculationCondition". Any other error raises AssertionException, and a false
 * result from the checks means no data is requested. The class also loads filter pane children,
 * reacts to objects-changed events, moves sheet cells and warns when an object is created with an
 * id other than the one wanted.
 */
using Qlik.Engine;
using Qlik.Engine.Communication;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;
using Qlik.Sense.Client.Visualizations.MapComponents;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
	public static class SheetObjects
	{
		private const int DEFAULT_HEIGHT = 500;

		/// <summary>
		/// Checks the object with AssertObject, then dispatches on the visualization string,
		/// falling back to a list object fetch for AppField. Every path either returns the fetch
		/// task wrapped in EnqueueTask or returns an already completed task, so callers can always
		/// await the result.
		/// </summary>
		public static Task GetDataForObjectAsync(SessionState state, GenericObject genericObject, GenericObjectLayout genericObjectLayout)
		{
			// Already completed task returned on every path that requests no data.
			TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
			taskCompletionSource.SetResult(true);
			Task<bool> result = taskCompletionSource.Task;
			try
			{
				// False means the layout is missing, holds no hypercube, or holds a tolerated
				// error. In all three cases no data request is sent.
				if (!AssertObject(state, genericObjectLayout))
				{
					return result;
				}
				string visualization;
				// A layout without a visualization property yields null here and skips the switch,
				// so only the AppField check below can apply.
				string text = (visualization = genericObjectLayout.Get<string>("visualization"));
				if (text != null)
				{
					switch (visualization)
					{
					case "histogram":
						// Each case casts with "as". The helper called on a failed cast always
						// throws, so a null object never reaches the fetch.
						Histogram histogram = genericObject as Histogram;
						if (histogram == null)
						{
							ThrowIfFailedVisualizationCast(text, "Histogram");
						}
						return GetDataForHistogramAsync(state, histogram, genericObjectLayout).EnqueueTask(state);
					case "distributionplot":
						Distributionplot distributionplot = genericObject as Distributionplot;
						if (distributionplot == null)
						{
							ThrowIfFailedVisualizationCast(text, "Distributionplot");
						}
						return GetDataForDistributionplotAsync(state, distributionplot, genericObjectLayout).EnqueueTask(state);
					case "boxplot":
						Boxplot boxplot = genericObject as Boxplot;
						if (boxplot == null)
						{
							ThrowIfFailedVisualizationCast(text, "Boxplot");
						}
						return GetDataForBoxplotAsync(state, boxplot, genericObjectLayout).EnqueueTask(state);
					case "table":
						Table table = genericObject as Table;
						if (table == null)
						{
							ThrowIfFailedVisualizationCast(text, "Table");
						}
						return GetDataForTableAsync(state, table, genericObjectLayout).EnqueueTask(state);
					case "barchart":
						Barchart barchart = genericObject as Barchart;
						if (barchart == null)
						{
							ThrowIfFailedVisualizationCast(text, "Barchart");
						}
						return GetDataForBarchartAsync(state, barchart, genericObjectLayout).EnqueueTask(state);
					case "linechart":
						Linechart linechart = genericObject as Linechart;
						if (linechart == null)
						{
							ThrowIfFailedVisualizationCast(text, "Linechart");
						}
						return GetDataForLinechartAsync(state, linechart, genericObjectLayout).EnqueueTask(state);
					case "listbox":
						Listbox listbox = genericObject as Listbox;
						if (listbox == null)
						{
							ThrowIfFailedVisualizationCast(text, "Listbox");
						}
						// Passing true limits the fetch to listboxes registered in
						// state.FilterPaneMap and stores the result.
						return GetDataForListboxAsync(state, listbox, true).EnqueueTask(state);
					case "scatterplot":
						Scatterplot scatterplot = genericObject as Scatterplot;
						if (scatterplot == null)
						{
							ThrowIfFailedVisualizationCast(text, "Scatterplot");
						}
						return GetDataForScatterplotAsync(state, scatterplot, genericObjectLayout).EnqueueTask(state);
					// The grid chart fetch works on the base GenericObject, so no cast is done.
					case "sn-grid-chart":
						return GetDataForGridChartAsync(state, genericObject, genericObjectLayout).EnqueueTask(state);
					}
				}
				// Visualizations not matched above (for example "map" or "mekkochart") also land
				// here. Only an AppField gets a list object fetch, and with isListbox false its
				// data is not stored.
				if (!(genericObject is AppField appField))
				{
					return result;
				}
				return GetDataForListboxAsync(state, appField, false).EnqueueTask(state);
			}
			catch (Exception ex)
			{
				// Only InvalidCastException is logged and swallowed, which yields the completed
				// result below. Every other exception, including the ScenarioException from a
				// failed cast, is rethrown.
				if (ex is InvalidCastException)
				{
					ScenarioLogger.LogError(ex.ToString(), ScenarioLogger.ErrorLevel.ERROR, "", "", "", "", "", -1);
				}
				else
				{
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// Always throws. Callers reach it only when an as-cast produced null.
		/// </summary>
		private static void ThrowIfFailedVisualizationCast(string visualization, string type)
		{
			throw new ScenarioException("Failed to cast visualization<" + visualization + "> to type<" + type + ">");
		}

		/// <summary>
		/// Routes the layout to a type-specific error check and returns whether data may be
		/// fetched. Histogram, boxplot, distributionplot and sn-grid-chart are not listed, so they
		/// pass with true unless the layout is an AppFieldLayout.
		/// </summary>
		private static bool AssertObject(SessionState state, GenericObjectLayout genericObjectLayout)
		{
			string visualization;
			string text = (visualization = genericObjectLayout.Get<string>("visualization"));
			if (text == null)
			{
				if (!(genericObjectLayout is AppFieldLayout appFieldLayout))
				{
					return true;
				}
				return AssertAppFieldErrors(appFieldLayout, state.ApplicationName);
			}
			switch (visualization)
			{
			case "listbox":
				return AssertListboxErrors((IListboxLayout)genericObjectLayout, state.ApplicationName);
			case "table":
			case "barchart":
			case "linechart":
			case "scatterplot":
			case "mekkochart":
			case "bulletchart":
				return AssertChartErrors(state, text, genericObjectLayout);
			case "map":
				return AssertMapErrors(state, (IMapLayout)genericObjectLayout);
			}
			if (!(genericObjectLayout is AppFieldLayout appFieldLayout2))
			{
				return true;
			}
			return AssertAppFieldErrors(appFieldLayout2, state.ApplicationName);
		}

		/// <summary>
		/// Returns false when the layout or its layers are null. Every layer must pass the
		/// hypercube check. A layer with no qHyperCube makes AssertHyperCubeError return false,
		/// which stops the whole map.
		/// </summary>
		private static bool AssertMapErrors(SessionState state, IMapLayout mapLayout)
		{
			if (mapLayout?.Layers == null)
			{
				return false;
			}
			foreach (Layer layer in mapLayout.Layers)
			{
				VisualizationHyperCube hyperCube = layer.Get<VisualizationHyperCube>("qHyperCube");
				if (!AssertHyperCubeError(mapLayout.Info.Id, state, hyperCube))
				{
					return false;
				}
				ListObject listObject;
				// The list object is optional per layer. Its absence moves on to the next layer.
				if ((listObject = layer.Get<ListObject>("qListObject")) == null)
				{
					continue;
				}
				if (listObject.Error != null)
				{
					if (!IsValidNxValidationError(listObject.Error, mapLayout.Info.Id, state.ApplicationName))
					{
						throw new AssertionException("Map<" + mapLayout.Info.Id + "> layer<" + layer.CId + "> contains listobject error: " + NxValidationErrorToString(listObject.Error));
					}
					return false;
				}
				if (listObject.DimensionInfo.Error != null)
				{
					if (!IsValidNxValidationError(listObject.DimensionInfo.Error, mapLayout.Info.Id, state.ApplicationName))
					{
						throw new AssertionException($"Map<{mapLayout.Info.Id}> layer<{layer.CId}> contains dimensioninfo error: {listObject.DimensionInfo.Error}");
					}
					return false;
				}
				if (listObject.Expressions == null)
				{
					continue;
				}
				// Only the first expression that carries an error is considered: it either throws
				// or returns false.
				foreach (NxListObjectExpression expression in from nxListObjectExpression in listObject.Expressions
					where nxListObjectExpression.Error != null
					select nxListObjectExpression)
				{
					if (!IsValidNxLayoutError(expression.Error, mapLayout.Info.Id, state.ApplicationName))
					{
						throw new AssertionException($"Map<{mapLayout.Info.Id}> layer<{layer.CId}> contains expression error: {expression.Error}");
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks the cube's own error, then its dimensions, then its measures, and the first error
		/// found decides. It returns false for a null cube or a tolerated error, throws
		/// AssertionException for any other error, and returns true when no error is found.
		/// </summary>
		public static bool AssertHyperCubeError(string id, SessionState state, VisualizationHyperCube hypercube)
		{
			if (hypercube == null)
			{
				return false;
			}
			if (hypercube.Error != null)
			{
				if (!IsValidNxValidationError(hypercube.Error, id, state.ApplicationName))
				{
					throw new AssertionException("Object<" + id + "> contains hypercube error: " + NxValidationErrorToString(hypercube.Error));
				}
				return false;
			}
			// A null DimensionInfo is treated as an empty sequence, so no dimension check runs.
			foreach (HyperCubeDimensionq item in hypercube.DimensionInfo?.Where((HyperCubeDimensionq nxDimensionInfo) => nxDimensionInfo.Error != null) ?? Enumerable.Empty<HyperCubeDimensionq>())
			{
				if (!IsValidNxValidationError(item.Error, id, state.ApplicationName))
				{
					throw new AssertionException("Object<" + id + "> contains DimensionInfo error: " + NxValidationErrorToString(item.Error));
				}
				return false;
			}
			// With no measure info the cube counts as clean once the dimensions have passed.
			if (hypercube.MeasureInfo == null)
			{
				return true;
			}
			foreach (HyperCubeMeasureq item2 in hypercube.MeasureInfo.Where((HyperCubeMeasureq nxMeasureInfo) => nxMeasureInfo.Error != null))
			{
				if (!IsValidNxValidationError(item2.Error, id, state.ApplicationName))
				{
					throw new AssertionException("Object<" + id + "> contains MeasureInfo error: " + NxValidationErrorToString(item2.Error));
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// True means the error is tolerated: null, or code 7005, which is logged as info. Callers
		/// still return false after a tolerated non-null error, so no data is fetched.
		/// </summary>
		private static bool IsValidNxValidationError(INxValidationError error, string id, string app)
		{
			if (error == null)
			{
				return true;
			}
			if (error.ErrorCode == 7005)
			{
				ScenarioLogger.LogInfo("CalculationCondition", id, app, "");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same rule as IsValidNxValidationError, applied to layout-level errors.
		/// </summary>
		private static bool IsValidNxLayoutError(INxLayoutErrors error, string id, string app)
		{
			if (error == null)
			{
				return true;
			}
			if (error.ErrorCode == 7005)
			{
				ScenarioLogger.LogInfo("CalculationCondition", id, app, "");
				return true;
			}
			return false;
		}

		private static string NxValidationErrorToString(INxValidationError error)
		{
			return string.Format("ErrocCode<{0}> Context<{1}> ExtendedMessage<{2}>", error.ErrorCode, error.Context, error.ExtendedMessage);
		}

		private static string NxLayoutErrorToString(INxLayoutErrors error)
		{
			return $"ErrorCode<{error.ErrorCode}>";
		}

		private static bool AssertChartErrors(SessionState state, string objectType, GenericObjectLayout chartLayout)
		{
			return AssertLayout(state, objectType, chartLayout.Info.Id, chartLayout);
		}

		/// <summary>
		/// Returns false for a null layout or a tolerated layout error, and throws for any other
		/// layout error. Any exception while reading qHyperCube is treated as a missing cube, which
		/// returns false.
		/// </summary>
		private static bool AssertLayout(SessionState state, string objectType, string id, GenericObjectLayout layout)
		{
			if (layout == null)
			{
				return false;
			}
			if (layout.Error != null)
			{
				if (!IsValidNxLayoutError(layout.Error, id, state.ApplicationName))
				{
					throw new AssertionException(objectType + "<" + id + "> layout contains error: " + NxLayoutErrorToString(layout.Error));
				}
				return false;
			}
			VisualizationHyperCube hyperCube;
			try
			{
				hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			}
			catch
			{
				return false;
			}
			return AssertHyperCubeError(id, state, hyperCube);
		}

		/// <summary>
		/// Checks the listbox layout error first, then the list object's dimension error. The
		/// null-conditional chain lets a missing ListObject or DimensionInfo pass.
		/// </summary>
		private static bool AssertListboxErrors(IListboxLayout listboxLayout, string app)
		{
			string id = listboxLayout.Info.Id;
			if (listboxLayout.Error != null)
			{
				if (!IsValidNxLayoutError(listboxLayout.Error, id, app))
				{
					throw new AssertionException("listbox<" + id + "> error: " + NxLayoutErrorToString(listboxLayout.Error));
				}
				return false;
			}
			if (listboxLayout.ListObject?.DimensionInfo?.Error != null)
			{
				if (!IsValidNxValidationError(listboxLayout.ListObject.DimensionInfo.Error, id, app))
				{
					throw new AssertionException("listbox<" + id + "> contains dimension error: " + NxValidationErrorToString(listboxLayout.ListObject.DimensionInfo.Error));
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same two-step check as AssertListboxErrors, applied to an AppField layout.
		/// </summary>
		private static bool AssertAppFieldErrors(AppFieldLayout appFieldLayout, string app)
		{
			string id = appFieldLayout.Info.Id;
			if (appFieldLayout.Error != null)
			{
				if (!IsValidNxLayoutError(appFieldLayout.Error, id, app))
				{
					throw new AssertionException("AppField<" + id + "> contains errors: " + NxLayoutErrorToString(appFieldLayout.Error));
				}
				return false;
			}
			if (appFieldLayout.ListObject?.DimensionInfo?.Error != null)
			{
				if (!IsValidNxValidationError(appFieldLayout.ListObject.DimensionInfo.Error, id, app))
				{
					throw new AssertionException($"Appfield<{id}> dimension error: {appFieldLayout.ListObject.DimensionInfo.Error}");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requests the first column and the first 500 rows of /qListObjectDef. With isListbox
		/// true, objects absent from FilterPaneMap are skipped and the fetched pages are stored.
		/// With false, the pages are fetched but discarded.
		/// </summary>
		private static async Task GetDataForListboxAsync(SessionState state, IGenericObject genObject, bool isListbox = true)
		{
			if (isListbox && !state.FilterPaneMap.ContainsKey(genObject.Id))
			{
				return;
			}
			IEnumerable<NxDataPage> data = await genObject.GetListObjectDataAsync("/qListObjectDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = 1,
					Height = 500
				}
			}).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			if (isListbox)
			{
				state.CurrentDataDictionary.Add(genObject.Id, data, false);
			}
		}

		/// <summary>
		/// Asks for reduced data over the full column count of the layout's cube and the first 500
		/// rows. It passes -1 and one-dimensional reduction mode, then stores the pages.
		/// </summary>
		private static async Task GetDataForLinechartAsync(SessionState state, ILinechart linechart, GenericObjectLayout layout)
		{
			VisualizationHyperCube hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			IEnumerable<NxDataPage> data = await linechart.GetHyperCubeReducedDataAsync("/qHyperCubeDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = hyperCube.Size.cx,
					Height = 500
				}
			}, -1, NxDataReductionMode.DATA_REDUCTION_ONEDIM).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.Add(linechart.Id, data, false);
		}

		/// <summary>
		/// Issues two requests, both sized by the column count of BoxplotDef's cube rather than the
		/// layout's. The box pages replace any stored entry through AddOrUpdate. The outlier stack
		/// data, requested with 10000 as the last argument, is fetched but not stored.
		/// </summary>
		private static async Task GetDataForBoxplotAsync(SessionState state, IBoxplot boxplot, GenericObjectLayout layout)
		{
			VisualizationHyperCube visualizationhypercube = boxplot.BoxplotDef.HyperCube;
			IEnumerable<NxDataPage> data = await boxplot.GetHyperCubeDataAsync("/qUndoExclude/box/qHyperCubeDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = visualizationhypercube.Size.cx,
					Height = 500
				}
			}).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.AddOrUpdate(boxplot.Id, data);
			await boxplot.GetHyperCubeStackDataAsync("/qUndoExclude/outliers/qHyperCubeDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = visualizationhypercube.Size.cx,
					Height = 500
				}
			}, 10000).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Stores stack pages rather than data pages, using AddOrUpdate so that repeated fetches
		/// overwrite the entry.
		/// </summary>
		private static async Task GetDataForDistributionplotAsync(SessionState state, IDistributionplot distributionplot, GenericObjectLayout layout)
		{
			VisualizationHyperCube hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			IEnumerable<NxStackPage> data = await distributionplot.GetHyperCubeStackDataAsync("/qUndoExclude/qHyperCubeDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = hyperCube.Size.cx,
					Height = 500
				}
			}, 10000).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.AddOrUpdate(distributionplot.Id, data);
		}

		/// <summary>
		/// Reads from the /qUndoExclude/box path, although the width comes from the layout's
		/// qHyperCube.
		/// </summary>
		private static async Task GetDataForHistogramAsync(SessionState state, IHistogram histogram, GenericObjectLayout layout)
		{
			VisualizationHyperCube hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			IEnumerable<NxDataPage> data = await histogram.GetHyperCubeDataAsync("/qUndoExclude/box/qHyperCubeDef", new NxPage[]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = hyperCube.Size.cx,
					Height = 500
				}
			}).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.AddOrUpdate(histogram.Id, data);
		}

		/// <summary>
		/// The reduced data is requested but not stored, so bar charts leave no entry in
		/// CurrentDataDictionary.
		/// </summary>
		private static async Task GetDataForBarchartAsync(SessionState state, IBarchart barchart, GenericObjectLayout layout)
		{
			VisualizationHyperCube hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			await barchart.GetHyperCubeReducedDataAsync("/qHyperCubeDef", new NxPage[1]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = hyperCube.Size.cx,
					Height = 500
				}
			}, -1, NxDataReductionMode.DATA_REDUCTION_ONEDIM).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Builds one page per column, each one column wide and 40 rows tall. For example, cx = 3
		/// gives pages at Left 0, 1 and 2. A cube with zero columns sends an empty page array.
		/// </summary>
		private static async Task GetDataForTableAsync(SessionState state, ITable table, GenericObjectLayout layout)
		{
			int num = layout.Get<VisualizationHyperCube>("qHyperCube").Size.cx;
			NxPage[] array = new NxPage[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = new NxPage
				{
					Top = 0,
					Left = i,
					Width = 1,
					Height = 40
				};
			}
			IEnumerable<NxDataPage> data = await table.GetHyperCubeDataAsync("/qHyperCubeDef", array).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.Add(table.Id, data, true);
		}

		/// <summary>
		/// A missing or unreadable cube is logged as a warning and nothing is requested. Above 1000
		/// rows the data is fetched binned and not stored. Otherwise the first 3 columns and 1000
		/// rows are fetched and stored.
		/// </summary>
		private static async Task GetDataForScatterplotAsync(SessionState state, Scatterplot plot, GenericObjectLayout layout)
		{
			string msgCouldNotGetData = "Failed to get Hypercube for scatterplot <" + plot.Id + ">.";
			VisualizationHyperCube hyperCube;
			try
			{
				hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			}
			catch (Exception ex)
			{
				ScenarioLogger.LogError(state, msgCouldNotGetData + " (" + ex.Message + ")", ScenarioLogger.ErrorLevel.WARNING, "", -1, plot.Id, plot.GetType().Name, ex.ToString());
				return;
			}
			if (hyperCube.Size.cy > 1000)
			{
				// Binning needs two measures, used as the x and y axes.
				if (hyperCube.MeasureInfo.Count() < 2)
				{
					ScenarioLogger.LogError(state, msgCouldNotGetData + " Scatterplot has less than 2 measures. No data request sent", ScenarioLogger.ErrorLevel.WARNING, "", -1, plot.Id, plot.GetType().Name, "");
					return;
				}
				HyperCubeMeasureq xAxis = hyperCube.MeasureInfo.ElementAt(0);
				HyperCubeMeasureq yAxis = hyperCube.MeasureInfo.ElementAt(1);
				// The area covers both measure ranges, with Top at the y maximum. For example, x
				// from 0 to 100 and y from 10 to 50 give Left 0, Top 50, Width 100 and Height 40.
				NxDataAreaPage nxDataAreaPage = new NxDataAreaPage
				{
					Left = xAxis.Min,
					Top = yAxis.Max,
					Width = xAxis.Max - xAxis.Min,
					Height = yAxis.Max - yAxis.Min
				};
				await plot.GetHyperCubeBinnedDataAsync("/qHyperCubeDef", new NxPage[]
				{
					new NxPage
					{
						Top = 0,
						Left = 0,
						Width = hyperCube.Size.cx,
						Height = hyperCube.Size.cy
					}
				}, new NxViewPort
				{
					Height = 0,
					Width = 0
				}, new NxDataAreaPage[]
				{
					nxDataAreaPage
				}, 1000, 5, 0).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
				return;
			}
			IEnumerable<NxDataPage> data = await plot.GetHyperCubeDataAsync("/qHyperCubeDef", new NxPage[1]
			{
				new NxPage
				{
					Top = 0,
					Left = 0,
					Width = 3,
					Height = 1000
				}
			}).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.CurrentDataDictionary.Add(plot.Id, data, false);
		}

		/// <summary>
		/// Needs at least two dimensions, otherwise it logs a warning and returns. It requests tree
		/// data for the first two dimension columns and does not store the result.
		/// </summary>
		public static async Task GetDataForGridChartAsync(SessionState state, GenericObject obj, GenericObjectLayout layout)
		{
			VisualizationHyperCube hyperCube;
			try
			{
				hyperCube = layout.Get<VisualizationHyperCube>("qHyperCube");
			}
			catch (Exception ex)
			{
				ScenarioLogger.LogError(state, "Failed to get hypercube for " + layout.Info.Type + " (" + ex.Message + ")", ScenarioLogger.ErrorLevel.WARNING, "", -1, layout.Info.Id, layout.Info.Type, ex.ToString());
				return;
			}
			if (hyperCube.DimensionInfo.Count() < 2)
			{
				ScenarioLogger.LogError(state, " " + layout.Info.Type + " has less than 2 dimensions. No data request sent", ScenarioLogger.ErrorLevel.WARNING, "", -1, layout.Info.Id, layout.Info.Type, "");
				return;
			}
			int cardinal = hyperCube.DimensionInfo.ElementAt(0).Cardinal;
			// Each dimension's row count is capped at 50. For example, cardinals of 120 and 30
			// become 50 and 30.
			cardinal = ((cardinal <= 50) ? cardinal : 50);
			int cardinal2 = hyperCube.DimensionInfo.ElementAt(1).Cardinal;
			cardinal2 = ((cardinal2 <= 50) ? cardinal2 : 50);
			await obj.GetHyperCubeTreeDataAsync("/qHyperCubeDef", new NxTreeDataOption
			{
				TreeNodes = new NxPageTreeNode[2]
				{
					new NxPageTreeNode
					{
						// The first node covers dimension column 0 with AllValues false. The
						// second covers column 1 with AllValues true.
						Area = new Rect
						{
							Height = cardinal,
							Left = 0,
							Top = 0,
							Width = 1
						},
						AllValues = false
					},
					new NxPageTreeNode
					{
						Area = new Rect
						{
							Height = cardinal2,
							Left = 1,
							Top = 0,
							Width = 1
						},
						AllValues = true
					}
				}
			}).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Fetches all children of the filter pane concurrently and completes only when every child
		/// task has finished. A failure in any child faults the returned task.
		/// </summary>
		public static async Task GetFilterPaneListBoxesAsync(SessionState state, IFilterpaneLayout layout)
		{
			string filterpaneId = layout.Info.Id;
			await Task.WhenAll(from child in layout.ChildList.Items
				select GetFilterPaneChildAsync(state, filterpaneId, child.Info.Id).EnqueueTask(state));
		}

		private static async Task GetFilterPaneChildAsync(SessionState state, string parentId, string id)
		{
			// Registers the child and maps it to its parent pane before fetching the layout.
			// GetDataForListboxAsync fetches listbox data only for ids already in FilterPaneMap.
			// AddOrUpdate keeps the latest parent when a child is seen again.
			GenericObject child = await state.Doc.GetObjectAsync<GenericObject>(id).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.AddSheetObject(id, child);
			state.FilterPaneMap.AddOrUpdate(id, parentId, (string k, string o) => parentId);
			GenericObjectLayout layout = await state.GetLayoutAndUpdateDataAsync(child).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
			state.AddHandleMapping(child.Handle, new ObjectInfo(id, layout));
		}

		/// <summary>
		/// Events that arrive after cancellation is requested are ignored.
		/// </summary>
		public static void OnObjectsChanged(SessionState state, ObjectsChangedEventArgs args)
		{
			if (!state.CancellationToken.IsCancellationRequested)
			{
				state.UpdateChangedObjects(args.Objects);
			}
		}

		/// <summary>
		/// Maps Left to col, Top to row, Width to colspan and Height to rowspan.
		/// </summary>
		public static async Task SetObjectPositionAsync(SessionState state, string objectId, Rect rect)
		{
			await SetObjectPositionAsync(state, objectId, rect.Left, rect.Top, rect.Width, rect.Height).EnqueueTask(state).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// A negative argument keeps the cell's current value. For example, col = 2 with the rest
		/// at -1 moves only the column. The call does nothing for an empty id, when all four values
		/// are negative, or when no cell has this name.
		/// </summary>
		public static async Task SetObjectPositionAsync(SessionState state, string objectId, int col = -1, int row = -1, int colspan = -1, int rowspan = -1)
		{
			if (string.IsNullOrEmpty(objectId) || (col <= -1 && row <= -1 && rowspan <= -1 && colspan <= -1))
			{
				return;
			}
			// The properties are read and the bounds set inside the sheet's SuspendedLayout scope,
			// which is disposed when the block exits, including on early return.
			using (state.CurrentSheet.SuspendedLayout)
			{
				SheetCell sheetCell = (await state.CurrentSheet.GetPropertiesAsync().EnqueueTask(state)).Cells.FirstOrDefault((SheetCell c) => c.Name.Equals(objectId));
				if (sheetCell == null)
				{
					return;
				}
				if (col < 0)
				{
					col = sheetCell.Col;
				}
				if (row < 0)
				{
					row = sheetCell.Row;
				}
				if (rowspan < 0)
				{
					rowspan = sheetCell.Rowspan;
				}
				if (colspan < 0)
				{
					colspan = sheetCell.Colspan;
				}
				sheetCell.SetBounds(col, row, colspan, rowspan);
			}
		}

		/// <summary>
		/// Extension that only logs a warning when the ids differ. The comparison is
		/// case-sensitive. The format puts objectType first, for example "Table with wanted
		/// id&lt;a&gt; created with id&lt;b&gt;".
		/// </summary>
		public static void CheckIdCreated(this ScenarioItem scenarioItem, string idWanted, string idCreated, int actionId, string objectType)
		{
			if (!idWanted.Equals(idCreated))
			{
				ScenarioLogger.LogError(scenarioItem.State, string.Format(CultureInfo.CurrentCulture, "{2} with wanted id<{0}> created with id<{1}>", idWanted, idCreated, objectType), ScenarioLogger.ErrorLevel.WARNING, scenarioItem.Action, actionId, idWanted, objectType, "");
			}
		}
	}
}
